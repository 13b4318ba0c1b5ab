/*
 * Drives the settings window: a panel that slides in from above, with three tabs for audio
 * volumes, for renaming or changing the password of the current account, and for switching to
 * another account. Button and tab handlers are attached in OnEnable and removed in OnDisable.
 * Awake must run first, because it records the panel's resting position and fills the localized
 * labels. Account actions check the input fields, show the hourglass, register a static response
 * callback with this instance as its parameter, and then queue a server command. The callback
 * later reads the fields back through that parameter and either updates the game state or reports
 * the error.
 */
using System;
using Holoville.HOTween;
using UnityEngine;

public class WinSettings : MonoBehaviour
{

    public tk2dUIItem CloseButton;
    public tk2dUIItem Closer;
    public tk2dUIItem ButtonSettings;
    public tk2dUIItem TabAudio;
    public tk2dUIItem TabAccountSettings;
    public tk2dUIItem TabSwitchUser;
    public tk2dUIItem ButtonSwitchAccount;
    public tk2dUIItem ButtonChangeName;
    public tk2dUIItem ButtonChangePass;

    public GameObject WinGraphics;
    public GameObject AudioGraphics;
    public GameObject AccountSettingsGraphics;
    public GameObject SwitchAccountGraphics;

    public tk2dUIScrollbar FxVolumeSlider;
    public tk2dUIScrollbar MusicVolumeSlider;
    public CheckBox EnergySave;

    [Header("Loca")]
    public tk2dTextMesh winTitle;
    public tk2dTextMesh winSubTitle;
    public tk2dTextMesh renameButtonLabel;
    public tk2dTextMesh changePWButtonLabel;
    public tk2dTextMesh switchButtonLabel;
    public tk2dTextMesh audioTabLabel;
    public tk2dTextMesh loginTabLabel;
    public tk2dTextMesh registerTabLabel;
    public tk2dUITextInput inputChangeUser;
    public tk2dUITextInput inputLoginPass;
    public tk2dUITextInput inputSwitchAccountUser;
    public tk2dUITextInput inputSwitchAccountPass;
    public tk2dUITextInput inputRegisterEMail;
    public tk2dTextMesh fxVolumeLabel;
    public tk2dTextMesh musicVolumeLabel;
    public tk2dTextMesh VersionLabel;

    /// <summary>
    /// Resting local position of WinGraphics, captured in Awake before show() first moves it; every
    /// slide-in tweens back to this point.
    /// </summary>
    private Vector3 targetPosition;
    private Vector3 startPosition;

    /// <summary>
    /// Set in Awake, so it refers to the most recently awoken window.
    /// </summary>
    public static WinSettings ActiveInstance { get; private set; }

    public void SetButtonVisible(bool value)
    {
        ButtonSettings.gameObject.SetActive(value);
    }

    /// <summary>
    /// Enables or disables toggling the settings window via the settings button.
    /// </summary>
    public void SetInteractionEnabled(bool b)
    {
        // Removing first keeps toggleOptions from being attached twice when enabling is requested
        // repeatedly; removing a handler that is not attached does nothing in C#.
        ButtonSettings.OnClick -= toggleOptions;
        if (b)
        {
            ButtonSettings.OnClick += toggleOptions;
        }
    }

    public void show()
    {
        WindowManager.closeAllWindows();

        WindowManager.openWin(gameObject);

        // close building context, else it stays visible
        if (BuildingContext.ActiveInstance != null)
        {
            BuildingContext.removeCurrent();
        }

        GuiMain.ActiveInstance.showMainMenu(false);

        // The panel starts 5.3 units above its resting point and tweens down over 0.25 seconds;
        // with a resting y of 0 it slides from y 5.3 to y 0.
        Vector3 fromPosition = targetPosition;
        fromPosition.y += 5.3f;
        WinGraphics.transform.localPosition = fromPosition;
        WinGraphics.SetActive(true);
        float time = 0.25f;
        HOTween.To(WinGraphics.transform, time, new TweenParms().Prop("localPosition", targetPosition));

        // Clicking the audio tab runs switchToAudio through the handler added in OnEnable, so each
        // opening starts on the audio tab with the sliders synced to the sound manager.
        TabAudio.SimulateClick();
    }

    public void Close()
    {
        hide();
    }

    public void hide()
    {
        ColorButton.setAllInactive();
        // The main menu comes back only when no battle is running.
        GuiMain.ActiveInstance.showMainMenu(!BattleUi.ActiveInstance.InBattle);

        WinGraphics.SetActive(false);
    }

    public void OnFxVolumeChanged()
    {
        Soundman.ActiveInstance.ChangeFxVolumeTo(FxVolumeSlider.Value);
        // The label shows the slider value times 11, so a value of 0.5 reads 5.5.
        fxVolumeLabel.text = StringDB.Get(210) + ": " + FxVolumeSlider.Value * 11.0f;
    }

    public void OnMusicVolumeChanged()
    {
        Soundman.ActiveInstance.ChangeMusicVolumeTo(MusicVolumeSlider.Value);
        musicVolumeLabel.text = StringDB.Get(211) + ": " + MusicVolumeSlider.Value * 11.0f;
    }

    private void adjustVolumeDisplays()
    {
		// Without a sound manager, the sliders and labels keep their previous values.
		if (Soundman.ActiveInstance != null)
		{
	        FxVolumeSlider.Value = Soundman.ActiveInstance.FxVolume;
	        MusicVolumeSlider.Value = Soundman.ActiveInstance.MusicVolume;
	
	        fxVolumeLabel.text = StringDB.Get(210) + ": " + FxVolumeSlider.Value * 11.0f;
	        musicVolumeLabel.text = StringDB.Get(211) + ": " + MusicVolumeSlider.Value * 11.0f;
		}
    }

    private void toggleOptions()
    {
        // Visibility is read from WinGraphics, which show and hide switch on and off.
        if (WinGraphics.activeSelf)
        {
            hide();
        }
        else
        {
            show();
        }
    }

    /// <summary>
    /// Each tab method activates exactly one of the three panels and sets the subtitle; only the
    /// audio tab refreshes the sliders from the sound manager.
    /// </summary>
    void switchToAudio()
    {
        AudioGraphics.SetActive(true);
        AccountSettingsGraphics.SetActive(false);
        SwitchAccountGraphics.SetActive(false);
        winSubTitle.text = StringDB.Get(195);
        adjustVolumeDisplays();
    }

    void switchToLogin()
    {
        AudioGraphics.SetActive(false);
        AccountSettingsGraphics.SetActive(true);
        SwitchAccountGraphics.SetActive(false);
        winSubTitle.text = StringDB.Get(202);
    }

    void switchToRegister()
    {
        AudioGraphics.SetActive(false);
        AccountSettingsGraphics.SetActive(false);
        SwitchAccountGraphics.SetActive(true);
        winSubTitle.text = StringDB.Get(203);
    }

    /// <summary>
    /// Checks the rename and password fields and shows the first problem as an alert: first the
    /// name error from GeneralHelper, then a password shorter than five characters.
    /// </summary>
    private bool loginFieldsOk
    {
        get
        {
			string error = GeneralHelper.GetAnyPortalNameErrorMessage(inputChangeUser.Text);
			if (error != null)
			{
				Message.show(error, Message.AlertColor);
				return false;
            }
            if (inputLoginPass.Text.Length < 5)
            {
                Message.show(StringDB.Get(206), Message.AlertColor);
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Applies the same checks as loginFieldsOk to the account switch fields.
    /// </summary>
    private bool switchAccountFieldsOk
    {
        get
        {
			string error = GeneralHelper.GetAnyPortalNameErrorMessage(inputSwitchAccountUser.Text);
			if (error != null)
			{
				Message.show(error, Message.AlertColor);
				return false;
			}
            if (inputSwitchAccountPass.Text.Length < 5)
            {
                Message.show(StringDB.Get(206), Message.AlertColor);
                return false;
            }
            return true;
        }
    }

    private void renameUser()
    {
        // no change requested, ignore
        if (inputChangeUser.Text == GameState.Player.DAO.name)
        {
            Message.show(StringDB.Get(231).Replace("[NAME]",GameState.Player.DAO.name), Message.AlertColor);
            return;
        }
		string errorMsg = GeneralHelper.GetAnyPortalNameErrorMessage(inputChangeUser.Text);
		if  (errorMsg != null)
		{
			Message.show(errorMsg, Message.AlertColor);
			return;
		}

        // The hourglass stays active until NameChangeResponseCallback turns it off.
        HourGlass.ActiveInstance.Activate();

        // The callback is registered before the command is queued, with this window as the
        // parameter that the static callback casts back to read the entered name.
        CommandProcessor.RegisterCallback(
            typeof(ClientCmdUserNameChangeResp),
            NameChangeResponseCallback,
            this);

        ServerQueue.PushToServer(new ServerCmdUserNameChange(inputChangeUser.Text));
    }

    private void changePassword()
    {
        // A password change checks only the minimum length of five characters.
        if (inputLoginPass.Text.Length < 5)
        {
            Message.show(StringDB.Get(206), Message.AlertColor);
            return;
        }

        HourGlass.ActiveInstance.Activate();

        CommandProcessor.RegisterCallback(
            typeof(ClientCmdUserPasswordChangeResp),
            ChangePassResponseCallback,
            this);

        // The password goes through Security.ManglePassword before it is sent; the input field
        // keeps the typed text.
        string pass = Security.ManglePassword(inputLoginPass.Text, 0);

        ServerQueue.PushToServer(new ServerCmdUserPasswordChange(pass));
    }

    private void switchAccount()
    {
        // no change requested, ignore
        if (inputSwitchAccountUser.Text == GameState.Player.DAO.name)
        {
            Message.show(StringDB.Get(231).Replace("[NAME]", GameState.Player.DAO.name), Message.AlertColor);
            return;
        }
        // Only the same-name check and the password length check guard an account switch.
        if (inputSwitchAccountPass.Text.Length < 5)
        {
            Message.show(StringDB.Get(206), Message.AlertColor);
            return;
        }

        HourGlass.ActiveInstance.Activate();

        CommandProcessor.RegisterCallback(
            typeof(ClientCmdRegisterMobileResp),
            LoginRegisterResponseCallback,
            this);

        string pass = Security.ManglePassword(inputSwitchAccountPass.Text, 0);

        // The account switch is sent as a mobile registration that carries the device UID, the
        // entered name and the mangled password.
        ServerQueue.PushToServer(new ServerCmdRegisterMobile(
            GameConfiguration.DeviceUID,
            inputSwitchAccountUser.Text,
            pass,
            true));
    }

    private void Awake()
    {
        ActiveInstance = this;

        WinGraphics.SetActive(false);
        // Recorded after the panel is hidden but before any tween moves it, so it holds the
        // position laid out in the scene.
        targetPosition = WinGraphics.transform.localPosition;
        startPosition = targetPosition;
        startPosition.y -= 5.3f;

        winTitle.text = StringDB.Get(194);

        inputChangeUser.emptyDisplayText = StringDB.Get(199);
        inputLoginPass.emptyDisplayText = StringDB.Get(200);
        inputSwitchAccountUser.emptyDisplayText = StringDB.Get(199);
        inputSwitchAccountPass.emptyDisplayText = StringDB.Get(200);
        inputRegisterEMail.emptyDisplayText = StringDB.Get(207);
        renameButtonLabel.text = StringDB.Get(227);
        switchButtonLabel.text = StringDB.Get(198); // same as register
        changePWButtonLabel.text = StringDB.Get(228);
        audioTabLabel.text = StringDB.Get(196).ToUpper();
        loginTabLabel.text = StringDB.Get(197).ToUpper();
        registerTabLabel.text = StringDB.Get(198).ToUpper();

        EnergySave.SetLabel(StringDB.Get(272));
        // A stored vSyncCount above 1 means energy saving was on; with nothing stored, the default
        // of 1 leaves it off.
        int sync = ValueStore.ReadInt("vSyncCount", 1);
        EnergySave.IsChecked = sync > 1;
        QualitySettings.vSyncCount = sync;

        VersionLabel.text = "Version " + Application.version;

    }
    void OnEnable()
    {
        CloseButton.OnClick += hide;
        Closer.OnClick += hide;
        ButtonSettings.OnClick += toggleOptions;
        TabAudio.OnClick += switchToAudio;
        TabAccountSettings.OnClick += switchToLogin;
        TabSwitchUser.OnClick += switchToRegister;
        ButtonChangeName.OnClick += renameUser;
        ButtonChangePass.OnClick += changePassword;
        ButtonSwitchAccount.OnClick += switchAccount;
        // OnEnable runs after Awake, so each time the window is enabled the current player name
        // replaces the placeholder set there.
        inputChangeUser.emptyDisplayText = GameState.Player.DAO.name;

        EnergySave.OnCheck += OnEnergyCheck;
    }
    void OnDisable()
    {
        CloseButton.OnClick -= hide;
        Closer.OnClick -= hide;
        ButtonSettings.OnClick -= toggleOptions;
        TabAudio.OnClick -= switchToAudio;
        TabAccountSettings.OnClick -= switchToLogin;
        TabSwitchUser.OnClick -= switchToRegister;
        ButtonChangeName.OnClick -= renameUser;
        ButtonChangePass.OnClick -= changePassword;
        ButtonSwitchAccount.OnClick -= switchAccount;

        EnergySave.OnCheck -= OnEnergyCheck;
    }

    private void OnEnergyCheck(CheckBox obj)
    {
        // A vSyncCount of 2 waits for every second vertical blank, which halves the frame rate
        // compared with 1; the value is stored so Awake restores it on the next start.
        int eco = 1;
        if (EnergySave.IsChecked)
            eco = 2;
        QualitySettings.vSyncCount = eco;
        ValueStore.WriteInt("vSyncCount", eco);
    }

    private void processAlvarioErrorString(string response)
	{
		// Splits a response into comma-separated pieces and queues the fourth quote-delimited
		// token of each piece as an alert. For the piece "error":"No name", the quote split gives
		// an empty string, error, a colon, No name and an empty string, so index 3 is No name.
		// Pieces with fewer than four tokens are skipped.
		string[] final_tokens = response.Split(',');
		
		foreach(string s in final_tokens)
		{
			string[] tokens = s.Split('"'); //see if any error message indexes in
			if(tokens.Length > 3)
			{ //the error message is at index 3
				string error = System.Text.RegularExpressions.Regex.Unescape(tokens[3]); //decode encoded Spaces in string too.
				OnscreenMessages.ActiveInstance.Enqueue(error, OnscreenMessages.ActiveInstance.alertColor, false);
			}
		}

		return;
	}

    /// <summary>
    /// Runs when the name change response arrives; parameter is the WinSettings registered in
    /// renameUser, whose input field still holds the requested name.
    /// </summary>
    private static void NameChangeResponseCallback(BaseClientCmd command, UnityEngine.Object parameter)
    {
        HourGlass.ActiveInstance.Activate(false);
        ClientCmdUserNameChangeResp resp = (ClientCmdUserNameChangeResp)command;
        
		// No error (-1 means OK)
		if(resp.ErrorCode == (int)ErrorCode.NoError)
        {
			WinSettings ws = (WinSettings)parameter;
            PlayerStats.ActiveInstance.NameText.text = ws.inputChangeUser.Text;
            GameState.Player.DAO.name = ws.inputChangeUser.Text;
            Message.show(StringDB.Get(229).Replace("[NAME]", ws.inputChangeUser.Text), Message.GreenColor);
            // The new name is also persisted under user_name.
            ValueStore.WriteString("user_name", ws.inputChangeUser.Text);
        }
        else
        {
            Debug.LogError("The server has responded with error code " + resp.ErrorCode + " to a name change request! (Dev K.)");
        }
    }

    private static void ChangePassResponseCallback(BaseClientCmd command, UnityEngine.Object parameter)
    {
        HourGlass.ActiveInstance.Activate(false);
        ClientCmdUserPasswordChangeResp resp = (ClientCmdUserPasswordChangeResp)command;
        
		// No error (-1 means OK)
		if(resp.ErrorCode == (int)ErrorCode.NoError)
        {
			WinSettings ws = (WinSettings)parameter;
            Message.show(StringDB.Get(230).Replace("[NAME]", ws.inputLoginPass.Text), Message.GreenColor);
        }
        else
        {
            Debug.LogError("The server has responded with error code " + resp.ErrorCode + " to a password change request! (Dev K.)");
        }
    }

    private static void LoginRegisterResponseCallback(BaseClientCmd command, UnityEngine.Object parameter)
    {
        // Removes its own registration first, so the handler is gone whichever branch follows.
        CommandProcessor.DeregisterCallback(
         typeof(ClientCmdRegisterMobileResp),
         LoginRegisterResponseCallback);

        ClientCmdRegisterMobileResp resp = (ClientCmdRegisterMobileResp)command;
        
		// No error (-1 means OK)
		if(resp.ErrorCode == (int)ErrorCode.NoError)
        {
			WinSettings ws = (WinSettings)parameter;
            ws.Close();

            // When loginReq is set, the hourglass stays on while automatic login is prepared and
            // the client restarts with an argument of 3.
            if (resp.loginReq)
            {
                Debug.Log("Login required, restarting! (Dev K.)");
                Loader.DoAutomaticLogin();
                Loader.RestartClient(3f);
            }
            else
            {
                HourGlass.ActiveInstance.Activate(false);
                Debug.LogWarning("ClientCmdRegisterMobileResp no loginReq!!1!!");
            }
        }
        else
        {
            HourGlass.ActiveInstance.Activate(false);

            // Error code 1 gets its own message; any other code is inserted into message 233 in
            // place of [ERROR] and logged.
            if (resp.ErrorCode == 1)
            {
                Message.show(StringDB.Get(232), Message.AlertColor);
            }
            else
            {   
                Message.show(StringDB.Get(233).Replace("[ERROR]", resp.ErrorCode.ToString()), Message.AlertColor);

                Debug.LogError("The server has responded with error code " + resp.ErrorCode + " to a mobile login request! (Dev K.)");
            }
        }
    }
}
