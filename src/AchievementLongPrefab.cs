/*
 * Shows one long-term achievement row, working like the daily row but with progress text. The
 * description's [VALUE] placeholder is filled with the achievement's current long-term target.
 * While the reward cannot be claimed, the claim label shows current value over that target instead
 * of the claim text. A SpritePulser on the claim label pulses only while the reward is claimable.
 * Clicks go straight to the achievements window with no capacity check.
 */
using UnityEngine;

public class AchievementLongPrefab : MonoBehaviour
{
  public Color ClaimableColor = Color.green;
  public tk2dTextMesh titleText;
  public tk2dTextMesh descText;
  public tk2dTextMesh claimText;
  public tk2dSlicedSprite bg;
  public tk2dUIItem claimButton;
  public MultiResourceIcon resourceIcon;
  private Achievement achievement;
  private SpritePulser pulser;

  private void Awake()
  {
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
    WinAchievements.ActiveInstance.ClaimAchievementReward(this.achievement);
  }

  public void Setup(Achievement achievement)
  {
    this.achievement = achievement;
    this.titleText.text = achievement.Name;
    this.descText.text = achievement.Description.Replace("[VALUE]", this.achievement.getCurrentLongtermValue().ToString());
    this.resourceIcon.setUp((Currencies) achievement.LootResource, achievement.LootAmount);
    this.UpdateLootability();
  }

  public void UpdateLootability()
  {
    // The pulser is fetched on every call, so the claim label's object must carry a SpritePulser
    // for the enabled assignments below to work.
    this.pulser = this.claimText.GetComponent<SpritePulser>();
    if (this.achievement.lootClaimable)
    {
      this.titleText.color = this.ClaimableColor;
      this.descText.color = this.getDimColor(this.ClaimableColor);
      this.bg.color = this.ClaimableColor;
      this.claimText.text = StringDB.Get(177);
      this.claimText.gameObject.SetActive(true);
      this.pulser.enabled = true;
    }
    else
    {
      this.titleText.color = GuiColors.ActiveInstance.ColorButtonOff;
      this.descText.color = this.getDimColor(GuiColors.ActiveInstance.ColorButtonOff);
      this.bg.color = GuiColors.ActiveInstance.GuiBaseColor;
      // For example, a current value of 3 against a target of 10 shows "3/10". The label is not
      // deactivated in this branch.
      this.claimText.text = this.achievement.DAO.current_value.ToString() + "/" + this.achievement.getCurrentLongtermValue().ToString();
      this.pulser.enabled = false;
    }
  }

  private Color getDimColor(Color original)
  {
    float dimFactor = 0.7f;
    return new Color(original.r * dimFactor, original.g * dimFactor, original.b * dimFactor, 1f);
  }
}
