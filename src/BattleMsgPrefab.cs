/*
 * Renders one entry of the battle history list from a ReplayBattleDAO. Setup picks win or lose
 * colours based on whether the player is the winner. It then picks one of four texts based on
 * whether the player attacked, filling the name, rank and level placeholders with the other side's
 * data. The info button reports this row to the battle list window, which can reveal the replay
 * button through showConfirm. The replay button hands the stored battle back to that window.
 */
using UnityEngine;

public class BattleMsgPrefab : MonoBehaviour
{
  public tk2dTextMesh titleText;
  public tk2dTextMesh timeText;
  public tk2dTextMesh descText;
  public tk2dTextMesh rankUp;
  public tk2dTextMesh rankDown;
  public tk2dTextMesh replayLabel;
  public tk2dSlicedSprite bg;
  public tk2dUIItem infoButton;
  public tk2dUIItem replayButton;
  public Color colorWin;
  public Color colorLose;
  public tk2dSprite battleIconRankUp;
  public tk2dSprite battleIconRankDown;
  public tk2dSprite battleIconDef;
  public float dimAlpha = 0.6f;
  private Color colorWinDim;
  private Color colorLoseDim;
  private ReplayBattleDAO battle;

  private void Awake()
  {
    this.replayLabel.text = StringDB.Get(302);
  }

  private void OnEnable()
  {
    this.infoButton.OnClick += this.OnBtnClicked;
    this.replayButton.OnClick += this.OnReplayClicked;
    // Each enable hides the replay button until the list window shows it again.
    this.showConfirm(false);
  }

  private void OnDisable()
  {
    this.infoButton.OnClick -= this.OnBtnClicked;
    this.replayButton.OnClick -= this.OnReplayClicked;
  }

  private void OnReplayClicked()
  {
    WinBattleList.ActiveInstance.OnBattleClicked(this.battle);
  }

  private void OnBtnClicked()
  {
    WinBattleList.ActiveInstance.OnItemClicked(this);
  }

  public void showConfirm(bool value)
  {
    this.replayButton.gameObject.SetActive(value);
  }

  public void Setup(ReplayBattleDAO battle)
  {
    this.battle = battle;
    // The dim variants keep the base RGB with dimAlpha as alpha (0.6 by default) and are used for
    // the description and time texts.
    this.colorWinDim = new Color(this.colorWin.r, this.colorWin.g, this.colorWin.b, this.dimAlpha);
    this.colorLoseDim = new Color(this.colorLose.r, this.colorLose.g, this.colorLose.b, this.dimAlpha);
    this.battleIconRankUp.gameObject.SetActive(false);
    this.battleIconRankDown.gameObject.SetActive(false);
    this.battleIconDef.gameObject.SetActive(false);
    this.timeText.text = TimeStrings.FromJavaTimestamp(battle.battle_end, true);
    // Rank texts start empty and are filled only in the two cases that show a rank-up or rank-down
    // icon.
    this.rankUp.text = string.Empty;
    this.rankDown.text = string.Empty;
    // Any winner other than the player's id takes the lose colours.
    if (battle.winner_ref == GameState.Player.DAO._id)
    {
      Color colorWin = this.colorWin;
      this.bg.color = colorWin;
      this.battleIconRankDown.color = colorWin;
      this.battleIconDef.color = colorWin;
      this.battleIconRankUp.color = colorWin;
      this.titleText.color = colorWin;
      this.rankDown.color = colorWin;
      this.rankUp.color = colorWin;
      Color colorWinDim = this.colorWinDim;
      this.descText.color = colorWinDim;
      this.timeText.color = colorWinDim;
      // Won as attacker: rank-up icon, a title with the defender's rank, rankUp showing the
      // defender's rank and rankDown the attacker's.
      if (battle.attacker_id == GameState.Player.DAO._id)
      {
        this.battleIconRankUp.gameObject.SetActive(true);
        this.titleText.text = StringDB.Get(262).Replace("[RANK]", battle.defender_rank.ToString());
        this.descText.text = StringDB.Get(256).Replace("[NAME]", battle.defender_name).Replace("[RANK]", battle.defender_rank.ToString()).Replace("[LEVEL]", battle.defender_level.ToString());
        this.rankUp.text = battle.defender_rank.ToString();
        this.rankDown.text = battle.attacker_rank.ToString();
      }
      else
      {
        // Won as defender: defence icon, with the description built from the attacker's fields.
        this.titleText.text = StringDB.Get(261);
        this.battleIconDef.gameObject.SetActive(true);
        this.descText.text = StringDB.Get(259).Replace("[NAME]", battle.attacker_name).Replace("[RANK]", battle.attacker_rank.ToString()).Replace("[LEVEL]", battle.attacker_level.ToString());
      }
    }
    else
    {
      Color colorLose = this.colorLose;
      this.bg.color = colorLose;
      this.battleIconRankDown.color = colorLose;
      this.battleIconDef.color = colorLose;
      this.battleIconRankUp.color = colorLose;
      this.titleText.color = colorLose;
      this.rankDown.color = colorLose;
      this.rankUp.color = colorLose;
      Color colorLoseDim = this.colorLoseDim;
      this.descText.color = colorLoseDim;
      this.timeText.color = colorLoseDim;
      if (battle.attacker_id == GameState.Player.DAO._id)
      {
        // Lost as attacker: defence icon, with the description built from the defender's fields.
        this.titleText.text = StringDB.Get(260);
        this.battleIconDef.gameObject.SetActive(true);
        this.descText.text = StringDB.Get(258).Replace("[NAME]", battle.defender_name).Replace("[RANK]", battle.defender_rank.ToString()).Replace("[LEVEL]", battle.defender_level.ToString());
      }
      else
      {
        // Lost as defender: rank-down icon, with the rank texts assigned as in a won attack
        // (rankUp from the defender, rankDown from the attacker).
        this.titleText.text = StringDB.Get(263).Replace("[RANK]", battle.attacker_rank.ToString());
        this.battleIconRankDown.gameObject.SetActive(true);
        this.descText.text = StringDB.Get(257).Replace("[NAME]", battle.attacker_name).Replace("[RANK]", battle.attacker_rank.ToString()).Replace("[LEVEL]", battle.attacker_level.ToString());
        this.rankUp.text = battle.defender_rank.ToString();
        this.rankDown.text = battle.attacker_rank.ToString();
      }
    }
  }
}
