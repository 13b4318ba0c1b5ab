using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

// The two scenes the scripts load, as the Unity editor would have saved them: their root objects
// with the scripts on them, and only the settings a blank placeholder cannot stand in for.
// Also the player's touches, typed as lines.
public static class Scenes
{
    public const string Loader = "loader";
    public const string Base1 = "base1";

    public static void Register()
    {
        EngineLoop.MarkPrefabHolder(typeof(PrefabLibrary));
        EngineLoop.MarkPrefabHolder(typeof(PrefabDB));
        EngineLoop.RegisterScene(Loader, BuildLoader);
        EngineLoop.RegisterScene(Base1, BuildBase1);
    }

    private static void BuildLoader()
    {
        MainCamera(null);
        UiCamera();
        Root<Loader>("Loader");
        Root<NetworkUpdater>("NetworkUpdater");
        Root<Throbber>("Throbber");
        Root<LoadingScreenBgResizer>("LoadingScreen");
    }

    private static void BuildBase1()
    {
        // The camera rig: DistanceCamera turns the yaw and pitch pivots and sits back on the pitch pivot.
        GameObject rig = new GameObject("CameraRig");
        GameObject yaw = Child(rig, "CameraYaw");
        GameObject pitch = Child(yaw, "CameraPitch");
        DistanceCamera distanceCamera = MainCamera(pitch).AddComponent<DistanceCamera>();
        distanceCamera.gameObject.AddComponent<CameraShake>();
        distanceCamera.cameraPosition = rig;
        distanceCamera.cameraYaw = yaw;
        distanceCamera.cameraPitch = pitch;
        CameraModes(distanceCamera);
        UiCamera();

        // The GUI anchors the windows are opened under.
        GameObject gui = new GameObject("Gui");
        PrefabLibrary library = Root<PrefabLibrary>("PrefabLibrary");
        library.ParentGui = gui.transform;
        library.ParentGuiWorld = Child(gui, "World").transform;
        library.ParentGuiTopRight = Child(gui, "TopRight").transform;
        library.ParentGuiTopLeft = Child(gui, "TopLeft").transform;
        library.ParentGuiBottomRight = Child(gui, "BottomRight").transform;
        library.ParentGuiBottomCenter = Child(gui, "BottomCenter").transform;
        library.ParentGuiCenter = Child(gui, "Center").transform;
        library.ObjectCache = new GameObject("ObjectCache").transform;
        // A launched unit's flare takes one of its colours.
        library.JJAbramsFlare = Model(library, "JJAbramsFlare").AddComponent<JJAbramsFlare>();
        library.JJAbramsFlare.Colors = new[] { Color.white, new Color(0.6f, 0.8f, 1f) };
        // A base's icon follows its base.
        library.baseIcon.gameObject.AddComponent<Follow3dObject2>();
        // A health bar fades out.
        library.HealthBar = Model(library, "HealthBar", typeof(CompoundTk2dFader)).AddComponent<Healthbar>();
        WindowParts(library);
        UnitParts(library);
        DragParts(library);

        Root<GameInitializer>("GameInitializer");
        Root<NetworkUpdater>("NetworkUpdater");
        Root<MasterTimer>("MasterTimer");
        Root<ReplayManager>("ReplayManager");
        Root<InputManager>("InputManager");
        ModelPrefabs(Root<PrefabDB>("PrefabDB"));
        Root<BuildingTypes>("BuildingTypes");
        Root<UnitTypes>("UnitTypes");
        Root<GuiColors>("GuiColors");

        GuiMain guiMain = Root<GuiMain>("GuiMain");
        Part(guiMain, "logoutWarning", false);
        // The new-battles, claimable-tasks and dailies badges hold their counts (no script shows the dailies badge).
        MainMenu mainMenu = Part(guiMain, "mainMenu", true).GetComponent<MainMenu>();
        Part(mainMenu, "iconBack", false); // the home view shows the world-map icon alone
        Inside(mainMenu, Part(mainMenu, "NewBattlesMarker", false), "NewBattlesText");
        Inside(mainMenu, Part(mainMenu, "ClaimableAchievements", false), "AchievementsClaimableText");
        Inside(mainMenu, Part(mainMenu, "AvailableDailies", false), "DailiesLeftText");
        PlayerStats stats = Root<PlayerStats>("PlayerStats");
        Part(stats, "Paymentbutton", true, typeof(tk2dUIItem));
        Part(stats, "LevelupScreen", false, typeof(CompoundTk2dFader));
        HourGlass hourGlass = Root<HourGlass>("HourGlass");
        Inside(hourGlass, Part(hourGlass, "visuals", false), "timer");
        Part(hourGlass, "blocker", false);
        Root<OnscreenMessages>("OnscreenMessages");
        // The settings window: its tabs, each tab's panel with its own controls; the volume sliders send their scroll to the window.
        WinSettings settings = Root<WinSettings>("WinSettings");
        GameObject settingsGraphics = Part(settings, "WinGraphics", false);
        Inside(settings, settingsGraphics, "CloseButton", "Closer", "TabAudio", "TabAccountSettings", "TabSwitchUser", "winTitle", "winSubTitle",
            "audioTabLabel", "loginTabLabel", "registerTabLabel", "VersionLabel");
        Inside(settings, Part(settings, settingsGraphics, "AudioGraphics", true), "FxVolumeSlider", "MusicVolumeSlider", "fxVolumeLabel", "musicVolumeLabel", "EnergySave");
        Inside(settings, Part(settings, settingsGraphics, "AccountSettingsGraphics", false), "ButtonChangeName", "ButtonChangePass", "inputChangeUser", "inputLoginPass",
            "renameButtonLabel", "changePWButtonLabel");
        Inside(settings, Part(settings, settingsGraphics, "SwitchAccountGraphics", false), "ButtonSwitchAccount", "inputSwitchAccountUser", "inputSwitchAccountPass",
            "inputRegisterEMail", "switchButtonLabel");
        settings.FxVolumeSlider.SendMessageTarget = settings.MusicVolumeSlider.SendMessageTarget = settings.gameObject;
        settings.FxVolumeSlider.SendMessageOnScrollMethodName = "OnFxVolumeChanged";
        settings.MusicVolumeSlider.SendMessageOnScrollMethodName = "OnMusicVolumeChanged";
        // The battle screen: the start button holds its item, the repair-all button its label and cost, the result
        // screen waits hidden, the timer pulses.
        BattleUi battleUi = Root<BattleUi>("BattleUi");
        Inside(battleUi, Part(battleUi, "StartButton", true), "ButtonStartBattle");
        Inside(battleUi, Part(battleUi, "RepairAllButton", false), "RepairAllLabel", "RepairAllCostText");
        Part(battleUi, "resultScreen", false);
        Part(battleUi.OpponentGui, "Timer", true, typeof(SpritePulser));
        // The exploration screen's probe buttons hold their labels.
        ExplorationScreen exploration = Root<ExplorationScreen>("ExplorationScreen");
        Inside(exploration, Part(exploration, "ButtonBuyProbes", false), "BuyProbesLabel", "BuyProbesCost");
        Inside(exploration, Part(exploration, "ButtonSendProbe", false), "SendProbesLabel");
        Part(Root<ClickHighlight>("ClickHighlight"), "visuals", false, typeof(CompoundTk2dFader));
        Part(Root<LootDropper>("LootDropper"), "ResourceDrop", false);

        Root<WorldViewManager>("WorldViewManager");
        BaseLayout homeLayout = World(Root<PlanetManager>("PlanetManager").gameObject);
        Set(Root<BaseConstruction>("BaseConstruction"), "homeBaseLayout", homeLayout);
        // The tutorial's marker follows what it points at; a tap on its visuals is the tutorial's click point.
        // It comes after BaseConstruction (the scene's script order): its Start reads the carrier BaseConstruction sets up.
        Tutorial tutorial = Root<Tutorial>("Tutorial");
        TutorialClickPoint marker = Part(tutorial, "ClickMarker", true, typeof(Follow3dObject)).GetComponent<TutorialClickPoint>();
        tutorial.ClickPointTrigger = Part(marker, "visuals", true, typeof(BoxCollider), typeof(tk2dUIItem)).GetComponent<tk2dUIItem>();
        Root<BuildingMover>("BuildingMover");
        BattleGrid battleGrid = Root<BattleGrid>("BattleGrid");
        Part(battleGrid, "Grid", false);
        Part(battleGrid, "AttackPosition", false);
        Inside(battleGrid, Part(battleGrid, "AttackMarker", false), "markerTitle", "markerSubtitle");
        Root<MonkeyNauts>("MonkeyNauts");
        Root<Soundman>("Soundman");
        Root<CampaignManager>("CampaignManager");
        Root<AchievementManager>("AchievementManager");
        Root<CrystalMining>("CrystalMining");
        Root<PaymentController>("PaymentController");
        Root<BasesManager>("BasesManager");
        Decks(Root<CarrierSlotDeck>("CarrierSlotDeck"), "Decks");
        Root<BaseGuiContext>("BaseGuiContext");
        Exploration(library);
        DebugTools();
    }

    // A development build's debug tools: the frame rate and camera angle readouts with a toggler that hides and
    // shows them, buy buttons for the laser defense (41) and the banana greenhouse (10) on the first free cell,
    // and the stash's push (the selected building) and pop buttons.
    private static void DebugTools()
    {
        GameObject tools = new GameObject("DebugTools");
        GameObject[] readouts = { Child(tools, "FPSDisplay"), Child(tools, "DataHud") };
        readouts[0].AddComponent<FPSDisplay>();
        readouts[1].AddComponent<DataHud>();
        Child(tools, "GameobjectToggler").AddComponent<GameobjectToggler>().toggleObjects = readouts;
        foreach (int type in new[] { 41, 10 })
        {
            GameObject buy = Child(tools, "BuyBuilding" + type);
            buy.AddComponent<tk2dUIItem>();
            buy.AddComponent<DebugButtonBuyBuiding>().TypeID = type;
        }
        foreach (DebugBuildingStashButton.Mode mode in new[] { DebugBuildingStashButton.Mode.Push, DebugBuildingStashButton.Mode.Pop })
        {
            GameObject stash = Child(tools, "Stash" + mode);
            stash.AddComponent<tk2dUIItem>();
            stash.AddComponent<DebugBuildingStashButton>().StashMode = mode;
        }
    }

    // The camera modes' distances and pitches (distance default, min, max; pitch default, min, max),
    // scaled to a base of 10 x 10 cells of 20 units and planets some thousands of units apart.
    private static void CameraModes(DistanceCamera camera)
    {
        Mode(camera, "ModeBase", 400, 200, 800, 30, 10, 80);
        Mode(camera, "ModePlanet", 1500, 1000, 3000, 30, 10, 80);
        Mode(camera, "ModeWorldmap", 9000, 6000, 12000, 45, 10, 80);
        Mode(camera, "ModeZoom", 400, 200, 800, 30, 10, 80);
        Mode(camera, "ModeLayout", 400, 200, 800, 70, 10, 89);
        Mode(camera, "ModeBuildingDetail", 150, 100, 300, 30, 10, 80);
        Mode(camera, "ModeConstruct", 400, 200, 800, 60, 10, 89);
        Mode(camera, "ModeBattle", 450, 200, 900, 40, 10, 80);
        Mode(camera, "ModeTutorialBattle", 450, 200, 900, 40, 10, 80);
        Mode(camera, "ModeExploration", 3000, 2000, 4000, 30, 10, 80);
    }

    // A pinch across the screen (a delta of 1 in screen fractions) spans about a base mode's range of distances.
    private const float ZoomStrength = 600;

    private static void Mode(DistanceCamera camera, string field, float distance, float min, float max, float pitch, float pitchMin, float pitchMax)
    {
        Part(camera, field, true);
        CameraMode mode = (CameraMode)Field(camera, field).GetValue(camera);
        mode.DistanceDefault = distance;
        mode.DistanceMin = min;
        mode.DistanceMax = max;
        mode.PitchDefault = pitch;
        mode.PitchMin = pitchMin;
        mode.PitchMax = pitchMax;
        mode.ZoomStrength = ZoomStrength;
        mode.ZoomDuration = 0.5f;
    }

    // The exploration screen's planet surface: the 12 vertices of an icosahedron of diameter 1 (as Unity's
    // sphere), scaled to the 1520 units the scan reaches out from the planet's centre; the heat map
    // particles with their gradient; hidden spots good enough to pass the sweet-spot threshold (0.98)
    // (with the script's default 0.1 to 1 a scan's spot passes it about once in 45 scans). The crystal card and the loot drop
    // show one gem per colour; the card's triplet and fusion pair are set only while it lies in one.
    private static void Exploration(PrefabLibrary library)
    {
        ExplorationScreen screen = UnityEngine.Object.FindObjectOfType<ExplorationScreen>();
        float t = (1f + Mathf.Sqrt(5f)) / 2f;
        List<Vector3> vertices = new List<Vector3>();
        foreach (Vector3 v in new[] { new Vector3(-1, t, 0), new Vector3(1, t, 0), new Vector3(-1, -t, 0), new Vector3(1, -t, 0) })
        {
            vertices.Add(v);
            vertices.Add(new Vector3(0, v.x, v.y));
            vertices.Add(new Vector3(v.y, 0, v.x));
        }
        screen.PlanetSurface.mesh.vertices = vertices.ConvertAll(v => v.normalized * 0.5f).ToArray();
        screen.PlanetSurface.transform.localScale = Vector3.one * 3040f;
        Part(screen, "HeatParticle", true, typeof(ParticleSystem)).GetComponent<HeatMapParticle>().HeatGradient = new Gradient();
        screen.MinResourceQuality = 0.99f;
        CrystalSlotCard card = library.CrystalSlotCard;
        card.crystalSprites = Array.ConvertAll(new[] { "Red", "Green", "Blue" }, gem => Child(card.gameObject, gem).AddComponent<tk2dSprite>());
        card.CrystalTriplet = null;
        card.FusionDuplet = null;
        LootDrop drop = UnityEngine.Object.FindObjectOfType<LootDropper>().ResourceDrop;
        drop.crystalSprites = Array.ConvertAll(new[] { "Red", "Green", "Blue" }, gem => Child(drop.gameObject, gem).AddComponent<tk2dSprite>());
    }

    // The planets and their bases: the player's home (its BaseLayout is the home layout), the arena,
    // the replay planet and the five campaign planets.
    private static BaseLayout World(GameObject planets)
    {
        Planet home = Planet(planets, "HomePlanet", new Vector3(0, 0, 0));
        home.IsPlayerPlanet = true;
        HomeBase homeBase = Bases(home, HomeBaseType.PlayerHome, 1)[0];
        Planet arena = Planet(planets, "ArenaPlanet", new Vector3(3000, 0, 0));
        arena.IsArenaPlanet = true;
        Bases(arena, HomeBaseType.ArenaOpponent, 5);
        Planet replay = Planet(planets, "ReplayPlanet", new Vector3(-3000, 0, 0));
        replay.IsReplayPlanet = true;
        Bases(replay, HomeBaseType.Replay, 1);
        for (int index = 0; index < 5; index++)
        {
            Planet campaign = Planet(planets, "CampaignPlanet" + (index + 1), new Vector3(1500 * (index - 2), 0, 3000));
            campaign.IsCampaignPlanet = true;
            campaign.CampaignIndex = index;
            Bases(campaign, HomeBaseType.CampaignOpponent, 5);
        }
        return Child(homeBase.gameObject, "BaseLayout").AddComponent<BaseLayout>();
    }

    private static Planet Planet(GameObject parent, string name, Vector3 position)
    {
        GameObject planet = Child(parent, name);
        planet.transform.position = position;
        return planet.AddComponent<Planet>();
    }

    private static HomeBase[] Bases(Planet planet, HomeBaseType type, int count)
    {
        HomeBase[] bases = new HomeBase[count];
        for (int index = 0; index < count; index++)
        {
            GameObject homeBase = Child(planet.gameObject, type + (count > 1 ? " " + (index + 1) : ""));
            homeBase.transform.localPosition = count > 1 ? Quaternion.Euler(0, 360f * index / count, 0) * new Vector3(0, 0, 600) : Vector3.zero;
            bases[index] = homeBase.AddComponent<HomeBase>();
            bases[index].BaseType = type;
        }
        return bases;
    }

    // PrefabDB's blank model prefabs: one per building and unit type and level of the static data,
    // carrying the scripts the code looks up on a model and the collider a pick hits.
    private static void ModelPrefabs(PrefabDB db)
    {
        SortedDictionary<int, List<BuildingLevelData>> buildings = new SortedDictionary<int, List<BuildingLevelData>>();
        foreach (BuildingTemplate template in TemplateDB.GetAllBuildings())
        {
            GameObject model = Model(db, template.Name + " " + template.Level, typeof(BoxCollider));
            model.layer = LayerID.Pickable;
            // BuildingView's marker is set when the view is initialized; the model's own stays out of the scene.
            GameObject marker = Child(model, "marker");
            marker.SetActive(false);
            model.AddComponent<BuildingView>().marker = marker.AddComponent<BuildingMarker>();
            model.GetComponent<BoxCollider>().size = new Vector3(BaseLayout.CellSize, BaseLayout.CellSize, BaseLayout.CellSize);
            if (template.DamageAmount > 0 && template.Range > 0) // the transformer's damage is its production buff
            {
                Fighter(db, model, false);
            }
            Level(buildings, template.TypeID).Add(new BuildingLevelData { Level = template.Level, BuildingPrefab = model });
        }
        SortedDictionary<int, List<UnitLevelData>> units = new SortedDictionary<int, List<UnitLevelData>>();
        foreach (UnitTemplate template in TemplateDB.GetAllUnits())
        {
            GameObject model = Model(db, UnitTemplate.GetInstanceName(template), typeof(BoxCollider));
            Fighter(db, model, true);
            GameObject portrait = Model(db, UnitTemplate.GetInstanceName(template) + " portrait");
            Level(units, template.TypeID).Add(new UnitLevelData { Level = template.Level, UnitPrefab = model, PortraitPrefab = portrait });
        }

        List<BuildingTypeData> buildingTypes = new List<BuildingTypeData>();
        foreach (KeyValuePair<int, List<BuildingLevelData>> type in buildings)
        {
            type.Value.Sort();
            buildingTypes.Add(new BuildingTypeData { TypeID = type.Key, Levels = type.Value.ToArray() });
        }
        db.BuildingTypes = buildingTypes.ToArray();
        List<UnitTypeData> unitTypes = new List<UnitTypeData>();
        foreach (KeyValuePair<int, List<UnitLevelData>> type in units)
        {
            type.Value.Sort();
            unitTypes.Add(new UnitTypeData { TypeID = type.Key, Levels = type.Value.ToArray() });
        }
        db.UnitTypes = unitTypes.ToArray();
    }

    // A fighting model's AI, off until a battle starts it: it plans, moves (a unit) and aims at the closest
    // target of the other side, and fires a projectile that damages where it lands.
    private static void Fighter(PrefabDB db, GameObject model, bool offence)
    {
        PlannerAI planner = model.AddComponent<PlannerAI>();
        AimerAI aimer = model.AddComponent<AimerAI>();
        SpawnerAI spawner = model.AddComponent<SpawnerAI>();
        Set(planner, "targetBuildings", offence);
        Set(planner, "targetOffensiveUnits", !offence);
        Set(aimer, "plannerAI", planner);
        Set(aimer, "spawnerAI", spawner);
        Set(spawner, "plannerAI", planner);
        Set(spawner, "spawnPositions", new[] { model.transform });
        Set(spawner, "spawnPrefab", Projectile(db));
        planner.enabled = aimer.enabled = spawner.enabled = false;
        // A building does not move: its planner's mover stays unset.
        MoverAI mover = null;
        if (offence)
        {
            mover = model.AddComponent<MoverAI>();
            Set(mover, "plannerAI", planner);
            mover.enabled = false;
        }
        Set(planner, "moverAI", mover);
    }

    private static GameObject Projectile(PrefabDB db)
    {
        Transform models = db.transform.Find("Models");
        Transform projectile = models == null ? null : models.Find("Projectile");
        if (projectile != null)
        {
            return projectile.gameObject;
        }
        GameObject model = Model(db, "Projectile");
        DamagerAI damager = model.AddComponent<DamagerAI>();
        damager.enabled = false;
        ProjectileMoverAI mover = model.AddComponent<ProjectileMoverAI>();
        Set(mover, "DamageAndDespawn", damager);
        Set(mover, "projectileSpeed", 200f);
        mover.enabled = false;
        return model;
    }

    private static List<T> Level<T>(SortedDictionary<int, List<T>> types, int typeID)
    {
        List<T> levels;
        if (!types.TryGetValue(typeID, out levels))
        {
            levels = new List<T>();
            types.Add(typeID, levels);
        }
        return levels;
    }

    // A model is kept under PrefabDB (or PrefabLibrary) in an inactive holder: dormant, cloned active by Instantiate.
    private static GameObject Model(Component db, string name, params Type[] components)
    {
        Transform holder = db.transform.Find("Models");
        if (holder == null)
        {
            holder = Child(db.gameObject, "Models").transform;
            holder.gameObject.SetActive(false);
        }
        GameObject model = Child(holder.gameObject, name);
        foreach (Type component in components)
        {
            model.AddComponent(component);
        }
        return model;
    }

    // The windows' prefabs, where their parts carry more scripts than a placeholder has.
    private static void WindowParts(PrefabLibrary library)
    {
        BuildingContext context = Window<BuildingContext>(library, "BuildingContext");
        Part(context, "markObjectLine", true, typeof(tk2dSlicedSprite));
        Buttons(context, "LevelupButton", "FunctionButton", "CrystalButton", "InfoButton", "CloseButton");
        context.DefenseBarks = new[] { new AudioClip() }; // a defense building's bark when selected: a blank clip
        BuildingContextMonkey monkey = Part(context, "ContextMonkey", true).GetComponent<BuildingContextMonkey>();
        foreach (string field in AllBut(monkey))
        {
            Part(monkey, field, true, typeof(tk2dSprite));
        }
        GameObject defenseMonkey = Child(monkey.gameObject, "DefenseMonkey");
        defenseMonkey.AddComponent<tk2dSprite>();
        monkey.DefenseMonkeys = new[] { defenseMonkey.AddComponent<ScreenMonkey>() }; // a defense building's monkey
        // A battle list entry's replay button holds its label, a leaderboard card's visit button its text.
        Inside(library.WinBattleList.msgPrefab, Part(library.WinBattleList.msgPrefab, "replayButton", false), "replayLabel");
        Inside(library.WinBattleList.leaderCardPrefab, Part(library.WinBattleList.leaderCardPrefab, "visitButton", false), "visitText");
        // The payment window's pack cards, one per tier the store sells.
        WinPayment payment = Window<WinPayment>(library, "WinPayment");
        foreach (string tier in new[] { "tier1", "tier2", "tier3" })
        {
            GameObject card = Child(payment.gameObject, "Pack" + tier.Substring(4));
            card.AddComponent<tk2dUIItem>();
            card.AddComponent<PaymentPackCard>().Tier = tier;
        }
        // The tasks window's lists scroll their content.
        WinAchievements tasks = Window<WinAchievements>(library, "WinAchievements");
        Part(Part(tasks, "ScrollAreaDaily", true).GetComponent<tk2dUIScrollableArea>(), "contentContainer", true);
        Part(Part(tasks, "ScrollAreaLongterm", true).GetComponent<tk2dUIScrollableArea>(), "contentContainer", true);
        Part(Part(tasks, "LongtermPrefab", true).GetComponent<AchievementLongPrefab>(), "claimText", true, typeof(SpritePulser));

        // The shops fade out when closed.
        WinConstructBuilding construct = Window<WinConstructBuilding>(library, "WinConstructBuilding", typeof(CompoundTk2dFader));
        Window<WinConstructUnit>(library, "WinConstructUnit", typeof(CompoundTk2dFader));
        construct.CategoryColors = new Color[] { Color.green, Color.red, Color.blue, Color.yellow };
        construct.BuildingCardPrefab.resource1Icon.amountText = null; // a building card shows the cost beside its icon
        WinReapBuilding reap = Window<WinReapBuilding>(library, "WinReapBuilding");
        Bars(reap, "fillBar");
        reap.ResIcon.amountText = null; // the window shows the fill beside its icon
        reap.Collectibles = new CollectibleResourceIcon[WinReapBuilding.NumReapPacks];
        for (int index = 0; index < reap.Collectibles.Length; index++)
        {
            reap.Collectibles[index] = Child(reap.gameObject, "Collectible" + (index + 1)).AddComponent<CollectibleResourceIcon>();
        }
        GameObject pack = Child(Window<WinTrafo>(library, "WinTrafo").gameObject, "PackButton");
        pack.AddComponent<tk2dUIItem>();
        pack.AddComponent<TrafoPackButton>();
        StatPrefab stat = Window<StatPrefab>(library, "StatPrefab");
        stat.StatIcons = new tk2dSprite[(int)Properties.ProductionRateBuff];
        for (int index = 0; index < stat.StatIcons.Length; index++)
        {
            stat.StatIcons[index] = Child(stat.gameObject, "icon" + (index + 1)).AddComponent<tk2dSprite>();
        }
        WinResourceMissingNew missing = Window<WinResourceMissingNew>(library, "WinResourceMissingNew");
        Bars(missing, "BaseFillBar", "AddFillBar");
        missing.ResIcon.amountText = missing.SliderResIcon.amountText = null; // the window shows the amounts beside its icons
        tk2dUIScrollbar slider = Part(missing, "FillBar", true).GetComponent<tk2dUIScrollbar>();
        slider.SendMessageTarget = missing.gameObject;
        slider.SendMessageOnScrollMethodName = "updateSliderValue";
        ResourceMonkey resourceMonkey = Part(missing, "Monkey", true).GetComponent<ResourceMonkey>();
        foreach (string field in AllBut(resourceMonkey))
        {
            Part(resourceMonkey, field, true, typeof(tk2dSprite));
        }
    }

    // The unit and crystal windows' parts.
    private static void UnitParts(PrefabLibrary library)
    {
        WinHangar hangar = Window<WinHangar>(library, "WinHangar");
        Part(hangar, "draggedUnit", false); // no card is dragged until one is picked up
        UnitContext unitContext = Part(hangar, "UnitContext", false).GetComponent<UnitContext>();
        Buttons(unitContext, "LevelupButton", "CrystalButton", "Repairbutton", "Trashbutton");
        unitContext.Repairbutton.gameObject.AddComponent<SpritePulser>();
        // The repair and trash popups hold their texts and buttons; the deck arrows hold their labels.
        Inside(unitContext, Part(unitContext, "RepairPopup", false), "RepairHeader", "RepairCostText", "RepairAllCostText", "RepairAllLabel",
            "RepairConfirmButton", "RepairCancelButton", "RepairAllButton");
        Inside(unitContext, Part(unitContext, "TrashPopup", false), "TrashHeader", "TrashDescription", "trashresourceOne", "trashresourceTwo",
            "TrashConfirmButton", "TrashCancelButton");
        foreach (string arrow in new[] { "HangarDown", "HangarUp", "CarrierUp", "CarrierDown" })
        {
            Inside(hangar, Part(hangar, arrow, false), arrow + "Label");
        }
        Decks(hangar, "HangarSlotDeck");
        Decks(hangar, "CarrierSlotDecks");
    }

    // What the drags land on: the hangar's two deck groups side by side, the crystal cards' gems (one per colour),
    // the crystal inventory on the left and, on the right, the slots a crystal is dropped into with their markers.
    private static void DragParts(PrefabLibrary library)
    {
        library.WinHangar.HangarSlotDeck.transform.localPosition = new Vector3(-4.5f, 2.5f, 0);
        library.WinHangar.CarrierSlotDecks.transform.localPosition = new Vector3(1.5f, 2.5f, 0);
        CrystalIcon(library.BuildingContext.ScIcon);
        CrystalIcon(library.WinHangar.HangarSlotDeck.CardPrefab.unitInfo.ScIcon);
        CrystalIcon(library.WinHangar.CarrierSlotDecks.CardPrefab.unitInfo.ScIcon);
        Gems(Window<CrystalSlotCard>(library, "CrystalSlotCard"));
        WinCrystalInventory inventory = Window<WinCrystalInventory>(library, "WinCrystalInventory");
        inventory.draggedCrystal = null; // no card is dragged until one is picked up
        Part(inventory, "InventoryScroller", true).transform.localPosition = new Vector3(-4.5f, 3, 0);
        GameObject deck = Part(inventory, "InventorySlotDeck", true);
        deck.transform.localPosition = new Vector3(-4.5f, 3, 0);
        Child(deck, "DropFrame").transform.localPosition = new Vector3(1.75f, -2.15f, 0); // inside the deck's drop area
        WinCrystalSlotting slotting = Window<WinCrystalSlotting>(library, "WinCrystalSlotting");
        slotting.draggedCrystal = null;
        Slots(Part(slotting, "SlotTriplet", true).GetComponent<CrystalSlotTriplet>(), new Vector3(0, 0.6f), new Vector3(-0.6f, -0.6f), new Vector3(0.6f, -0.6f));
        foreach (MultiPropertyIcon icon in new[] { slotting.redBuffIcon, slotting.greenBuffIcon, slotting.blueBuffIcon })
        {
            icon.PropertyIcons = new tk2dSprite[(int)Properties.ProductionRateBuff + 1];
            for (int index = 0; index < icon.PropertyIcons.Length; index++)
            {
                icon.PropertyIcons[index] = Child(icon.gameObject, "icon" + index).AddComponent<tk2dSprite>();
            }
        }
        WinCrystalFusion fusion = Window<WinCrystalFusion>(library, "WinCrystalFusion");
        fusion.draggedCrystal = null;
        Gems(Part(fusion, "previewCard", true).GetComponent<CrystalSlotCard>());
        CrystalFusionSlotDuplet duplet = Part(fusion, "SlotDuplet", true).GetComponent<CrystalFusionSlotDuplet>();
        Part(duplet, "RevealFlash", false, typeof(CompoundTk2dFader));
        Slots(duplet, new Vector3(-0.6f, 0), new Vector3(0.6f, 0));
    }

    // A card is put in a triplet or a fusion slot only when it is set up there.
    private static void Gems(CrystalSlotCard card)
    {
        card.CrystalTriplet = null;
        card.FusionDuplet = null;
        card.crystalSprites = new tk2dSprite[3];
        for (int index = 0; index < card.crystalSprites.Length; index++)
        {
            card.crystalSprites[index] = Child(card.gameObject, "Gem" + (index + 1)).AddComponent<tk2dSprite>();
        }
    }

    // The three crystal slots of a building or unit, coloured empty, red, green or blue.
    private static void CrystalIcon(SlottedCrystalsIcon icon)
    {
        icon.Colors = new[] { Color.gray, Color.red, Color.green, Color.blue };
        icon.Slots = new tk2dSprite[3];
        for (int index = 0; index < icon.Slots.Length; index++)
        {
            icon.Slots[index] = Child(icon.gameObject, "Slot" + (index + 1)).AddComponent<tk2dSprite>();
        }
    }

    private static void Slots(Component owner, params Vector3[] at)
    {
        owner.transform.localPosition = new Vector3(2.5f, 0, 0);
        Transform[] slots = new Transform[at.Length];
        GameObject[] markers = new GameObject[at.Length];
        for (int index = 0; index < at.Length; index++)
        {
            slots[index] = Child(owner.gameObject, "Slot" + (index + 1)).transform;
            slots[index].localPosition = at[index];
            markers[index] = Child(slots[index].gameObject, "Marker");
        }
        Set(owner, "slots", slots);
        Set(owner, "markers", markers);
    }

    // A group of unit decks and its card: the card's touch collider and health bar; a deck's nine slot frames,
    // 90 pixels a slot as the cards are laid out (a card dropped on a frame lands in its slot).
    private static void Decks(Component owner, string field)
    {
        UnitSlotDeckGroup group = Part(owner, field, true).GetComponent<UnitSlotDeckGroup>();
        for (int slot = 0; slot < 9; slot++)
        {
            Child(group.DeckPrefab.gameObject, "Slot" + (slot + 1)).transform.localPosition = new Vector3(slot % 3 + 0.5f, -(slot / 3 + 0.5f), 0) * 0.9f;
        }
        UnitSlotCard card = Part(group, "CardPrefab", false).GetComponent<UnitSlotCard>();
        Part(card, "Infobutton", true, typeof(tk2dUIItem), typeof(BoxCollider));
        UnitSlotInfo info = Part(card, "unitInfo", true).GetComponent<UnitSlotInfo>();
        Part(Part(info, "Progressbar", true).GetComponent<tk2dUIProgressBar>(), "slicedSpriteBar", true);
    }

    // Buttons that colour themselves: a ColorButton beside the tk2dUIItem.
    private static void Buttons(Component owner, params string[] fields)
    {
        foreach (string field in fields)
        {
            Part(owner, field, true, typeof(tk2dUIItem), typeof(ColorButton));
        }
    }

    // Progress bars with their bar sprites.
    private static void Bars(Component owner, params string[] fields)
    {
        foreach (string field in fields)
        {
            tk2dUIProgressBar bar = Part(owner, field, true).GetComponent<tk2dUIProgressBar>();
            bar.clippedSpriteBar = Child(bar.gameObject, "clippedSpriteBar").AddComponent<tk2dClippedSprite>();
            bar.slicedSpriteBar = Child(bar.gameObject, "slicedSpriteBar").AddComponent<tk2dSlicedSprite>();
        }
    }

    // A window prefab kept under PrefabLibrary in an inactive holder: dormant, cloned active by Instantiate.
    private static T Window<T>(PrefabLibrary library, string field, params Type[] components) where T : Component
    {
        Transform holder = library.transform.Find("Windows");
        if (holder == null)
        {
            holder = Child(library.gameObject, "Windows").transform;
            holder.gameObject.SetActive(false);
        }
        GameObject prefab = Child(holder.gameObject, field);
        foreach (Type component in components)
        {
            prefab.AddComponent(component);
        }
        T window = prefab.AddComponent<T>();
        Set(library, field, window);
        return window;
    }

    // The scene's own object for a serialized field: a child carrying the field's script and the
    // others the code looks up on it, hidden where the scene keeps it hidden until the code shows it.
    private static GameObject Part(Component owner, string field, bool active, params Type[] components)
    {
        return Part(owner, owner.gameObject, field, active, components);
    }

    private static GameObject Part(Component owner, GameObject parent, string field, bool active, params Type[] components)
    {
        GameObject part = Child(parent, field);
        foreach (Type component in components)
        {
            part.AddComponent(component);
        }
        Type type = Field(owner, field).FieldType;
        Set(owner, field, type == typeof(GameObject) ? part : type == typeof(Transform) ? part.transform : part.GetComponent(type) ?? part.AddComponent(type));
        part.SetActive(active);
        return part;
    }

    // The fields' objects inside another part (a window's texts and buttons inside its graphics).
    private static void Inside(Component owner, GameObject parent, params string[] fields)
    {
        foreach (string field in fields)
        {
            Part(owner, parent, field, true);
        }
    }

    private static string[] AllBut(Component owner, params string[] except)
    {
        List<string> fields = new List<string>();
        foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
        {
            if (typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType) && Array.IndexOf(except, field.Name) < 0)
            {
                fields.Add(field.Name);
            }
        }
        return fields.ToArray();
    }

    private static FieldInfo Field(object owner, string field)
    {
        return owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
    }

    private static void Set(object owner, string field, object value)
    {
        Field(owner, field).SetValue(owner, value);
    }

    private static GameObject MainCamera(GameObject parent)
    {
        GameObject camera = parent == null ? new GameObject("Main Camera") : Child(parent, "Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        return camera;
    }

    // The UI camera looks straight on at 100 pixels per world unit.
    private static void UiCamera()
    {
        GameObject camera = new GameObject("tk2dCamera", typeof(Camera));
        camera.GetComponent<Camera>().orthographic = true;
        camera.GetComponent<Camera>().orthographicSize = Screen.height / 200f;
        camera.AddComponent<tk2dCamera>();
    }

    private static T Root<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    // ---- The player's touches ----

    /// <summary>
    /// One typed line: `click <path>`, `tap <path>`, `drag <from> <to>` (each an object path or a screen point `x y`), `pinch <x> <y> <from> <to>`,
    /// `type <path> <text>`, `slide <path> <value>`, `texts` or `quit`. Returns false on `quit`. A path names objects
    /// from a root down, joined by '/'; `name#k` is the k-th of several siblings of that name.
    /// </summary>
    public static bool Touch(string line, float frameSeconds, TextWriter output)
    {
        line = line.Trim();
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string path = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
        switch (command)
        {
            case "":
                return true;
            case "quit":
                EngineLoop.Quit();
                return false;
            case "texts":
                List<Transform> roots = Roots();
                foreach (Transform root in roots)
                {
                    Texts(root, PathName(root, roots), output);
                }
                return true;
            case "click":
            case "tap":
                GameObject target = Find(path);
                if (target == null)
                {
                    output.WriteLine("No active object " + path);
                }
                else if (command == "click")
                {
                    tk2dUIItem item = target.GetComponent<tk2dUIItem>();
                    if (item == null)
                    {
                        output.WriteLine("No tk2dUIItem on " + path);
                    }
                    else
                    {
                        EngineLoop.Touch(item.SimulateClick);
                        EngineLoop.RunFrame(frameSeconds);
                    }
                }
                else
                {
                    Vector3 screen;
                    tk2dUIItem item;
                    At(path, out screen, out item); // where the UI camera shows an item or a thing under the GUI
                    Input.SimulatePointer(screen, true);
                    EngineLoop.RunFrame(frameSeconds);
                    Input.SimulatePointer(screen, false);
                    EngineLoop.RunFrame(frameSeconds);
                }
                return true;
            case "drag":
                Drag(path, frameSeconds, output);
                return true;
            case "pinch":
                Pinch(path, frameSeconds, output);
                return true;
            case "type":
                // The text input is the shortest part of the line that names one; the text follows it.
                for (int end = path.IndexOf(' '); end > 0; end = path.IndexOf(' ', end + 1))
                {
                    GameObject field = Find(path.Substring(0, end));
                    tk2dUITextInput input = field == null ? null : field.GetComponent<tk2dUITextInput>();
                    if (input != null)
                    {
                        string text = path.Substring(end + 1);
                        EngineLoop.Touch(() => input.Text = text);
                        EngineLoop.RunFrame(frameSeconds);
                        return true;
                    }
                }
                output.WriteLine("No tk2dUITextInput in " + path);
                return true;
            case "slide":
                int last = path.LastIndexOf(' ');
                GameObject bar = last < 0 ? null : Find(path.Substring(0, last));
                tk2dUIScrollbar slider = bar == null ? null : bar.GetComponent<tk2dUIScrollbar>();
                float value;
                if (slider == null || !float.TryParse(path.Substring(last + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    output.WriteLine("No tk2dUIScrollbar and value in " + path);
                    return true;
                }
                EngineLoop.Touch(() => slider.Value = value);
                EngineLoop.RunFrame(frameSeconds);
                return true;
            default:
                output.WriteLine("Commands: click <path>, tap <path>, drag <path or x y> <x y or path>, pinch <x> <y> <from> <to>, type <path> <text>, slide <path> <0..1>, texts, quit");
                return true;
        }
    }

    // Presses where the start shows, holds, moves to where the end shows and lets go there. An item is pressed
    // where the UI camera shows it (its press and release raised), a thing in the world where the main camera does.
    private static void Drag(string line, float frameSeconds, TextWriter output)
    {
        string[] words = line.Split(' ');
        for (int split = words.Length - 1; split > 0; split--)
        {
            Vector3 from, to;
            tk2dUIItem item, end;
            if (!At(string.Join(" ", words, split, words.Length - split), out to, out end) || !At(string.Join(" ", words, 0, split), out from, out item))
            {
                continue;
            }
            Input.SimulatePointer(from, true);
            if (item != null)
            {
                EngineLoop.Touch(item.SimulateDown);
            }
            foreach (Vector3 at in new[] { from, from, to, to })
            {
                Input.SimulatePointer(at, true);
                EngineLoop.RunFrame(frameSeconds);
            }
            Input.SimulatePointer(to, false);
            if (item != null)
            {
                EngineLoop.Touch(item.SimulateUp);
            }
            EngineLoop.RunFrame(frameSeconds);
            return;
        }
        output.WriteLine("No object or point to drag from and to in " + line);
    }

    // Two fingers about a screen point, spread from one distance (pixels) to another over several frames and lifted,
    // in the phases Unity gives (Began, Moved, Ended); the first finger holds the mouse button as Unity's touch-to-mouse does.
    private static void Pinch(string line, float frameSeconds, TextWriter output)
    {
        float[] values = Array.ConvertAll(line.Split(' '), word =>
        {
            float value;
            return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : float.NaN;
        });
        if (values.Length != 4 || Array.Exists(values, float.IsNaN))
        {
            output.WriteLine("No point and distances to pinch in " + line);
            return;
        }
        const int Steps = 10;
        for (int step = 0; step <= Steps + 1; step++)
        {
            float half = Mathf.Lerp(values[2], values[3], Mathf.Min(step, Steps) / (float)Steps) / 2;
            TouchPhase phase = step == 0 ? TouchPhase.Began : step > Steps ? TouchPhase.Ended : TouchPhase.Moved;
            Touch first = new Touch { position = new Vector2(values[0] - half, values[1]), phase = phase };
            Input.SimulateTouches(first, new Touch { position = new Vector2(values[0] + half, values[1]), phase = phase });
            Input.SimulatePointer(first.position, phase != TouchPhase.Ended);
            EngineLoop.RunFrame(frameSeconds);
        }
        Input.SimulateTouches();
        EngineLoop.RunFrame(frameSeconds);
    }

    // A screen point (pixels, `x y`), or where the camera shows the active object at the path (the UI camera an item
    // or a thing under the GUI).
    private static bool At(string place, out Vector3 screen, out tk2dUIItem item)
    {
        string[] xy = place.Split(' ');
        float x, y;
        item = null;
        screen = Vector3.zero;
        if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
        {
            screen = new Vector3(x, y, 0);
            return true;
        }
        GameObject target = Find(place);
        if (target == null)
        {
            return false;
        }
        item = target.GetComponent<tk2dUIItem>();
        bool gui = item != null || target.transform.root.name == "Gui";
        Camera camera = gui ? tk2dCamera.Instance.GetComponent<Camera>() : Camera.main;
        screen = camera.WorldToScreenPoint(target.transform.position);
        return true;
    }

    /// <summary>
    /// The active object at the path (names from a root object down, joined by '/'; `name#k` the k-th of that name).
    /// </summary>
    public static GameObject Find(string path)
    {
        return Find(Roots(), path.Split('/'), 0);
    }

    private static GameObject Find(IEnumerable siblings, string[] names, int index)
    {
        string name = names[index];
        int hash = name.LastIndexOf('#'), k = 0, seen = 0;
        if (hash > 0 && int.TryParse(name.Substring(hash + 1), out k))
        {
            name = name.Substring(0, hash);
        }
        foreach (Transform at in siblings)
        {
            if (at.name != name || (k > 0 && ++seen != k) || !at.gameObject.activeInHierarchy)
            {
                continue;
            }
            GameObject found = index == names.Length - 1 ? at.gameObject : Find(at, names, index + 1);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    private static List<Transform> Roots()
    {
        return new List<GameObject>(EngineLoop.RootObjects).ConvertAll(root => root.transform);
    }

    // A path part: the object's name, with `#k` where it is the k-th of several siblings of that name.
    private static string PathName(Transform at, IEnumerable siblings)
    {
        int count = 0, index = 0;
        foreach (Transform other in siblings)
        {
            if (other.name == at.name)
            {
                count++;
                index = other == at ? count : index;
            }
        }
        return count > 1 ? at.name + "#" + index : at.name;
    }

    private static void Texts(Transform at, string path, TextWriter output)
    {
        if (!at.gameObject.activeInHierarchy)
        {
            return;
        }
        tk2dTextMesh text = at.GetComponent<tk2dTextMesh>();
        if (text != null && !string.IsNullOrEmpty(text.text))
        {
            output.WriteLine(path + ": " + text.text);
        }
        foreach (Transform child in at)
        {
            Texts(child, path + "/" + PathName(child, at), output);
        }
    }
}
