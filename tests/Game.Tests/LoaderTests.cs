using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using GameServer;
using MongoDB.Bson;
using UnityEngine;
using Xunit;

// The loader: connect, both static files, login, against the server stand-in on loopback.
[Collection("Game")]
public class LoaderTests
{
    [Fact]
    public void LoginBringsTheStartBaseFromTheServer()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            Player server = game.Server.Game.Devices[GameConfiguration.DeviceUID];
            Assert.Equal(server.Id, GameState.Player.DAO._id);
            Assert.Equal(server.Buildings.Select(b => (b["id"].ToInt32(), b["building_ref"].ToInt32(), b["pos"].ToInt32())),
                GameState.Player.Buildings.Select(b => (b.ID, b.Template.TemplateID, b.DAO.pos)));
            Assert.Equal(server.Units.Select(u => (u["id"].ToInt32(), u["unit_ref"].ToInt32(), u["building_ref"].ToInt32(), u["slot_pos"].ToInt32())),
                GameState.Player.Units.Select(u => (u.DAO.id, u.Template.TemplateID, u.DAO.building_ref, u.DAO.slot_pos)));
            Assert.Equal(server.Stacks.SelectMany(s => Enumerable.Repeat(s["crystal_ref"].ToInt32(), s["amount"].ToInt32())),
                GameState.Player.Crystals.Select(c => c.Template.TemplateID));
            BsonValue text = Zip.ReadJson(Path.Combine(game.DataDir, "localization_en.json"))["clientLocalization"][0];
            Assert.Equal(text["value"].AsString, StringDB.Get(text["id"].ToInt32()));
        }
    }

    [Fact]
    public void AnotherDeviceGetsAPlayerOfItsOwn()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            string first = GameState.Player.DAO._id;
            Environment.SetEnvironmentVariable("GAME_DEVICE_ID", "second-device");
            try
            {
                ValueStore.Clear("deviceUID");
                Loader.RestartClient();
                Assert.True(game.RunUntil(() => GameObject.Find("Loader") != null), "no restart into the loader");
                game.RunToBase();
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_DEVICE_ID", null);
            }
            Assert.Equal("second-device", GameConfiguration.DeviceUID);
            Assert.NotEqual(first, GameState.Player.DAO._id);
            Assert.Equal(game.Server.Game.Devices["second-device"].Id, GameState.Player.DAO._id);
            Assert.Equal(2, game.Server.Game.Players.Count);
        }
    }

    [Fact]
    public void NoServerMeansFiveTriesThenGivingUp()
    {
        using (GameRun game = new GameRun())
        {
            game.Server.Stop();
            GameObject throbber = EngineLoop.RootObjects.First(g => g.name == "Throbber");
            StringWriter log = new StringWriter();
            TextWriter stderr = Console.Error;
            Console.SetError(log);
            try
            {
                for (int frame = 0; frame < 2000 && !log.ToString().Contains("Please try again later"); frame++)
                {
                    EngineLoop.RunFrame(1f);
                    if (frame == 10)
                    {
                        Assert.True(throbber.activeSelf, "no throbber while connecting");
                    }
                }
            }
            finally
            {
                Console.SetError(stderr);
            }
            Assert.Equal(5, Regex.Matches(log.ToString(), "Could not establish a connection").Count);
            Assert.Equal(4, Regex.Matches(log.ToString(), "trying again up to").Count);
            Assert.Contains("Could not connect to the server. Please try again later.", log.ToString());
            Assert.False(throbber.activeSelf);
            Assert.True(NetworkConnection.IsClosed());
            Assert.NotNull(GameObject.Find("Loader"));
        }
    }

    [Fact]
    public void ANewTryWhileTheLastStillHangsGoesOnConnecting()
    {
        // a server whose queue is full takes no connection: a connect to it hangs
        TcpListener full = new TcpListener(IPAddress.Loopback, 0);
        full.Start(1);
        int port = ((IPEndPoint)full.LocalEndpoint).Port;
        List<TcpClient> queued = new List<TcpClient>();
        try
        {
            for (int n = 0; n < 4; n++)
            {
                queued.Add(new TcpClient());
                queued[n].ConnectAsync(IPAddress.Loopback, port);
            }
            Thread.Sleep(200);
            NetworkConnection.Initialize();
            NetworkConnection.ConnectAsync("127.0.0.1", port);
            NetworkConnection.ConnectAsync("127.0.0.1", port);
            Thread.Sleep(500);
            Assert.True(NetworkConnection.IsConnecting());
        }
        finally
        {
            full.Stop();
            queued.ForEach(c => c.Dispose());
            SpinWait.SpinUntil(() => !NetworkConnection.IsConnecting(), 10000); // refused at the next try of its handshake
            NetworkConnection.Initialize();
        }
    }

    [Fact]
    public void AFailedDataDownloadStopsTheThrobberWithAMessage()
    {
        using (GameRun game = new GameRun())
        {
            // the server's data without its localization
            string data = Directory.CreateTempSubdirectory().FullName;
            File.Copy(Path.Combine(game.DataDir, "statics.json"), Path.Combine(data, "statics.json"));
            game.Server.Stop();
            game.Server = new Server();
            game.Server.Start(10000, 80, data);
            GameObject throbber = EngineLoop.RootObjects.First(g => g.name == "Throbber");
            Assert.True(game.RunUntil(() => throbber.activeSelf), "no throbber");
            string log = GameRun.ErrorLog(() => game.RunUntil(() => !throbber.activeSelf));
            Directory.Delete(data, true);
            Assert.Contains("Could not load the game data. Please try again later.", log);
            Assert.False(throbber.activeSelf);
        }
    }
}
