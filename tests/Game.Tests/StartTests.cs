using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Kernys.Bson;
using UnityEngine;
using Xunit;

// The start as a player sees it: the server stand-in on loopback, the example's scenes, frames.
[Collection("Game")]
public class StartTests
{
    [Fact]
    public void StartLogsInAndShowsTheHud()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            Assert.True(game.RunUntil(() => game.Texts().Contains("PlayerStats/CoreText: " + GameState.Player.DAO.powerCore)), "no resources");
            string texts = game.Texts();
            Assert.Contains("PlayerStats/NameText: " + GameState.Player.DAO.name, texts);
            Assert.Contains("PlayerStats/LevelText: " + GameState.Player.CalculateLevel(), texts);
            Assert.Contains(StringDB.Get(217).Replace("[USERNAME]", GameState.Player.DAO.name), texts);
        }
    }

    [Fact]
    public void LostConnectionRestartsIntoTheLoaderAndLogsInAgain()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            for (int n = 0; n < Soundman.ActiveInstance.maxBattleChannels; n++)
            {
                Soundman.ActiveInstance.PlayBattleSound(Soundman.ActiveInstance.ShootLaser, 1, 1, 1, true); // a battle's sounds
            }
            game.Server.Stop();
            string lost = StringDB.Get(264).Replace("[TIME]", 3.0f.ToString());
            Assert.True(game.RunUntil(() => game.Texts().Contains(lost)), "no lost-connection message");
            Assert.True(game.RunUntil(() => GameObject.Find("Loader") != null), "no restart into the loader");
            game.StartServer();
            game.RunToBase();
            Assert.NotNull(Soundman.ActiveInstance.PlayBattleSound(Soundman.ActiveInstance.ShootLaser)); // the old scene's channels are gone
        }
    }

    [Fact]
    public void LoginElsewhereShowsTheLogoutWarning()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            using (TcpClient other = new TcpClient("127.0.0.1", 10000))
            {
                ServerCmdLogin login = new ServerCmdLogin(GameConfiguration.DeviceUID, ServerCmdLogin.Type.DeviceID);
                byte[] data = SimpleBSON.Dump(login.Encode());
                other.GetStream().Write(data, 0, data.Length);
                Assert.True(game.RunUntil(() => game.Texts().Contains(StringDB.Get(216))), "no logout warning");
            }
            Assert.True(NetworkConnection.IsClosed());
        }
    }
}

/// <summary>
/// The server stand-in in-process and the game started through the example's scenes.
/// </summary>
public sealed class GameRun : IDisposable
{
    public GameServer.Server Server;
    public string DataDir;
    readonly bool developed;

    // developed: the server's players start with a developed base, past the tutorial (else as the tutorial's new player).
    public GameRun(bool developed = true)
    {
        this.developed = developed;
        Environment.SetEnvironmentVariable("GAME_SERVER_HOST", "127.0.0.1");
        EngineLoop.Reset();
        PlayerPrefs.DeleteAll(); // a new game on the device
        StartServer();
        Scenes.Register();
        EngineLoop.LoadScene(Scenes.Loader);
    }

    public void StartServer()
    {
        string data = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(data, "data", "statics.json")))
        {
            data = Path.GetDirectoryName(data.TrimEnd('/'));
        }
        DataDir = Path.Combine(data, "data");
        Server = new GameServer.Server();
        Server.Start(10000, 80, DataDir);
        if (developed)
        {
            Server.Game.DevelopNewPlayers();
        }
    }

    // Frames of a tenth of a second, about ten times faster than real time, for at most 30 seconds.
    public bool RunUntil(Func<bool> done)
    {
        DateTime end = DateTime.Now.AddSeconds(30);
        while (!done())
        {
            if (DateTime.Now > end)
            {
                return false;
            }
            EngineLoop.RunFrame(0.1f);
            Thread.Sleep(10);
        }
        return true;
    }

    public void RunToBase()
    {
        Assert.True(RunUntil(() => PlayerStats.ActiveInstance != null && Texts().Contains("PlayerStats/NameText")), "base1 not up");
    }

    // The game quit and started again: the same player logs in anew.
    public void Restart()
    {
        EngineLoop.Quit();
        EngineLoop.Reset();
        Scenes.Register();
        EngineLoop.LoadScene(Scenes.Loader);
        RunToBase();
    }

    // Game time passing, e.g. the camera's flight.
    public void Wait(float seconds)
    {
        float end = Time.time + seconds;
        RunUntil(() => Time.time > end);
    }

    // A typed line as the player's touch; it must name something on screen.
    public static void Touch(string line)
    {
        StringWriter output = new StringWriter();
        Scenes.Touch(line, 0.1f, output);
        Assert.Equal("", output.ToString());
    }

    // What the actions log to standard error, where the engine writes a script's errors and exceptions.
    public static string ErrorLog(Action actions)
    {
        TextWriter stderr = Console.Error;
        StringWriter log = new StringWriter();
        Console.SetError(log);
        try
        {
            actions();
        }
        finally
        {
            Console.SetError(stderr);
        }
        return log.ToString();
    }

    public string Texts()
    {
        StringWriter output = new StringWriter();
        Scenes.Touch("texts", 0.1f, output);
        return output.ToString();
    }

    public void Dispose()
    {
        EngineLoop.Quit();
        Server.Stop();
        EngineLoop.Reset();
    }
}
