using UnityEngine;

public class BasesManager : MonoBehaviour
{

    private HomeBase opponentBase;

    public static BasesManager ActiveInstance { get; private set; }

    // The base being viewed or attacked.
    public static HomeBase CurrentHomeBase { get; set; }

    public static void NetworkSetup()
    {
        CommandProcessor.RegisterCallback(typeof(ClientCmdUserVisitResp), UserVisitCallback, null);
    }//NetworkSetup

    // Shows the given base, or none when null. An opponent's base is loaded from the server first.
    public void ShowBase(HomeBase homeBase)
    {
        CurrentHomeBase = homeBase;
        HideOpponentBase();

        if (homeBase == null || homeBase.BaseType == HomeBaseType.PlayerHome)
        {
            if (BattleUi.ActiveInstance.gameObject.activeSelf)
            {
                BattleUi.ActiveInstance.Activate(false);
            }
        }
        else if (homeBase.BaseType == HomeBaseType.Replay)
        {
            ShowOpponentBase(homeBase);
        }
        else
        {
            ServerQueue.PushToServer(new ServerCmdUserVisit(homeBase.User.DAO._id));
        }
    }//ShowBase

    public void ShowIcons(bool value, Planet planet)
    {
        foreach (Planet p in PlanetManager.Planets)
        {
            foreach (HomeBase homeBase in p.Homebases)
            {
                homeBase.Icon.ShowIcon(value && (planet == null || p == planet));
            }
        }
    }//ShowIcons

    private void ShowOpponentBase(HomeBase homeBase)
    {
        HideOpponentBase();
        opponentBase = homeBase;
        homeBase.ShowLayout(GameState.Opponent);
    }//ShowOpponentBase

    private void HideOpponentBase()
    {
        if (opponentBase != null)
        {
            opponentBase.HideLayout();
            opponentBase = null;
        }
    }//HideOpponentBase

    private static void UserVisitCallback(BaseClientCmd command, Object parameter)
    {
        ClientCmdUserVisitResp response = (ClientCmdUserVisitResp)command;
        HomeBase homeBase = CurrentHomeBase;
        if (response.ErrorCode != (int)ErrorCode.NoError || homeBase == null)
        {
            Debug.LogWarning("The visited base could not be shown. Error code: " + response.ErrorCode);
            return;
        }

        User opponent = GameState.Opponent;
        opponent.Initialize(null);
        opponent.CopyFrom(response.battleUser);
        ActiveInstance.ShowOpponentBase(homeBase);

        LootDAO loot = homeBase.BaseType == HomeBaseType.CampaignOpponent ? homeBase.Icon.CampaignLoot : response.battleUser.loot;
        BattleUi.ActiveInstance.Activate(true, homeBase.BaseType != HomeBaseType.Replay, loot);
    }//UserVisitCallback

    void Awake()
    {
        BasesManager.ActiveInstance = this;
    }//awake

    // The game starts on the player's base (where the camera's intro lands): the first step of the world history.
    void Start()
    {
        ShowBase(HomeBase.PlayerHomeBase);
        WorldViewManager.ActiveInstance.addHistoryitem(null);
        WorldViewManager.ActiveInstance.addHistoryitem(HomeBase.PlayerHomeBase);
    }//start

}//class
