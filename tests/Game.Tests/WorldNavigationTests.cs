using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Moving through the world: the camera drag and glide, the star map and back, a planet, a base,
// and the input lanes under them.
[Collection("Game")]
public class WorldNavigationTests
{
    [Fact]
    public void DragOrbitsTheBaseAndAFlickGlides()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            DistanceCamera camera = DistanceCamera.ActiveInstance;
            float end = Time.time + 3;
            Assert.True(game.RunUntil(() => Time.time > end)); // the intro flight
            float yaw = camera.Yaw, pitch = camera.targetPitch;
            GameRun.Touch("drag GuiMain/mainMenu/ButtonWorld 900 300"); // a drag from a HUD control leaves the camera
            Assert.InRange(camera.Yaw - yaw, 0, 1); // its idle turn only
            yaw = camera.Yaw;
            Vector3 pointer = new Vector3(Screen.width / 2, Screen.height / 3, 0);
            for (int step = 0; step <= 5; step++)
            {
                Input.SimulatePointer(pointer + step * new Vector3(20, 10, 0), true);
                EngineLoop.RunFrame(0.1f);
            }
            Assert.InRange(camera.Yaw - yaw, 9, 11);
            Assert.InRange(camera.targetPitch - pitch, -5, -4);
            yaw = camera.Yaw;
            Input.SimulatePointer(pointer + new Vector3(200, 50, 0), false);
            for (int frame = 0; frame < 10; frame++)
            {
                EngineLoop.RunFrame(0.1f);
            }
            Assert.True(camera.Yaw - yaw > 5, "no glide");
        }
    }

    [Fact]
    public void PinchZoomsTheBaseWithinItsDistances()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            DistanceCamera camera = DistanceCamera.ActiveInstance;
            game.Wait(3); // the intro flight
            float distance = camera.Distance;
            GameRun.Touch("pinch 512 384 100 300");
            Assert.True(camera.Distance < distance - 50, "no closer");
            GameRun.Touch("pinch 512 384 0 1024");
            Assert.Equal(camera.ModeBase.DistanceMin, camera.Distance);
            GameRun.Touch("pinch 512 384 300 100");
            Assert.True(camera.Distance > camera.ModeBase.DistanceMin, "no farther");
        }
    }

    [Fact]
    public void WorldButtonWarpsToTheStarMapAndBackHome()
    {
        using (GameRun game = new GameRun())
        {
            DistanceCamera camera = ToStarmap(game);
            Assert.True(PlanetManager.Planets.Where(p => !p.IsReplayPlanet).All(p => p.icon.gameObject.activeSelf));
            Assert.Contains("Gui/World/planetInfo(Clone)#1/title: " + StringDB.Get(288) + " " + GameState.Player.DAO.name, game.Texts());
            Assert.True(GuiMain.ActiveInstance.mainMenu.iconBack.activeSelf);
            GameRun.Touch("click GuiMain/mainMenu/ButtonWorld");
            Assert.True(game.RunUntil(() => camera.CurrentMode == camera.ModeBase && GuiMain.ActiveInstance.HomeMode), "not back home");
            Assert.True(PlanetManager.Planets.All(p => !p.icon.gameObject.activeSelf));
        }
    }

    [Fact]
    public void PlanetIconZoomsToTheArena()
    {
        using (GameRun game = new GameRun())
        {
            DistanceCamera camera = ToStarmap(game);
            Planet arena = PlanetManager.Planets.First(p => p.IsArenaPlanet);
            GameRun.Touch("click Gui/World/planetInfo(Clone)#2/trigger");
            Assert.True(game.RunUntil(() => camera.CurrentMode == camera.ModePlanet), "no arena");
            Assert.Same(arena, PlanetManager.ActiveInstance.CurrentPlanet);
        }
    }

    [Fact]
    public void LockedCampaignPlanetStaysOnTheStarMap()
    {
        using (GameRun game = new GameRun())
        {
            DistanceCamera camera = ToStarmap(game);
            Assert.Contains("Gui/World/planetInfo(Clone)#8/subtitle: " + StringDB.Get(275).ToUpper() + " 5", game.Texts());
            GameRun.Touch("click Gui/World/planetInfo(Clone)#8/trigger");
            Assert.True(game.RunUntil(() => game.Texts().Contains(StringDB.Get(273))), "no lock message");
            Assert.Same(camera.ModeWorldmap, camera.CurrentMode);
        }
    }

    [Fact]
    public void BaseIconZoomsToTheHomeBase()
    {
        using (GameRun game = new GameRun())
        {
            DistanceCamera camera = ToStarmap(game);
            GameRun.Touch("click Gui/World/planetInfo(Clone)#1/trigger");
            Assert.True(game.RunUntil(() => camera.CurrentMode == camera.ModePlanet && HomeBase.PlayerHomeBase.Icon.gameObject.activeSelf), "no home planet");
            GameRun.Touch("click Gui/World/baseIcon(Clone)#1/trigger");
            Assert.True(game.RunUntil(() => camera.CurrentMode == camera.ModeBase && GuiMain.ActiveInstance.HomeMode), "not home");
            Assert.Same(HomeBase.PlayerHomeBase, BasesManager.CurrentHomeBase);
            Assert.False(HomeBase.PlayerHomeBase.Icon.gameObject.activeSelf);
        }
    }

    [Fact]
    public void InputGoesToTheLastRegisteredHandlerUntilOneConsumesIt()
    {
        EngineLoop.Reset();
        InputManager.Initialize(InputLaneID.AllCustomIDs);
        GameObject root = new GameObject("Input", typeof(InputManager));
        Handler first = root.AddComponent<Handler>(), last = root.AddComponent<Handler>(), interaction = root.AddComponent<Handler>();
        last.Consume = true;
        InputManager.Register(first);
        InputManager.Register(last);
        InputManager.Register(interaction, InputLaneID.InteractionPlayerInput);
        EngineLoop.RunFrame(0.1f);
        Input.SimulatePointer(new Vector3(10, 10, 0), true);
        EngineLoop.RunFrame(0.1f);
        Assert.Equal(new[] { 0, 1, 1 }, new[] { first.Presses, last.Presses, interaction.Presses });
        InputManager.Initialize(InputLaneID.AllCustomIDs);
        EngineLoop.Reset();
    }

    public class Handler : InputHandlerBase
    {
        public bool Consume;
        public int Presses;

        public override bool Handle(InputState inputState)
        {
            Presses += inputState.ButtonDown(InputState.ButtonClick) ? 1 : 0;
            return Consume;
        }
    }

    static DistanceCamera ToStarmap(GameRun game)
    {
        game.RunToBase();
        DistanceCamera camera = DistanceCamera.ActiveInstance;
        GameRun.Touch("click GuiMain/mainMenu/ButtonWorld");
        Assert.True(game.RunUntil(() => camera.CurrentMode == camera.ModeWorldmap && PlanetManager.Planets.First(p => p.IsPlayerPlanet).icon.gameObject.activeSelf), "no star map");
        return camera;
    }
}
