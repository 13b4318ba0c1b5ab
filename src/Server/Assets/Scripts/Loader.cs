using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Kernys.Bson;
using UnityEngine;

/// <summary>
/// Boots the client. Start initializes the game subsystems, then a coroutine connects to the server
/// and waits for static data before sending a login by device id. The login reply arrives through a
/// one-shot CommandProcessor callback. Success sets up GameState, downloads content, replays the
/// paused client queue and loads the gameplay scene. RestartClient loads the loader scene again,
/// which runs this flow from the start.
/// </summary>
public class Loader : MonoBehaviour
{
    public const bool PortalBuild = false;
    public const string MobilePortalHost = "https://portal.example";

    // Network & Content Constants
    private const int ServerPort = 10000;
    /// <summary>
    /// An environment variable can override the server host; otherwise the built-in default is
    /// used.
    /// </summary>
    private static readonly string ServerName = Environment.GetEnvironmentVariable("GAME_SERVER_HOST") ?? "game.example";
    private static readonly string StaticFilesLocation = "http://" + ServerName + "/meta/";

    // Connection Constants
    private const float ConnectionTimeoutDuration = 10f; // Seconds.
    /// <summary>
    /// Together with the timeout, this gives at most 80 checks per connection attempt (10 / 0.125).
    /// </summary>
    private const float ConnectionCheckInterval = 0.125f;
    private const int ConnectionTries = 5;
    private const string FailureUrl = null;

    // Scenes
    private const string LoaderSceneName = "loader";
    private const string GameplaySceneName = "base1";

    // Unity Editor Inspector Properties
    public GameObject DebugLoginControls;
    public tk2dUITextInput DebugLoginTextInput;
    public tk2dUITextInput DebugServerInput;
    public tk2dUIItem DebugLoginBtn;
    public tk2dUIItem DebugClearButton;
    public tk2dTextMesh VersionText;

    public static void DoAutomaticLogin() { }

    /// <summary>
    /// A static method has no MonoBehaviour to run a coroutine on, so a temporary GameObject
    /// carrying CoroutineHelper hosts it.
    /// </summary>
    public static void RestartClient(float delayDuration = 0.0f)
    {
        GameObject temporaryObject = new GameObject("!RestartHelper", typeof(CoroutineHelper));
        MonoBehaviour behaviour = temporaryObject.GetComponent<MonoBehaviour>();
        behaviour.StartCoroutine(DelayedRestartClient(delayDuration));
    }

    /// <summary>
    /// The restart waits while a purchase is still processing, with the hourglass shown, then waits
    /// one more frame and any extra delay before reloading the loader scene.
    /// </summary>
    private static IEnumerator DelayedRestartClient(float delayDuration)
    {
        if (PaymentController.ProcessingPurchase)
        {
            HourGlass.ActiveInstance.Activate(true);
            while (PaymentController.ProcessingPurchase)
            {
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForEndOfFrame();
            HourGlass.ActiveInstance.Activate(false);
        }

        if (delayDuration > 0.0f)
        {
            yield return new WaitForSeconds(delayDuration);
        }

        Application.LoadLevel(LoaderSceneName);
    }

    private void Start()
    {
        // Every subsystem is initialized before the connection coroutine starts, since the
        // coroutine and the login flow use NetworkConnection, ServerQueue and CommandProcessor.
        Tracker.Initialize();
        StringDB.Initialize();
        Content.Initialize();

        GameConfiguration.Initialize(50.0f);
        GameSettings.Load();

        InputManager.Initialize(InputLaneID.AllCustomIDs);
        ModuleStack.Initialize(ModuleLaneID.AllCustomIDs);
        ServerQueue.Initialize();
        ClientQueue.Initialize();
        CommandProcessor.Initialize();
        NetworkConnection.Initialize();

        ArenaManager.Initialize();
        BattleManager.Initialize();
        BattleReplay.Initialize();

        MasterTimer.Initialize();

        DebugLoginControls.SetActive(false);

        StartCoroutine(ConnectThenFetchStaticData());
        VersionText.text = "Version " + Application.version;
    }

    private IEnumerator ConnectThenFetchStaticData()
    {
        Throbber.Show(true);

        int connectionTry = 0;
        float waitDuration = ConnectionTimeoutDuration;
        float waitInterval = ConnectionCheckInterval;
        // Makes up to ConnectionTries (5) attempts; a sixth pass gives up and hides the throbber
        // without retrying further.
        while (!NetworkConnection.IsOpen())
        {
            ++connectionTry;

            if (connectionTry > ConnectionTries)
            {
                Debug.LogWarning("Could not connect to the server. Please try again later.");
                Throbber.Show(false);
                yield break;
            }

            if (connectionTry > 1)
            {
                // On try 2 this reports 5 - 2 + 1 = 4 more tries, which counts the attempt about
                // to start.
                Debug.Log("Could not connect to the server, trying again up to " + (ConnectionTries - connectionTry + 1) + " more times.");
            }

            NetworkConnection.ConnectAsync(ServerName, ServerPort);

            waitDuration = ConnectionTimeoutDuration;
            // Polls until the connection leaves the connecting state or about 10 seconds have
            // passed.
            while (waitDuration > 0.0f && NetworkConnection.IsConnecting())
            {
                waitDuration -= waitInterval;
                yield return new WaitForSeconds(waitInterval);
            }

            if (!NetworkConnection.IsOpen())
            {
                Debug.Log("Could not establish a connection, trying again after " + waitDuration + " seconds.");

                // After a failed attempt it waits out the rest of the timeout, so each attempt
                // takes about 10 seconds in total.
                while (waitDuration > 0.0f)
                {
                    waitDuration -= waitInterval;
                    yield return new WaitForSeconds(waitInterval);
                }
            }
        }

        StaticDataInitializer.LoadDataAsync(StaticFilesLocation);

        // Polls at the connection check interval. A data failure stops the flow without retrying
        // or logging in.
        while (!StaticDataInitializer.IsDataComplete())
        {
            if (StaticDataInitializer.HasDataFailed())
            {
                Debug.LogWarning("Could not load the game data. Please try again later.");
                Throbber.Show(false);
                yield break;
            }
            yield return new WaitForSeconds(waitInterval);
        }

        Throbber.Show(false);
        AttemptLogin();
    }

    private void AttemptLogin()
    {
        // Guards against the connection having dropped while static data was loading.
        if (!NetworkConnection.IsOpen())
        {
            Debug.LogError("The client is not connected to the server! Cannot login.");
            return;
        }

        Throbber.Show(true);

        // The callback is registered before the login is pushed so the reply cannot arrive with no
        // handler, and this instance is passed as the callback parameter.
        CommandProcessor.RegisterCallback(typeof(ClientCmdLoginResp), LoginUserResponseCallback, this);
        ServerQueue.PushToServer(new ServerCmdLogin(GameConfiguration.DeviceUID, ServerCmdLogin.Type.DeviceID));
    }

    private void HandleLoginUser(ClientCmdLoginResp command)
    {
        // A failed login only logs a warning and hides the throbber; nothing retries it.
        if (command.user == null || command.user._id.Length <= 0)
        {
            Debug.LogWarning("The login attempt failed. Please try again.");
            Throbber.Show(false);
            return;
        }

        // ClientQueue stays paused until LoadScene calls Execute, which happens after GameState is
        // set up and content has downloaded.
        ClientQueue.Pause();
        SetupUserThenLoadContent(command.user, command.battles);
    }

    private void SetupUserThenLoadContent(UserDAO userDAO, Collection<ReplayBattleDAO> battles)
    {
        GameState.Initialize(userDAO, battles);
        StartCoroutine(LoadScene());
    }

    private IEnumerator LoadScene()
    {
        Content.StartDownload();
        while (!Content.HasDownloadFinished())
        {
            yield return new WaitForEndOfFrame();
        }
        // Waits one extra frame after the download finishes before the queue is run.
        yield return new WaitForEndOfFrame();

        ClientQueue.Execute();
        // Clears every callback, including any registered during loading, before the gameplay
        // scene replaces this one.
        CommandProcessor.ClearAllCallbacks();

        AsyncOperation asyncOperation = Application.LoadLevelAsync(GameplaySceneName);
        yield return asyncOperation;
    }

    private static void LoginUserResponseCallback(BaseClientCmd command, UnityEngine.Object parameter)
    {
        // The parameter is the Loader that AttemptLogin registered with the callback.
        Loader instance = (Loader)parameter;
        // Deregisters itself first, so the callback handles only one login reply.
        CommandProcessor.DeregisterCallback(typeof(ClientCmdLoginResp), LoginUserResponseCallback);

        ClientCmdLoginResp loginResp = (ClientCmdLoginResp)command;
        instance.HandleLoginUser(loginResp);
    }
}
