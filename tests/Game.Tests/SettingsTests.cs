using System.IO;
using System.Net.Sockets;
using Kernys.Bson;
using UnityEngine;
using Xunit;

// The settings window: audio and energy saver, rename, password, switching account.
[Collection("Game")]
public class SettingsTests
{
    [Fact]
    public void SettingsSetTheVolumeAndTheEnergySaver()
    {
        using (GameRun game = new GameRun())
        {
            WinSettings win = Open(game, null);
            Assert.True(win.WinGraphics.activeSelf && win.AudioGraphics.activeSelf);
            GameRun.Touch("slide WinSettings/WinGraphics/AudioGraphics/FxVolumeSlider 0.5");
            Click("WinGraphics/AudioGraphics/EnergySave");
            Assert.Contains("WinSettings/WinGraphics/AudioGraphics/fxVolumeLabel: " + StringDB.Get(210) + ": 5.5", game.Texts());
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("FxVolume", 1f));
            Assert.Equal(2, QualitySettings.vSyncCount);
            Assert.Equal(2, PlayerPrefs.GetInt("vSyncCount", 1));
            Click("WinGraphics/CloseButton");
            Assert.False(win.WinGraphics.activeSelf);
            // the settings outlast the game
            game.Restart();
            Click("ButtonSettings");
            Assert.Contains("WinSettings/WinGraphics/AudioGraphics/fxVolumeLabel: " + StringDB.Get(210) + ": 5.5", game.Texts());
        }
    }

    [Fact]
    public void RenameShowsTheNewNameOnTheHud()
    {
        using (GameRun game = new GameRun())
        {
            Open(game, "TabAccountSettings");
            GameRun.Touch("type WinSettings/WinGraphics/AccountSettingsGraphics/inputChangeUser Bongo");
            Click("WinGraphics/AccountSettingsGraphics/ButtonChangeName");
            Assert.True(game.RunUntil(() => game.Texts().Contains(StringDB.Get(229).Replace("[NAME]", "Bongo"))), "no message");
            Assert.Contains("PlayerStats/NameText: Bongo", game.Texts());
            Assert.Equal("Bongo", game.Server.Game.Players[0].User["name"].AsString);
            Assert.Equal("Bongo", PlayerPrefs.GetString("user_name", ""));
        }
    }

    [Fact]
    public void ChangePasswordSendsTheMangledPassword()
    {
        using (GameRun game = new GameRun())
        {
            Open(game, "TabAccountSettings");
            GameRun.Touch("type WinSettings/WinGraphics/AccountSettingsGraphics/inputLoginPass secret1");
            Click("WinGraphics/AccountSettingsGraphics/ButtonChangePass");
            Assert.True(game.RunUntil(() => game.Texts().Contains(StringDB.Get(230).Replace("[NAME]", "secret1"))), "no confirmation");
            Assert.Equal(Security.ManglePassword("secret1", 0), game.Server.Game.Players[0].Password);
        }
    }

    [Fact]
    public void ShortPasswordIsRefused()
    {
        using (GameRun game = new GameRun())
        {
            Open(game, "TabAccountSettings");
            GameRun.Touch("type WinSettings/WinGraphics/AccountSettingsGraphics/inputLoginPass abc");
            Click("WinGraphics/AccountSettingsGraphics/ButtonChangePass");
            Assert.True(game.RunUntil(() => game.Texts().Contains(StringDB.Get(206))), "no refusal");
            Assert.Equal("", game.Server.Game.Players[0].Password);
        }
    }

    [Fact]
    public void SwitchAccountReloadsAsTheOtherUser()
    {
        using (GameRun game = new GameRun())
        {
            Open(game, "TabSwitchUser");
            Register(game, "Zappa", "secret2");
            GameRun.Touch("type WinSettings/WinGraphics/SwitchAccountGraphics/inputSwitchAccountUser Zappa");
            GameRun.Touch("type WinSettings/WinGraphics/SwitchAccountGraphics/inputSwitchAccountPass secret2");
            Click("WinGraphics/SwitchAccountGraphics/ButtonSwitchAccount");
            Assert.True(game.RunUntil(() => GameObject.Find("Loader") != null), "no restart");
            game.RunToBase();
            Assert.Contains("PlayerStats/NameText: Zappa", game.Texts());
        }
    }

    [Fact]
    public void SwitchAccountWithAWrongPasswordIsRefused()
    {
        using (GameRun game = new GameRun())
        {
            Open(game, "TabSwitchUser");
            Register(game, "Zappa", "secret2");
            GameRun.Touch("type WinSettings/WinGraphics/SwitchAccountGraphics/inputSwitchAccountUser Zappa");
            GameRun.Touch("type WinSettings/WinGraphics/SwitchAccountGraphics/inputSwitchAccountPass wrong1");
            Click("WinGraphics/SwitchAccountGraphics/ButtonSwitchAccount");
            Assert.True(game.RunUntil(() => game.Texts().Contains(StringDB.Get(232))), "no refusal");
            Assert.Equal("Monkey 1", GameState.Player.DAO.name);
        }
    }

    static void Click(string path)
    {
        GameRun.Touch("click WinSettings/" + path);
    }

    // The gear icon, then a tab.
    static WinSettings Open(GameRun game, string tab)
    {
        game.RunToBase();
        Click("ButtonSettings");
        if (tab != null)
        {
            Click("WinGraphics/" + tab);
        }
        return WinSettings.ActiveInstance;
    }

    // Another device's player registers a name and password.
    static void Register(GameRun game, string name, string password)
    {
        using (TcpClient other = new TcpClient("127.0.0.1", 10000))
        {
            foreach (BaseServerCmd cmd in new BaseServerCmd[] { new ServerCmdLogin("other device", ServerCmdLogin.Type.DeviceID),
                new ServerCmdRegisterMobile("other device", name, Security.ManglePassword(password, 0), false) })
            {
                byte[] data = SimpleBSON.Dump(cmd.Encode());
                other.GetStream().Write(data, 0, data.Length);
            }
            Assert.True(game.RunUntil(() => game.Server.Game.Players.Exists(p => p.User["name"] == name)), "not registered");
        }
    }
}
