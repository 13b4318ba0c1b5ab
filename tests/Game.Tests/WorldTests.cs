using System.Linq;
using Kernys.Bson;
using UnityEngine;
using Xunit;

// The world's bases: what a visit response and an arena overview do to them, fed through
// ClientQueue and CommandProcessor as the network hands them on.
[Collection("Game")]
public class WorldTests
{
    // A small base1: the arena planet with two bases, the managers, the battle screen and a main reactor model.
    static HomeBase[] BuildArena()
    {
        EngineLoop.Reset();
        CommandProcessor.Initialize();
        ServerQueue.Initialize();
        ClientQueue.Initialize();
        // the two buildings a base must hold: the main reactor (type 1) and the crystal reactor (type 60)
        TemplateDB.Read(new StaticFileDAO { buildings = { new StaticBuildingDAO { _id = 1, type = 1, level = 1 }, new StaticBuildingDAO { _id = 2, type = 60, level = 1 } } });
        EngineLoop.MarkPrefabHolder(typeof(PrefabLibrary));
        EngineLoop.RegisterScene("world", () =>
        {
            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            new GameObject("UiCamera", typeof(Camera), typeof(tk2dCamera));
            PrefabLibrary library = new GameObject("PrefabLibrary").AddComponent<PrefabLibrary>();
            library.ParentGuiWorld = new GameObject("GuiWorld").transform;
            library.baseIcon.gameObject.AddComponent<Follow3dObject2>();
            GameObject models = new GameObject("Models");
            models.SetActive(false);
            new GameObject("PrefabDB").AddComponent<PrefabDB>().BuildingTypes = new[] { 1, 60 }.Select(type =>
            {
                GameObject model = new GameObject("Model" + type, typeof(BuildingView));
                model.transform.parent = models.transform;
                return new BuildingTypeData { TypeID = type, Levels = new[] { new BuildingLevelData { Level = 1, BuildingPrefab = model } } };
            }).ToArray();
            new GameObject("Root", typeof(BuildingTypes), typeof(GuiColors), typeof(GuiMain), typeof(PlayerStats), typeof(PlanetManager), typeof(BasesManager), typeof(WorldViewManager));
            new GameObject("BattleUi", typeof(BattleUi));
            new GameObject("BattleGrid", typeof(BattleGrid));
            GameObject arena = new GameObject("ArenaPlanet");
            arena.AddComponent<Planet>().IsArenaPlanet = true;
            for (int i = 0; i < 2; i++)
            {
                GameObject homeBase = new GameObject("ArenaBase" + i);
                homeBase.transform.parent = arena.transform;
                homeBase.AddComponent<HomeBase>().BaseType = HomeBaseType.ArenaOpponent;
            }
        });
        EngineLoop.LoadScene("world");
        EngineLoop.RunFrame(0.1f);
        ArenaManager.Initialize();
        ArenaManager.NetworkSetup();
        BasesManager.NetworkSetup();
        return PlanetManager.Planets.Single().Homebases.ToArray();
    }

    static void Receive(BaseClientCmd command, BSONObject obj)
    {
        obj["id"] = 1;
        obj["meta"] = command.GetType().Name;
        obj["errorCode"] = -1;
        command.Decode(obj);
        ClientQueue.PushToClient(command);
        ClientQueue.Execute();
    }

    static BSONObject MetaUser(string id, string name, int level, int rank)
    {
        BSONObject user = new BSONObject();
        user["id"] = id;
        user["name"] = name;
        user["level"] = level;
        user["rank"] = rank;
        return user;
    }

    [Fact]
    public void VisitResponseFillsTheOpponentAndBuildsItsLayoutOnTheBase()
    {
        HomeBase[] bases = BuildArena();
        bases[0].User.CopyFrom(new MetaBattleUserDAO { id = "kong", name = "Kong", level = 12, rank = 3 });
        GuiMain.ActiveInstance.HomeMode = false; // out on the arena planet

        BasesManager.ActiveInstance.ShowBase(bases[0]);
        Assert.Equal("kong", ((ServerCmdUserVisit)ServerQueue.GetQueue().Last()).userId);

        BSONObject battleUser = MetaUser("kong", "Kong", 12, 3);
        BSONArray buildings = new BSONArray();
        foreach (int templateID in new[] { 1, 2 })
        {
            BSONObject building = new BSONObject();
            building["id"] = 6 + templateID;
            building["building_ref"] = templateID;
            building["pos"] = 33 * templateID;
            building["build_status"] = 0;
            building["fill_level"] = 0;
            building["production_start"] = 0;
            buildings.Add(building);
        }
        battleUser["buildings"] = buildings;
        BSONObject response = new BSONObject();
        response["battleUser"] = battleUser;
        Receive(new ClientCmdUserVisitResp(), response);

        Assert.Equal("Kong", GameState.Opponent.DAO.name);
        Assert.Equal(2, GameState.Opponent.Buildings.Count);
        Building reactor = GameState.Opponent.Buildings[1];
        Assert.Same(bases[0].transform, GameState.Opponent.BaseLayout.transform.parent);
        Assert.Same(GameState.Opponent.BaseLayout.transform, reactor.View.transform.parent);
        Assert.Same(reactor, GameState.Opponent.BaseLayout.GetAt(66));
        Assert.True(BattleUi.ActiveInstance.gameObject.activeSelf);
        Assert.True(BattleUi.ActiveInstance.StartButton.activeSelf);

        // Leaving the base takes its layout down and closes the battle screen.
        BasesManager.ActiveInstance.ShowBase(null);
        EngineLoop.RunFrame(0.1f);
        Assert.True(reactor.View == null);
        Assert.False(BattleUi.ActiveInstance.gameObject.activeSelf);
    }

    [Fact]
    public void ArenaOverviewFillsTheArenaBasesAndShowsTheirIcons()
    {
        HomeBase[] bases = BuildArena();
        ArenaManager.UpdateArena();
        Assert.IsType<ServerCmdArenaOverview>(ServerQueue.GetQueue().Last());

        BSONArray arenaUsers = new BSONArray();
        arenaUsers.Add(MetaUser("kong", "Kong", 12, 3));
        BSONObject response = new BSONObject();
        response["rank"] = 9;
        response["arenaUsers"] = arenaUsers;
        Receive(new ClientCmdArenaOverviewResp(), response);
        EngineLoop.RunFrame(1f);

        Assert.Equal(9, GameState.Player.DAO.rank);
        Assert.Equal("Kong", bases[0].User.DAO.name);
        Assert.Equal(3, bases[0].User.DAO.rank);
        Assert.True(bases[0].Icon.gameObject.activeSelf);
        Assert.Equal("Kong", bases[0].Icon.levelNameCombo.NameT.text);
        Assert.False(bases[1].Icon.gameObject.activeSelf);
    }

    [Fact]
    public void ArenaOverviewAfterLeavingTheArenaIsIgnored()
    {
        HomeBase[] bases = BuildArena();
        ArenaManager.UpdateArena();
        ArenaManager.LeaveArena();

        BSONArray arenaUsers = new BSONArray();
        arenaUsers.Add(MetaUser("kong", "Kong", 12, 3));
        BSONObject response = new BSONObject();
        response["rank"] = 9;
        response["arenaUsers"] = arenaUsers;
        Receive(new ClientCmdArenaOverviewResp(), response);

        Assert.Equal(string.Empty, bases[0].User.DAO._id);
    }
}
