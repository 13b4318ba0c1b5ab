/*
 * Shows a sliding achievements window with two scrollable lists, daily and long-term, built from
 * the player's achievements, and sends reward claims to the server. Callers reach one instance
 * through a static accessor that creates it from the prefab library on first use. Activating the
 * window rebuilds both lists from pooled row objects, and hiding slides it down and deactivates it
 * once the tween ends. A claim stores the achievement, registers a response handler and queues a
 * server command. The handler applies the returned buildings, power cores and status, then
 * rebuilds both lists.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
public class WinAchievements : MonoBehaviour {
    /// <summary>
    /// Set by Awake and by the accessor, so it refers to the instance that woke or was created most
    /// recently.
    /// </summary>
    private static WinAchievements activeInstance;
    public tk2dUIItem closebutton;

    public tk2dTextMesh titleText;
    public tk2dTextMesh titleTextDailies;
    public tk2dTextMesh subtitleText;
    public tk2dTextMesh subtitle2Text;

    public tk2dUIScrollableArea ScrollAreaDaily;
    public tk2dUIScrollableArea ScrollAreaLongterm;

    public AchievementDailyPrefab DailyPrefab;
    public AchievementLongPrefab LongtermPrefab;

    /// <summary>
    /// Vertical step between rows in both lists; each row sits this much lower than the one before,
    /// and the sum becomes the scroll content length.
    /// </summary>
    public float prefabSpacing = 1f;
    /// <summary>
    /// Pool of hidden daily rows ready for reuse, while the screen list holds the rows currently
    /// shown; between rebuilds every created row is in one of the two.
    /// </summary>
    private List<AchievementDailyPrefab> cachedDailies = new List<AchievementDailyPrefab>();
    private List<AchievementDailyPrefab> screenDailies = new List<AchievementDailyPrefab>();

    private List<AchievementLongPrefab> cachedLongs = new List<AchievementLongPrefab>();
    private List<AchievementLongPrefab> screenLongs = new List<AchievementLongPrefab>();


    public bool isOnScreen;
    Vector3 TweenStartPos;
    Vector3 TweenEndPos;
    /// <summary>
    /// Only the hide tween is kept, because it is the only one whose completion callback changes
    /// state.
    /// </summary>
    Tweener hideTween;

    /// <summary>
    /// Achievement whose claim awaits a server reply; only the latest claim is held, and the reply
    /// handler writes the returned status into it.
    /// </summary>
    Achievement currentClaimAchievement;

    public static WinAchievements ActiveInstance {
        get {
            if (activeInstance == null) {
                activeInstance = WinAchievements.create();
            }
            return WinAchievements.activeInstance;
        }
    }
    
    void Awake() {
        activeInstance = this;
        titleText.text = StringDB.Get(176);
        titleTextDailies.text = StringDB.Get(175);
        subtitleText.text = StringDB.Get(236);
        subtitle2Text.text = StringDB.Get(237);
        TweenEndPos = Vector3.zero;
        // The window rests at the origin and starts or ends its slide 6 units below it.
        TweenStartPos = new Vector3 (TweenEndPos.x, TweenEndPos.y-6, TweenEndPos.z);

        // The template rows stay hidden and serve only as sources for clones.
        DailyPrefab.gameObject.SetActive(false);
        LongtermPrefab.gameObject.SetActive(false);
    }

    public void Toggle() {
        if ( isOnScreen ) hide();
        else show();
    }
    /// <summary>
    /// Calls while already shown do nothing, so the slide-in never restarts.
    /// </summary>
    public void show() {
        if ( isOnScreen ) {
            return;
        }
        WindowManager.openWin(gameObject);
        isOnScreen = true;
        if ( hideTween != null ) hideTween.Kill(); // a closing tween still running would deactivate the window
        // Activating the object runs OnEnable, which rebuilds both lists before the slide starts.
        this.gameObject.SetActive( true );
        gameObject.transform.localPosition = TweenStartPos;

        HOTween.To( gameObject.transform, 0.15f, new TweenParms().Prop("localPosition", TweenEndPos ) );
    }

    public void Close() {
        hide();
    }

    public void hide() {
        if ( !isOnScreen ) {
            return;
        }
        // Scroll positions are reset now so the window reopens at the top of each list.
        ScrollAreaDaily.SetScrollPercentWithoutEvent(0f);
        ScrollAreaLongterm.SetScrollPercentWithoutEvent(0f);
        isOnScreen = false;
        // Deactivation waits for the 0.1 second slide to end; OnDisable then restores the world
        // GUI.
        hideTween = HOTween.To( gameObject.transform , 0.1f, new TweenParms().Prop( "localPosition", TweenStartPos ).OnComplete( Deactivate ) );
    }

    public void Deactivate() {
        gameObject.SetActive(false);
    }


    public void ClaimAchievementReward(Achievement achievement) {
        // A row that cannot be claimed only plays a sound and sends nothing.
        if (achievement.lootClaimable == false)
        {
            Soundman.ActiveInstance.PlayMonkeyBark();
            return;
        }

        currentClaimAchievement = achievement;

        HourGlass.ActiveInstance.Activate(true);
        // The command carries the template id and the star one above the current long-term star,
        // e.g. current star 2 asks for star 3.
        ServerCmdAchievementLootGrab cmd = new ServerCmdAchievementLootGrab (achievement.template.DAO._id, achievement.getCurrentLongtermStar () + 1);
        CommandProcessor.RegisterCallback(typeof(ClientCmdAchievementLootGrabResp), LootGrabCallback, null);
        ServerQueue.PushToServer(cmd);
    }


    public void LootGrabCallback(BaseClientCmd command, Object parameter) {
        // The busy indicator is cleared first so it also goes away when the reply carries an
        // error.
        HourGlass.ActiveInstance.Activate(false);
        ClientCmdAchievementLootGrabResp rcmd = (ClientCmdAchievementLootGrabResp)command;
        if (rcmd.ErrorCode != (int)ErrorCode.NoError) {
            Debug.LogWarning("LootGrabCallback did NOT work!");
            return;
        }
        // Buildings are replaced only when the reply includes them, while power cores are added to
        // the current total.
        if(rcmd.buildings!=null)
            GameState.UpdatePlayerBuildings(rcmd.buildings);
        GameState.Player.DAO.powerCore += rcmd.powerCore;
        PlayerStats.ActiveInstance.UpdateResources();
        // The rebuild below reorders the rows by the updated claim flags.
        currentClaimAchievement.SetData(rcmd.status);
        AchievementManager.ActiveInstance.UpdateAchievementUi();
        SetupDailies();
        SetupLongterms();
    }


    /// <summary>
    /// Takes the first pooled daily row, or clones the template when the pool is empty; the caller
    /// parents, positions and records the row.
    /// </summary>
    private AchievementDailyPrefab getCachedDaily() {
        AchievementDailyPrefab temp;
        if (cachedDailies.Count > 0) {
            temp = cachedDailies[0];
            cachedDailies.Remove(temp);
        } else {
            temp = (AchievementDailyPrefab)Instantiate(DailyPrefab);
        }
        return temp;
    }


    /// <summary>
    /// Lays out claimable dailies first, then remaining dailies that are not claimable. With 2
    /// claimable, 3 remaining and spacing 1, rows land at y 0 to -4, currentY ends at -5 and the
    /// content length is 5; with none it is 0.
    /// </summary>
    public void SetupDailies()
    {
        // clean up screen and set to cache
        foreach (AchievementDailyPrefab prefab in screenDailies) {
            cachedDailies.Add(prefab);
            prefab.gameObject.SetActive(false);
        }
        screenDailies.Clear();
        
        float currentY = 0f;
        AchievementDailyPrefab gor;

        // Add 'CLAIM' Items first
        foreach (Achievement achievement in GameState.Player.Achievements) {
            if(achievement.lootDailyClaimable) {
                gor = getCachedDaily();
                gor.transform.parent = ScrollAreaDaily.contentContainer.transform;
                // Clones take the template's z, so they share its depth.
                gor.transform.localPosition = new Vector3(0,currentY,DailyPrefab.transform.localPosition.z);
                
                gor.Setup(achievement);
                screenDailies.Add(gor);
                gor.gameObject.SetActive(true);
                
                currentY -= prefabSpacing;
            }
        }
        
        // add all non claimable, remaining ones after
        foreach (Achievement achievement in GameState.Player.Achievements) {
            if (achievement.isRemainingDaily && !achievement.lootDailyClaimable) {
                gor = getCachedDaily();
                gor.transform.parent = ScrollAreaDaily.contentContainer.transform;
                gor.transform.localPosition = new Vector3(0,currentY,DailyPrefab.transform.localPosition.z);
                
                gor.Setup(achievement);
                screenDailies.Add(gor);
                gor.gameObject.SetActive(true);
                
                currentY -= prefabSpacing;
            }
        }
        
        ScrollAreaDaily.ContentLength = -currentY;
        ScrollAreaDaily.SetScrollPercentWithoutEvent(0f);
    }
    
    /// <summary>
    /// Same pooling as getCachedDaily, for long-term rows.
    /// </summary>
    private AchievementLongPrefab getCachedLong() {
        AchievementLongPrefab temp;
        if (cachedLongs.Count > 0) {
            temp = cachedLongs[0];
            cachedLongs.Remove(temp);
        } else {
            temp = (AchievementLongPrefab)Instantiate(LongtermPrefab);
        }
        return temp;
    }
    
    
    /// <summary>
    /// The first pass takes any achievement with claimable long-term loot, daily or not; the second
    /// takes non-daily ones without it. Layout and content length work as in SetupDailies.
    /// </summary>
    public void SetupLongterms()
    {
        // clean up screen and set to cache
        foreach (AchievementLongPrefab prefab in screenLongs) {
            cachedLongs.Add(prefab);
            prefab.gameObject.SetActive(false);
        }
        screenLongs.Clear();
        
        float currentY = 0f;
        AchievementLongPrefab gor;

        // Add 'CLAIM' Items first
        foreach (Achievement achievement in GameState.Player.Achievements) {
            if(achievement.lootLongtimeClaimable) {
                gor = getCachedLong();
                gor.transform.parent = ScrollAreaLongterm.contentContainer.transform;
                gor.transform.localPosition = new Vector3(0,currentY,LongtermPrefab.transform.localPosition.z);
                
                gor.Setup(achievement);
                screenLongs.Add(gor);
                gor.gameObject.SetActive(true);
                
                currentY -= prefabSpacing;
            }
        }
        
        // add all non claimable, remaining ones after
        foreach (Achievement achievement in GameState.Player.Achievements) {
            if (!achievement.template.DAO.daily && !achievement.lootLongtimeClaimable) {
                gor = getCachedLong();
                gor.transform.parent = ScrollAreaLongterm.contentContainer.transform;
                gor.transform.localPosition = new Vector3(0,currentY,LongtermPrefab.transform.localPosition.z);
                
                gor.Setup(achievement);
                screenLongs.Add(gor);
                gor.gameObject.SetActive(true);
                
                currentY -= prefabSpacing;
            }
        }
        
        ScrollAreaLongterm.ContentLength = -currentY;
        ScrollAreaLongterm.SetScrollPercentWithoutEvent(0f);
    }
    
    
    /// <summary>
    /// Clones the library prefab under the bottom-right GUI parent, placed at that parent's origin.
    /// </summary>
    public static WinAchievements create()
    {
        Debug.Log("NEW WinAchievements created!");

        WinAchievements createdWin = (WinAchievements)Instantiate(PrefabLibrary.ActiveInstance.WinAchievements);
        createdWin.transform.parent = PrefabLibrary.ActiveInstance.ParentGuiBottomRight;
        createdWin.transform.localPosition = Vector3.zero;

        return createdWin;
    }

    void onCloseButtClicked() {
        ColorButton.setAllInactive();
        hide();
    }

    /// <summary>
    /// Lists are rebuilt on every activation, so the window reflects the player's achievements at
    /// that moment.
    /// </summary>
    void OnEnable() {
        GuiMain.HideWorldGui(true);
        closebutton.OnClick += onCloseButtClicked;
        
        SetupDailies();
        SetupLongterms();
    }

    /// <summary>
    /// Removing the handler here pairs with OnEnable, keeping one subscription per activation.
    /// </summary>
    void OnDisable() {
        GuiMain.HideWorldGui(false);
        closebutton.OnClick -= onCloseButtClicked;
    }
}
