/*
 * Shows the end-of-battle banner in win or lose colours, plays the matching sounds and fills the
 * loot box from the server response. After a win, the returned buildings and loot are held until
 * either button calls Hide. Hide applies them, then returns to the previous view and the main
 * menu. OnEnable stretches the stripe to the screen width and wires the buttons; OnDisable unwires
 * them.
 */
using System.Collections.ObjectModel;
using UnityEngine;

public class BattleResultScreen : MonoBehaviour
{
    public tk2dSlicedSprite BgStripe;
    public tk2dTextMesh WinConditionText;

    public tk2dUIItem closer;
    public tk2dUIItem LootButton;
    public tk2dSprite WinMonkey;
    public tk2dSprite LoseMonkey;

    public Color WinColor;
    public Color LoseColor;

    public ParticleSystem winSparkles;
    public LootBox lootBox;

    /// <summary>
    /// Set only after a win with a response; Hide applies it only when non-null, then clears it.
    /// </summary>
    private Collection<BuildingDAO> updatedBuildingsWhenWon = null;
    private LootDAO loot;

    public void ShowResult(bool hasWon, ClientCmdBattleEndResp battleResponse)
    {
        winSparkles.gameObject.SetActive(hasWon);
        if (hasWon)
        {
            WinConditionText.color = WinColor;
            BgStripe.color = WinColor;
            WinConditionText.text = StringDB.Get(221);
        }
        else
        {
            WinConditionText.color = LoseColor;
            BgStripe.color = LoseColor;
            WinConditionText.text = StringDB.Get(222);
            CameraShake.ActiveInstance.ShakeBig();
        }
                
        WinMonkey.gameObject.SetActive(hasWon);
        LoseMonkey.gameObject.SetActive(!hasWon);
        gameObject.SetActive(true);
        Soundman.ActiveInstance.setBattleLoop(false);
        Soundman.ActiveInstance.PlayWinFanfare(hasWon);
        Soundman.ActiveInstance.MonkeyCheer(3f);
        // Reset so buildings from an earlier win are not applied after a loss.
        updatedBuildingsWhenWon = null;
        if (hasWon && battleResponse != null)
        {
            updatedBuildingsWhenWon = battleResponse.buildings; 
            if (BasesManager.CurrentHomeBase.BaseType == HomeBaseType.CampaignOpponent)
                CampaignManager.ActiveInstance.UpdateAfterSuccessfulCampaignFight();
            loot = battleResponse.loot;
        }
        if (battleResponse != null)
            lootBox.Setup(battleResponse.loot);
        else
            lootBox.Setup(null);
    }

    private void Hide()
    {
        if (updatedBuildingsWhenWon != null)
        {
            GameState.UpdatePlayerBuildings(updatedBuildingsWhenWon);

            // loot is set in the same branch as updatedBuildingsWhenWon, so it is present here.
            GameState.Player.DAO.powerCore += loot.creditLoot.powerCore;
            PlayerStats.ActiveInstance.UpdateResources();
        }
        WorldViewManager.ActiveInstance.HistoryBack();
        GuiMain.ActiveInstance.showMainMenu(true);
        gameObject.SetActive(false);
        updatedBuildingsWhenWon = null;
    }

    void Awake()
    {
        
    }

    void OnEnable()
    {
        var cam = tk2dCamera.Instance.GetComponent<tk2dCamera>();
        // Extent width times 100 gives pixels, divided by the stripe's x scale; e.g. 10.24 units
        // at scale 2 gives 512.
        var screenWidthInPixel = (-cam.ScreenExtents.xMin + cam.ScreenExtents.xMax) * 100;
        var widthSlicedSprite = screenWidthInPixel / BgStripe.scale.x;

        var dim = BgStripe.dimensions;
        dim.x = widthSlicedSprite;
        BgStripe.dimensions = dim;

        // Removed again in OnDisable, so re-showing does not add Hide twice.
        closer.OnClick += Hide;
        LootButton.OnClick += Hide;

    }

    void OnDisable()
    {
        closer.OnClick -= Hide;
        LootButton.OnClick -= Hide;
    }
}
