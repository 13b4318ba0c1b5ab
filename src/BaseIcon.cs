/*
 * Draws a marker over a base in the world view and turns clicks on it into a camera focus on that
 * base. Initialize fills it from a User, and SetZoomtarget binds the HomeBase that a click will
 * focus. SetupCampaignOpponent recolours the marker for a locked, done or current campaign stage
 * and copies the opponent's data into the bound base's user. ShowIcon(true) reveals the marker
 * after a short delay, refreshing its texts first. The click handler refuses locked and done
 * stages, and also the player's own base when it is not the home base.
 */
using UnityEngine;

public class BaseIcon : MonoBehaviour
{
  [SerializeField]
  private tk2dSprite sprite;
  [SerializeField]
  private tk2dSprite highlight;
  [SerializeField]
  private tk2dSprite icon;
  [SerializeField]
  private tk2dTextMesh tex;
  [SerializeField]
  private tk2dTextMesh RankTex;
  [SerializeField]
  private tk2dUIItem trigger;
  [SerializeField]
  private bool triggerable = true;
  private User user;
  private HomeBase homeBase;
  public LevelAndNameCombo levelNameCombo;
  public tk2dSprite lockMark;
  public tk2dSprite checkMark;
  public tk2dSprite RankIcon;
  public tk2dSprite LevelIcon;
  private bool isCampaignEnemyLocked;
  private bool isCampaignEnemyDone;
  private bool isCampaignEnemyCurrent;
  public tk2dTextMesh category;
  public GameObject doneExplosion;
  public Color levelIconBaseColor;
  /// <summary>
  /// Static, so setting it blocks clicks on every marker at once.
  /// </summary>
  public static bool BlockInteraction;
  public LootDAO CampaignLoot;
  /// <summary>
  /// Records whether the previous setup showed this stage as current, so that a later "done" setup
  /// plays the explosion only on that transition.
  /// </summary>
  private bool wasFormerlyCurrent;

  public tk2dUIItem Trigger
  {
    get
    {
      return this.trigger;
    }
  }

  public void Initialize(Color color, User user)
  {
    this.category.gameObject.SetActive(false);
    this.sprite.color = color;
    this.tex.color = color;
    this.RankTex.color = this.RankIcon.color;
    this.icon.color = color;
    this.user = user;
    this.lockMark.gameObject.SetActive(false);
    this.checkMark.gameObject.SetActive(false);
    this.UpdateTexts();
  }

  public void SetupCampaignOpponent(MetaBattleUserDAO opponent, bool isBoss, int status, int chapterId, int opponentId)
  {
    if (opponent == null)
    {
      this.ShowIcon(false);
    }
    else
    {
      this.doneExplosion.SetActive(false);
      this.RankIcon.gameObject.SetActive(false);
      this.category.gameObject.SetActive(true);
      if (isBoss)
        this.category.text = StringDB.Get(275).ToUpper() + " " + chapterId + "_" + StringDB.Get(290);
      else
        this.category.text = StringDB.Get(275).ToUpper() + " " + chapterId + "_" + opponentId;
      this.CampaignLoot = opponent.loot;
      // SetZoomtarget must have run first, because this writes into the bound base's user.
      this.homeBase.User.CopyFrom(opponent);
      // Status 0 is done, 1 is current and 2 is locked. Any other value leaves all three flags
      // false, so no colour branch runs and all three marks are hidden.
      this.isCampaignEnemyLocked = status == 2;
      this.isCampaignEnemyDone = status == 0;
      this.isCampaignEnemyCurrent = status == 1;
      if (this.isCampaignEnemyLocked)
      {
        this.sprite.color = this.lockMark.color;
        this.tex.color = this.lockMark.color;
        this.category.color = this.lockMark.color;
        tk2dSprite levelIcon = this.levelNameCombo.LevelIcon;
        Color color = this.lockMark.color;
        this.levelNameCombo.NameT.color = color;
        this.levelNameCombo.LevelT.color = color;
        levelIcon.color = color;
        this.wasFormerlyCurrent = false;
      }
      else if (this.isCampaignEnemyDone)
      {
        this.sprite.color = this.checkMark.color;
        this.tex.color = this.checkMark.color;
        this.category.color = this.checkMark.color;
        tk2dSprite levelIcon = this.levelNameCombo.LevelIcon;
        Color color = this.checkMark.color;
        this.levelNameCombo.NameT.color = color;
        this.levelNameCombo.LevelT.color = color;
        levelIcon.color = color;
        if (this.wasFormerlyCurrent)
          this.doneExplosion.SetActive(true);
        this.wasFormerlyCurrent = false;
      }
      else if (this.isCampaignEnemyCurrent)
      {
        this.sprite.color = this.icon.color;
        this.tex.color = this.icon.color;
        this.category.color = this.icon.color;
        tk2dSprite levelIcon = this.levelNameCombo.LevelIcon;
        Color levelIconBaseColor = this.levelIconBaseColor;
        this.levelNameCombo.LevelT.color = levelIconBaseColor;
        levelIcon.color = levelIconBaseColor;
        this.wasFormerlyCurrent = true;
      }
      this.lockMark.gameObject.SetActive(this.isCampaignEnemyLocked);
      this.checkMark.gameObject.SetActive(this.isCampaignEnemyDone);
      this.icon.gameObject.SetActive(this.isCampaignEnemyCurrent);
      string name = opponent.name;
      // Names starting with "[C" lose their first eight characters before display, so such a name
      // must be at least eight characters long.
      if (name.IndexOf("[C") == 0)
        name = name.Substring(8);
      this.levelNameCombo.Setup(opponent.level, name);
      this.RankTex.gameObject.SetActive(false);
      this.ShowIcon(true);
    }
  }

  public void SetZoomtarget(HomeBase homeBase)
  {
    this.homeBase = homeBase;
  }

  public void ShowIcon(bool value)
  {
    if (value)
    {
      // With an empty user id the call only logs and returns, and the marker stays as it was.
      if (this.user.DAO._id.Length <= 0)
      {
        Debug.Log("no DAO!");
        return;
      }
      // The delay uses Invoke by method name, so ShowDelayed must keep that exact name.
      this.Invoke("ShowDelayed", 0.75f);
      return;
    }
    if (!this.gameObject.activeSelf)
      return;
    this.gameObject.SetActive(false);
  }

  private void UpdateTexts()
  {
    // Campaign opponent bases keep the texts written by SetupCampaignOpponent. Because && binds
    // tighter than ||, a null homeBase only skips the base-type check.
    if (this.user == null || this.homeBase != null && this.homeBase.BaseType == HomeBaseType.CampaignOpponent)
      return;
    this.levelNameCombo.Setup(this.user.DAO.level, this.user.DAO.name);
    // A rank of zero or below shows no rank text.
    if (this.user.DAO.rank > 0)
      this.RankTex.text = this.user.DAO.rank.ToString();
    else
      this.RankTex.text = string.Empty;
  }

  private void ZoomInOnBase()
  {
    if (BaseIcon.BlockInteraction)
      return;
    if (this.isCampaignEnemyLocked)
    {
      Message.show(StringDB.Get(273), Message.AlertColor);
    }
    else
    {
      // The lock and done flags are set only in SetupCampaignOpponent. For any other marker both
      // stay false, so this focusing path is taken.
      if (!this.isCampaignEnemyDone)
      {
        Debug.Log(this.homeBase.BaseType);
        // When the bound base is not the home base but belongs to the player, an alert is queued
        // instead of focusing.
        if (this.homeBase.BaseType != HomeBaseType.PlayerHome && this.homeBase.User.DAO._id == GameState.Player.DAO._id)
        {
          OnscreenMessages.ActiveInstance.Enqueue(StringDB.Get(219), OnscreenMessages.ActiveInstance.alertColor, false);
          return;
        }
        if (!this.triggerable)
          return;
        WorldViewManager.ActiveInstance.FocusOnBase(this.homeBase);
        return;
      }
      Message.show(StringDB.Get(274), Message.AlertColor);
    }
  }

  private void ShowDelayed()
  {
    this.UpdateTexts();
    this.gameObject.SetActive(true);
  }

  private void Awake()
  {
  }

  private void OnEnable()
  {
    // Subscribing in OnEnable and unsubscribing in OnDisable keeps a single handler attached
    // across re-enables.
    this.trigger.OnClick += this.ZoomInOnBase;
    this.highlight.gameObject.SetActive(false);
  }

  private void OnDisable()
  {
    this.trigger.OnClick -= this.ZoomInOnBase;
  }
}
