/*
 * Shows one daily achievement as a list row. Setup fills the title, description and loot icon,
 * then UpdateLootability colours the row and shows or hides the claim label depending on whether
 * the loot can be claimed. Claim clicks are wired only while the row is enabled and are forwarded
 * to the achievements window. An energy reward is refused with an alert when the main reactor
 * already holds at least the player's energy capacity.
 */
using UnityEngine;

public class AchievementDailyPrefab : MonoBehaviour
{
  public Color ClaimableColor = Color.green;
  public tk2dTextMesh titleText;
  public tk2dTextMesh descText;
  public tk2dTextMesh claimText;
  public tk2dSlicedSprite bg;
  public tk2dUIItem claimButton;
  public MultiResourceIcon resourceIcon;
  private Achievement achievement;

  private void Awake()
  {
    this.claimText.text = StringDB.Get(177);
  }

  private void OnEnable()
  {
    this.claimButton.OnClick += this.ClaimReward;
  }

  private void OnDisable()
  {
    this.claimButton.OnClick -= this.ClaimReward;
  }

  private void ClaimReward()
  {
    // Setup must have run before any click, because achievement stays unset until then.
    if (this.achievement.LootResource == (int) Currencies.Energy && GameState.Player.MainReactor.ResourceAmount >= GameState.GetPlayerEnergyCapacity())
      Message.show(StringDB.Get(351), Message.AlertColor);
    else
      WinAchievements.ActiveInstance.ClaimAchievementReward(this.achievement);
  }

  public void Setup(Achievement achievement)
  {
    this.achievement = achievement;
    this.titleText.text = achievement.Name;
    this.descText.text = achievement.Description;
    this.resourceIcon.setUp((Currencies) achievement.LootResource, achievement.LootAmount);
    this.UpdateLootability();
  }

  public void UpdateLootability()
  {
    // The claimable state uses the inspector colour; the other state takes its colours from the
    // shared GuiColors instance.
    if (this.achievement.lootClaimable)
    {
      this.titleText.color = this.ClaimableColor;
      this.descText.color = this.getDimColor(this.ClaimableColor);
      this.bg.color = this.ClaimableColor;
      this.claimText.gameObject.SetActive(true);
    }
    else
    {
      this.titleText.color = GuiColors.ActiveInstance.ColorButtonOff;
      this.descText.color = this.getDimColor(GuiColors.ActiveInstance.ColorButtonOff);
      this.bg.color = GuiColors.ActiveInstance.GuiBaseColor;
      this.claimText.gameObject.SetActive(false);
    }
  }

  private Color getDimColor(Color original)
  {
    // Scales RGB by 0.7 and forces full alpha, so pure green (0,1,0) becomes (0,0.7,0,1).
    float dimFactor = 0.7f;
    return new Color(original.r * dimFactor, original.g * dimFactor, original.b * dimFactor, 1f);
  }
}
