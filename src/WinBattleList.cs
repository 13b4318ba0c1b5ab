/*
 * Shows a window with two tabs: a battle history built from the replay list, and a paged
 * leaderboard loaded from the server. OnEnable wires the tab buttons, and show simulates a click
 * on one of them, so tab handlers run only while the window is active. The first leaderboard reply
 * builds two reusable page objects. After that, scroll events choose which two adjacent pages
 * those objects show and request any page not yet cached. Incoming battles are put at the front of
 * the replay list and announced with a message. They then either redraw the history or raise the
 * main menu counter.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using System.Collections.ObjectModel;
public class WinBattleList : MonoBehaviour {
    private static WinBattleList activeInstance;
    public tk2dUIItem closebutton;
	[Header ("Loca")]
    public tk2dTextMesh titleText;
	public tk2dTextMesh subtitleText;
	public tk2dTextMesh labelHistory;
	public tk2dTextMesh labelLeaderboard;

    //history stuff
    public tk2dUIScrollableArea ScrollAreaBattles;
    /// <summary>
    /// Template row for battle entries; its parent and position decide where clones go and where
    /// the list begins.
    /// </summary>
    public BattleMsgPrefab msgPrefab;

    //leaderboard stuff
    public tk2dUIScrollableArea ScrollAreaLeaderboard;
    public LeaderbordCardPrefab leaderCardPrefab;
    public LeaderboardPage leaderPagePrefab;

    //sub buttons
    public tk2dUIItem ButtonHistory;
    public tk2dUIItem ButtonLeaderboard;
    public tk2dUIItem ButtonLeaderboardRefresh;
    public tk2dUIItem ButtonScrollToPlayer;
    [HideInInspector]
    public bool isOnScreen;
    public GameObject NoHistoryMonkey;

    //history
    public float prefabSpacing = 1f;
    private List<BattleMsgPrefab> cachedBattleMsgPrefab = new List<BattleMsgPrefab>();
    private List<BattleMsgPrefab> screenBattleMsgPrefab = new List<BattleMsgPrefab>();

    //leaderboard
    public float leaderCardSpacing = 1f;
    private List<LeaderbordCardPrefab> cachedLeaderCardPrefab = new List<LeaderbordCardPrefab>();
    private List<LeaderbordCardPrefab> screenLeaderCardPrefab = new List<LeaderbordCardPrefab>();



    // receivestuff
    private bool inited = false;
    

    Vector3 TweenStartPos;
    Vector3 TweenEndPos;

    // leaderboard
    private int playercardIndex;
    /// <summary>
    /// Position of the player's card within its page, counted from 1 by calculatePlayerScrollvalue.
    /// </summary>
    public int PlayercardIndex {
        get { return playercardIndex; }
        set { playercardIndex = value; }
    }

    /// <summary>
    /// Set once the first leaderboard reply has built the pages. Scroll events are ignored until
    /// then, and a refresh clears it so the next reply rebuilds everything.
    /// </summary>
    bool leaderboardInited = false;
    /// <summary>
    /// Cached items per page index, filled by server replies; a null slot means the page still has
    /// to be requested.
    /// </summary>
    Collection<LeaderboardItemDAO>[] pageDatas;
    /// <summary>
    /// The two reusable page objects: slot 0 shows the upper of the two visible pages, and slot 1
    /// shows the page below it.
    /// </summary>
    private List<LeaderboardPage> pageGraphics = new List<LeaderboardPage>();
    
    
    /// <summary>
    /// Pages the two slots show now, and the pages they should show; both pairs start at 0.
    /// </summary>
    int[] pagesOnDisplay = new int[2];
    int[] pagesToDisplay = new int[2];
    int totalPages;
    /// <summary>
    /// Height of one page in content units; a page index times this is where that page object is
    /// placed.
    /// </summary>
    float pageYsize = 0f;
    /// <summary>
    /// Scroll value change that moves the view by one card.
    /// </summary>
    private float oneCardScrollValue = 0f;
    private int playerPage;
    private float playerScrollPositition;

    
    /// <summary>
    /// Leaves the window and starts playback of the chosen replay in the replay base view.
    /// </summary>
    public void OnBattleClicked(ReplayBattleDAO battle) {
        hide();
        DistanceCamera.forceTransition = true;
        WorldViewManager.ActiveInstance.ZoomToReplayBase();
        GameState.Opponent.DAO.name = battle.defender_name; // the replayed base's owner, as the replay sets the opponent up
        BattleUi.ActiveInstance.Activate(true, false, null);
        BattleReplay.BeginReplay(battle._id);
    }

    /// <summary>
    /// Hides the window, moves the camera to the replay base and asks the server for the chosen
    /// player's base.
    /// </summary>
    public void OnVisitClicked(LeaderboardItemDAO item) {
        hide();
        DistanceCamera.forceTransition = true;
        WorldViewManager.ActiveInstance.ZoomToReplayBase();
        BasesManager.CurrentHomeBase = HomeBase.ReplayHomeBase;
        ServerQueue.PushToServer(new ServerCmdUserVisit(item._id));
    }

    /// <summary>
    /// Only the clicked message shows its confirmation; every other message on screen is reset
    /// first.
    /// </summary>
    public void OnItemClicked(BattleMsgPrefab msg) {
        foreach (BattleMsgPrefab msgpref in screenBattleMsgPrefab) {
            msgpref.showConfirm(false);
        }
        msg.showConfirm(true);
    }

    public static WinBattleList ActiveInstance {
        get {
            if (activeInstance == null) {
                activeInstance = WinBattleList.create();
            }
            return WinBattleList.activeInstance;
        }
    }
    
    void Awake() {
        activeInstance = this;
        titleText.text = StringDB.Get(176);
        TweenEndPos = Vector3.zero;
        TweenStartPos = new Vector3 (TweenEndPos.x, TweenEndPos.y-6, TweenEndPos.z);
        
        msgPrefab.gameObject.SetActive(false);
        leaderPagePrefab.gameObject.SetActive(false);
        leaderCardPrefab.gameObject.SetActive(false);
        
        labelHistory.text = StringDB.Get(265).ToUpper();
        labelLeaderboard.text = StringDB.Get(266).ToUpper();
        titleText.text = StringDB.Get(267);
        subtitleText.text = StringDB.Get(265);

        // The leaderboard callback is registered once here, for the life of the instance.
        NetworkSetup();
    }

    /// <summary>
    /// Picks text by whether the player won and whether the player attacked, filling [NAME], [RANK]
    /// and [LEVEL] from the other side of the battle; wins show in green, losses in the alert
    /// color.
    /// </summary>
    private void createMessage(ReplayBattleDAO battle) {
        string line1;
        string line2;

        if (battle.winner_ref == GameState.Player.DAO._id) {
            if (battle.attacker_id == GameState.Player.DAO._id) {
                line1 = StringDB.Get(262).Replace("[RANK]", battle.defender_rank.ToString());
                line2 = StringDB.Get(256).Replace("[NAME]", battle.defender_name).Replace("[RANK]", battle.defender_rank.ToString()).Replace("[LEVEL]", battle.defender_level.ToString());
            } else {
                line1 = StringDB.Get(261);
                line2 = StringDB.Get(259).Replace("[NAME]", battle.attacker_name).Replace("[RANK]", battle.attacker_rank.ToString()).Replace("[LEVEL]", battle.attacker_level.ToString());
            }
            Message.show(line1+"\n"+line2, Message.GreenColor);
        } else {
            if (battle.attacker_id == GameState.Player.DAO._id) {
                line1 = StringDB.Get(260);
                line2 = StringDB.Get(258).Replace("[NAME]", battle.defender_name).Replace("[RANK]", battle.defender_rank.ToString()).Replace("[LEVEL]", battle.defender_level.ToString());
                
            } else {
                line1 = StringDB.Get(263).Replace("[RANK]", battle.attacker_rank.ToString());
                line2 = StringDB.Get(257).Replace("[NAME]", battle.attacker_name).Replace("[RANK]", battle.attacker_rank.ToString()).Replace("[LEVEL]", battle.attacker_level.ToString());
            }
            Message.show(line1+"\n"+line2, Message.AlertColor);
        }
    }
    
    /// <summary>
    /// Each battle is inserted at the front, so for input [A, B] the list begins B, A. While the
    /// window is hidden, the count is added to the main menu counter instead, which OnEnable
    /// resets.
    /// </summary>
    public void OnNewBattles(Collection<ReplayBattleDAO> battles) {
        foreach(ReplayBattleDAO battle in battles) {
            GameState.ReplayList.Insert(0, battle);
            createMessage(battle);
        }
        if (isOnScreen) updateBattleList();
        else GuiMain.ActiveInstance.mainMenu.NumNewBattles += battles.Count;
    }
    


    public void Toggle() {
        if ( isOnScreen ) hide();
        else show();
    }
    public void show() {
        if ( isOnScreen ) {
            return;
        }
        WindowManager.openWin(gameObject);
        isOnScreen = true;
        // SetActive runs OnEnable first, which wires the tab buttons, so the simulated clicks
        // below reach showHistory or showLeaderboard.
        this.gameObject.SetActive( true );
        gameObject.transform.localPosition = TweenStartPos;
        
        HOTween.To( gameObject.transform, 0.15f, new TweenParms().Prop("localPosition", TweenEndPos ) );

        // The first show opens the history; later shows reopen whichever tab's scroll area is
        // active, which also refreshes that tab.
        if(!inited) {
            ButtonHistory.SimulateClick();
            inited = true;
        } else {
            if (ScrollAreaBattles.gameObject.activeSelf)
                ButtonHistory.SimulateClick();
            else
                ButtonLeaderboard.SimulateClick();
        }
            

    }

    /// <summary>
    /// Returns all rows to the pool, then lays out every replay downward from the template
    /// position. With the template at y 0, spacing 1 and 3 replays, rows sit at 0, -1 and -2, and
    /// the content length is 3.
    /// </summary>
    private void updateBattleList()
    {
        returnCachePrefabs();

        Vector3 offsetVec = msgPrefab.transform.localPosition;

        foreach (ReplayBattleDAO battle in GameState.ReplayList) {
            BattleMsgPrefab msg = getCachedMsgPrefab();
            msg.transform.parent = msgPrefab.transform.parent;
            msg.transform.localPosition = offsetVec;
            msg.Setup(battle);
            
            offsetVec.y -= prefabSpacing;

            msg.gameObject.SetActive( true );
        }

        // The empty-history placeholder shows only when there are no replays.
        NoHistoryMonkey.SetActive(GameState.ReplayList.Count == 0);

        ScrollAreaBattles.ContentLength = -offsetVec.y;
    }

    public void Close() {
        hide();
    }

    public void hide() {
        if ( !isOnScreen ) {
            return;
        }
        isOnScreen = false;
        // Deactivate runs after the 0.1 second slide; OnDisable then restores the world GUI and
        // unwires the buttons.
        HOTween.To( gameObject.transform , 0.1f, new TweenParms().Prop( "localPosition", TweenStartPos ).OnComplete( Deactivate ) );
    }

    private void returnCachePrefabs()
    {
        foreach (BattleMsgPrefab msg in screenBattleMsgPrefab) {
            cachedBattleMsgPrefab.Add(msg);
            msg.gameObject.SetActive(false);
        }
        screenBattleMsgPrefab.Clear();
    }

    private void returnCacheLeaderPrefabs()
    {
        foreach (LeaderbordCardPrefab msg in screenLeaderCardPrefab) {
            cachedLeaderCardPrefab.Add(msg);
            msg.gameObject.SetActive(false);
        }
        screenLeaderCardPrefab.Clear();
    }
    
    public void Deactivate() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// A pooled or new message is recorded as on screen here, so callers only parent, position and
    /// set it up.
    /// </summary>
    private BattleMsgPrefab getCachedMsgPrefab() {
        BattleMsgPrefab temp;
        if (cachedBattleMsgPrefab.Count > 0) {
            temp = cachedBattleMsgPrefab[0];
            cachedBattleMsgPrefab.Remove(temp);
        } else {
            temp = (BattleMsgPrefab)Instantiate(msgPrefab);
        }
        screenBattleMsgPrefab.Add(temp);
        return temp;
    }

    public LeaderbordCardPrefab getCachedLeaderPrefab() {
        LeaderbordCardPrefab temp;
        if (cachedLeaderCardPrefab.Count > 0) {
            temp = cachedLeaderCardPrefab[0];
            cachedLeaderCardPrefab.Remove(temp);
        } else {
            temp = (LeaderbordCardPrefab)Instantiate(leaderCardPrefab);
        }
        screenLeaderCardPrefab.Add(temp);
        return temp;
    }

    /// <summary>
    /// Passes the clicked card to both page objects.
    /// </summary>
    public void OnLeaderboardCardClicked(LeaderbordCardPrefab clickedCard) {
        foreach (LeaderboardPage page in pageGraphics) {
            page.ShowCardContext(clickedCard); 
        }
    }
    
    
    #region Network

    private void NetworkSetup() {
        // This window is passed as the callback parameter.
        CommandProcessor.RegisterCallback(typeof(ClientCmdLeaderboardResp), LeaderboardResponseCallback, this);
    }
    
    // init
    private void initPages(int totalPages, int playerPage) {
        // The page of the first reply is kept as the player's page.
        this.playerPage = playerPage;
        pageDatas = new Collection<LeaderboardItemDAO>[totalPages + 1];

        foreach (LeaderboardPage page in pageGraphics)
            Destroy(page.gameObject);

        pageGraphics.Clear();
        pageGraphics = new List<LeaderboardPage>();


        this.totalPages = totalPages;
        

        // Only two page objects exist whatever the page count; scrolling moves them and swaps
        // their data.
        int pageCount = 2;
        for (int i = 0; i < pageCount; i++) {

            LeaderboardPage page = (LeaderboardPage)Instantiate(leaderPagePrefab);
            page.transform.parent = leaderPagePrefab.transform.parent;
            page.transform.localPosition = page.transform.localPosition;

            // Each page object gets the configured page size, the card spacing and the card
            // template.
            page.initPageGraphics((int) GameConfiguration.LeaderboardPageSize, leaderCardSpacing, leaderCardPrefab);

            pageGraphics.Add(page);
        }

        // Example: spacing 1, page size 10 and 5 pages give a page height of 10 and a content
        // length of 50; with a visible length of 10, one card is 1/40 = 0.025 of the scroll range.
        pageYsize = leaderCardSpacing * GameConfiguration.LeaderboardPageSize;
        ScrollAreaLeaderboard.ContentLength = GameConfiguration.LeaderboardPageSize * leaderCardSpacing * totalPages;
        oneCardScrollValue = leaderCardSpacing / (ScrollAreaLeaderboard.ContentLength - ScrollAreaLeaderboard.VisibleAreaLength);

        Debug.Log("oneCardScrollValue " + oneCardScrollValue);
        Debug.Log("ScrollAreaLeaderboard.Value " + ScrollAreaLeaderboard.Value);
        pagesToDisplay[0] = playerPage;
        // This call returns at once, because leaderboardInited is still false while the first
        // reply is handled.
        OnLeaderboardScrolled(ScrollAreaLeaderboard);
    }
    
    void OnLeaderboardScrolled(tk2dUIScrollableArea area) {
        if ( !leaderboardInited ) {
            return;
        }
        
        // Half of one page's share of the scroll range, so the upper slot switches pages only once
        // the view is halfway into the next one.
        float hoverStart = (1f/(float)totalPages)*0.5f;
        
        // With 4 pages: value 0 gives floor(-0.5), clamped to 0, so pages 0 and 1; value 0.5 gives
        // floor(1.5) = 1, so pages 1 and 2; value 1 gives 3 and 3, which the block below turns
        // into 2 and 3.
        pagesToDisplay[0] = Mathf.Max(0,Mathf.Min( totalPages-1, (int)Mathf.Floor((float)totalPages*(area.Value-hoverStart))));
        pagesToDisplay[1] = Mathf.Min( totalPages-1, pagesToDisplay[0]+1);

        // At the last page the pair shifts up so two distinct pages stay shown; with a single page
        // both slots hold 0.
        if (pagesToDisplay[0] == totalPages - 1 && totalPages > 1) {
            pagesToDisplay[1] = pagesToDisplay[0];
            pagesToDisplay[0] = pagesToDisplay[0] - 1;
        }
        Debug.Log("scrollvalue " + area.Value);
        // A slot is reloaded only when its target page is not shown in either slot; it first moves
        // to that page's position in loading state.
        if (pagesOnDisplay[0] != pagesToDisplay[0] && pagesOnDisplay[1] != pagesToDisplay[0]) {
            pageGraphics[0].SetLoading(pagesToDisplay[0]*pageYsize);
            requestPage(pagesToDisplay[0]);
        }

        if (pagesOnDisplay[0] != pagesToDisplay[1] && pagesOnDisplay[1] != pagesToDisplay[1]) {
            pageGraphics[1].SetLoading(pagesToDisplay[1] * pageYsize);
            requestPage(pagesToDisplay[1]);
        }

      

        pagesOnDisplay[0] = pagesToDisplay[0];
        pagesOnDisplay[1] = pagesToDisplay[1];
    }
    // answer from server
    private void displayPage(int page) {

        // Both slots are refreshed from the cache, whatever page arrived; a slot whose page is
        // still missing goes into loading state and is requested.
        if (pagesToDisplay[0] > -1) {
            if (pageDatas[pagesToDisplay[0]] != null) {
                pageGraphics[0].SetData(pageDatas[pagesToDisplay[0]], pagesToDisplay[0], pagesToDisplay[0] * pageYsize);
            } else {
                pageGraphics[0].SetLoading(pagesToDisplay[0] * pageYsize);
                requestPage(pagesToDisplay[0]);
            }
        }

        // Slot 1 is filled only when its page lies below slot 0's, so with one page only slot 0
        // shows data.
        if (pagesToDisplay[1] > -1  && pagesToDisplay[1] > pagesToDisplay[0]) {
            if (pageDatas[pagesToDisplay[1]] != null) {
                pageGraphics[1].SetData(pageDatas[pagesToDisplay[1]], pagesToDisplay[1], pagesToDisplay[1] * pageYsize);
            } else {
                pageGraphics[1].SetLoading(pagesToDisplay[1] * pageYsize);
                requestPage(pagesToDisplay[1]);
            }
        }
    }

    /// <summary>
    /// Clears the init flag and the slot state and asks for the default page, so the next reply
    /// rebuilds the pages and the page cache from scratch.
    /// </summary>
    private void RefreshLeaderboard() {
        leaderboardInited = false;
        pagesOnDisplay = new int[2];
        pagesToDisplay = new int[2];
        ServerQueue.PushToServer(new ServerCmdLeaderboard(-1));
    }
    
    
    
    // from server
    private void requestPage(int page) {
        // Cached pages are shown at once; otherwise the reply to this request fills the cache and
        // redisplays.
        if (pageDatas[page] != null) {
            displayPage(page);
        } else {
            ServerQueue.PushToServer(new ServerCmdLeaderboard(page));
            Debug.Log("# requesting page from server... " + page);
        }
    }
    
    private void ScrollToPlayerposition() {
        // Uses the value computed when the first reply arrived.
        ScrollAreaLeaderboard.Value = playerScrollPositition;
    }
    // leaderboard callback
    private void LeaderboardResponseCallback(BaseClientCmd command, Object parameter) {
        // The first successful reply builds the pages, stores its items, jumps to the player's
        // scroll position and marks the leaderboard ready; later replies only cache and display
        // their page.
        ClientCmdLeaderboardResp rcmd = (ClientCmdLeaderboardResp)command;
        if (rcmd.ErrorCode == (int)ErrorCode.NoError) {
            
            if (!leaderboardInited) // FIRST init
            {
                initPages(rcmd.totalPages, rcmd.page);
                
            }
            pageDatas[rcmd.page] = rcmd.items;
            displayPage(rcmd.page);
            
            if (!leaderboardInited) // ASAP SCROLL TO PLAYER
            {
                playerScrollPositition = calculatePlayerScrollvalue();
                ScrollAreaLeaderboard.Value = playerScrollPositition;
                // The flag is set before calling OnLeaderboardScrolled, because that method
                // ignores calls until it is true.
                leaderboardInited = true;
                OnLeaderboardScrolled(ScrollAreaLeaderboard);
                Debug.LogWarning("........3 playerScrollPositition " + playerScrollPositition);
            }
            Debug.Log("ClientCmdLeaderboardResp, page: " + rcmd.page + ", items: " + rcmd.items.Count);
        } else {
            Debug.LogError("error on leaderboard answer");
        }
    }

    /// <summary>
    /// Maps the player's page and card to a scroll value. Continuing the example above, 50/40 =
    /// 1.25. Page 2 gives 2/5 × 1.25 = 0.5, and card 4 adds 3 × 0.025, for 0.575, which is 23 of
    /// the 40 scrollable units.
    /// </summary>
    private float calculatePlayerScrollvalue() {
        float howmanypages = (ScrollAreaLeaderboard.ContentLength / (ScrollAreaLeaderboard.ContentLength - ScrollAreaLeaderboard.VisibleAreaLength));
        return ((float)this.playerPage/(float)totalPages) * howmanypages + (oneCardScrollValue * (this.PlayercardIndex - 1));
    }
    #endregion
    
    
    public static WinBattleList create()
    {
        WinBattleList createdWin = (WinBattleList)Instantiate(PrefabLibrary.ActiveInstance.WinBattleList);
        createdWin.transform.parent = PrefabLibrary.ActiveInstance.ParentGuiBottomRight;
        createdWin.transform.localPosition = Vector3.zero;
        // The clone starts inactive, so the SetActive call in show is what runs OnEnable.
        createdWin.gameObject.SetActive(false);
        return createdWin;
    }
    
    
    private void showHistory() {
        // The history is rebuilt each time this tab opens.
        updateBattleList();
        ScrollAreaBattles.gameObject.SetActive(true);
        ScrollAreaLeaderboard.gameObject.SetActive(false); 
    }

    private void showLeaderboard() {
        ScrollAreaBattles.gameObject.SetActive(false);
        ScrollAreaLeaderboard.gameObject.SetActive(true);
        // The leaderboard is requested only until the first reply has built it, so later tab
        // switches keep the current pages.
        if (!leaderboardInited) {
            ServerQueue.PushToServer(new ServerCmdLeaderboard(-1));
        }
    }
    
    
    void onCloseButtClicked() {
        ColorButton.setAllInactive();
        hide();
    }
    
    void OnEnable() {
        GuiMain.HideWorldGui(true);
        // Opening the window clears the new-battle counter and wires the tab, refresh and
        // scroll-to-player buttons and the scroll event.
        GuiMain.ActiveInstance.mainMenu.NumNewBattles = 0;
        closebutton.OnClick += onCloseButtClicked;

        ButtonHistory.OnClick += showHistory;
        ButtonLeaderboard.OnClick += showLeaderboard;
        ScrollAreaLeaderboard.OnScroll += OnLeaderboardScrolled;
        ButtonLeaderboardRefresh.OnClick += RefreshLeaderboard;
        ButtonScrollToPlayer.OnClick += ScrollToPlayerposition;
    }
    
    void OnDisable() {
        GuiMain.HideWorldGui(false);
        // Every subscription made in OnEnable is removed, so reopening does not add handlers
        // twice.
        closebutton.OnClick -= onCloseButtClicked;

       ButtonHistory.OnClick -= showHistory;
        ButtonLeaderboard.OnClick -= showLeaderboard;
        ScrollAreaLeaderboard.OnScroll -= OnLeaderboardScrolled;
        ButtonLeaderboardRefresh.OnClick -= RefreshLeaderboard;
        ButtonScrollToPlayer.OnClick -= ScrollToPlayerposition;
    }
}
