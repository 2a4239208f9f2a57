/*
 * Assembles the whole game build in code. Setup clears the shared Assets table, sets which
 * Physics2D layers ignore each other, builds every prefab and asset, then registers a builder
 * method for each scene by name. Resources runs in dependency order, because later prefabs fetch
 * earlier ones through Get or by their Resources paths. Level creates the level manager and the
 * start room, then hands the manager to the area builders, whose rooms join its room list.
 */
using System.Collections.Generic;
using Desynched.Audio;
using Desynched.Cam;
using Desynched.DialogueSystem;
using Desynched.Health;
using Desynched.Inputs;
using Desynched.Interact;
using Desynched.Level.Rooms;
using Desynched.Menu;
using Desynched.Network;
using Desynched.Particles;
using Desynched.Player;
using Desynched.Projectiles;
using Desynched.Time;
using Desynched.Units;
using Desynched.Weapons;
using Mirror;
using Mirror.Discovery;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Build;

/// <summary>
/// The game's build: project settings, the Resources folder and the scenes ("MainMenu" first,
/// "LoadScreen", "Chapter_1_JAIL"), made in code from the real components as the editor saves
/// them. The level's areas are added by the other parts of this partial class.
/// </summary>
public static partial class Game
{
    /// <summary>Prefabs and assets that scenes and other prefabs reference.</summary>
    public static readonly Dictionary<string, Object> Assets = new();

    /// <summary>
    /// Casts the stored object: a name never added throws KeyNotFoundException, and an object of
    /// another type throws InvalidCastException, so an asset must be registered before the first
    /// Get that names it.
    /// </summary>
    public static T Get<T>(string name) where T : Object => (T)Assets[name];

    /// <summary>The game's TCP port (DESYNCHED_PORT, else 7777); LAN discovery answers on 40000 plus its last four digits (47777).</summary>
    public static int Port => int.TryParse(System.Environment.GetEnvironmentVariable("DESYNCHED_PORT"), out var port) ? port : 7777;

    /// <summary>Registers the build with the engine stand-in. Call after StandIn.Reset.</summary>
    public static void Setup()
    {
        // Clearing first means a second Setup rebuilds every asset instead of mixing in objects
        // from the previous build.
        Assets.Clear();
        LayerCollisionMatrix();
        Resources();
        StandIn.AddScene("MainMenu", MainMenu);
        StandIn.AddScene("LoadScreen", LoadScreen);
        StandIn.AddScene("Chapter_1_JAIL", Level);
    }

    /// <summary>The project's Physics2D settings: which layers never meet.</summary>
    static void LayerCollisionMatrix()
    {
        // Physics2D keeps one symmetric flag per layer pair, so ignoring a with b also ignores b
        // with a; a layer may be paired with itself.
        void Ignore(string a, params string[] others)
        {
            foreach (var b in others) Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer(a), LayerMask.NameToLayer(b));
        }
        // NoCollision is paired with every listed layer, itself included, so objects on it meet
        // nothing on these layers.
        foreach (var layer in new[] { "Default", "Ignore Raycast", "Synched", "Desynched", "Player_Synched", "Player_Desynched", "SynchedProjectile", "DesynchedProjectile", "Pickup", "NoCollision", "IgnoreProjectile" })
            Ignore("NoCollision", layer);
        // Synched projectiles pass through the desynched world, all projectiles, Ignore Raycast
        // triggers, IgnoreProjectile and pickups, but still hit Default, Synched and
        // Player_Synched.
        Ignore("SynchedProjectile", "Desynched", "Player_Desynched", "SynchedProjectile", "DesynchedProjectile", "Ignore Raycast", "IgnoreProjectile", "Pickup");
        Ignore("DesynchedProjectile", "Synched", "Player_Synched", "DesynchedProjectile", "Ignore Raycast", "IgnoreProjectile", "Pickup");
        Ignore("Synched", "Desynched");
        // A Player_Synched body and a Player_Desynched body pass through each other, while
        // Player_Desynched still meets Desynched.
        Ignore("Player_Synched", "Desynched", "Player_Desynched");
        Ignore("Player_Desynched", "Synched");
        // Room triggers and the pawns' InteractTrigger are both on Ignore Raycast, so they never
        // register against each other.
        Ignore("Ignore Raycast", "Ignore Raycast", "IgnoreProjectile");
    }

    #region Resources

    /// <summary>
    /// Registers in dependency order. PawnPrefab reads PlayerBubble through Get,
    /// PlayerControllerPrefab loads the two pawns by path, and the enemy controllers in
    /// EnemyResources load their weapons by path, so each is added before its user.
    /// </summary>
    static void Resources()
    {
        // These two materials are reachable only by Resources path; ScreenMat and HighlightMat
        // only through Get.
        StandIn.AddResource("Materials/DesyncMat", Material("DesyncMat"));
        StandIn.AddResource("Materials/DesyncMat_Player", Material("DesyncMat_Player"));
        Assets["ScreenMat"] = Material("ScreenMat");
        Assets["HighlightMat"] = Material("HighlightMat");
        // Each folder gets one short clip at sfx/<folder>/clip. 4410 samples at 22050 Hz is 0.2 s
        // of mono sound. The name swaps slashes for underscores, so "shots/revolver" becomes
        // "shots_revolver".
        foreach (var folder in new[] { "steps", "shots/shotgun", "shots/revolver", "shots/machinegun", "shots/dronegun", "timejump", "interact/weaponequip", "interact/lever" })
            StandIn.AddResource("sfx/" + folder + "/clip", AudioClip.Create(folder.Replace('/', '_'), 4410, 1, 22050, false));
        foreach (var fx in new[] { "FX_Hit_Star", "FX_Dust_Ring", "FX_DebugProjectile_Explosion_Hostile", "FX_DebugProjectile_Explosion_Friendly" })
        {
            // Each effect is a prefab holding only a ParticleSystem, registered under
            // ParticleSystems/ with its own name.
            var p = Prefab(fx);
            p.Add<ParticleSystem>();
            StandIn.AddResource("ParticleSystems/" + fx, p);
        }
        StandIn.AddResource("DialoguePrefab", DialoguePrefab());
        Weapons();
        StandIn.AddResource("NetworkPrefabs/Projectiles/DebugProjectile", ProjectilePrefab());
        Assets["PlayerBubble"] = Asset<DialogueData>("PlayerBubble_Default", "conversationBlock", new List<string> { "..." });
        StandIn.AddResource("NetworkPrefabs/Players/Cowboy", PawnPrefab("Cowboy"));
        StandIn.AddResource("NetworkPrefabs/Players/Cyborg", PawnPrefab("Cyborg"));
        Assets["PlayerController"] = PlayerControllerPrefab();
        Assets["PlayerManager"] = NetworkPrefab<PlayerManager>("PlayerManager");
        Assets["NetworkHelper"] = NetworkPrefab<NetworkHelper>("NetworkHelper");
        var timeManager = NetworkPrefab<TimeManager>("TimeManager");
        // Set runs on the component after Add's defaults; both curves ease from 0.5 at time 0 to 1
        // at time 1.
        Set(timeManager.GetComponent<TimeManager>(),
            "ResyncTimeScaleTargetCurve", AnimationCurve.EaseInOut(0, 0.5f, 1, 1),
            "ResyncSpeedCurve", AnimationCurve.EaseInOut(0, 0.5f, 1, 1));
        Assets["TimeManager"] = timeManager;
        Assets["FoundServerButton"] = FoundServerButtonPrefab();
        // The area resources come last, because EnemyResources loads the weapon prefabs that
        // Weapons registered above.
        PickupResources();
        WorldResources();
        EnemyResources();
        DialogueResources();
        EffectResources();
    }

    // The prefabs and assets of the level's areas, each added by another part of this class.
    static partial void PickupResources();
    static partial void WorldResources();
    static partial void EnemyResources();
    static partial void DialogueResources();
    static partial void EffectResources();

    /// <summary>
    /// Gives a prefab only a NetworkIdentity and T; PlayerManager, NetworkHelper and TimeManager
    /// are built this way and become the network manager's PersistentObjects in MainMenu.
    /// </summary>
    static GameObject NetworkPrefab<T>(string name) where T : Component
    {
        var go = Prefab(name);
        go.Add<NetworkIdentity>();
        go.Add<T>();
        return go;
    }

    /// <summary>
    /// A world-space canvas 4 by 1 units with the text and a name bubble as children. The Dialogue
    /// component is wired to the canvas group, the animated text, the bubble image and the name
    /// label. DialogueLog later reads the TMP_Animated child and the Canvas on the same object.
    /// </summary>
    static GameObject DialoguePrefab()
    {
        var go = Prefab("DialoguePrefab");
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(4, 1);
        go.Add<Canvas>().renderMode = RenderMode.WorldSpace;
        var group = go.Add<CanvasGroup>();
        var text = Ui("Text", go.transform).Add<TMP_Animated>();
        text.raycastTarget = false;
        var bubble = Image("NameBubble", go.transform);
        var name = Text("Name", bubble.transform);
        go.Add<Dialogue>("canvasGroup", group, "animatedText", text, "nameBubble", bubble, "nameTMP", name);
        return go;
    }

    static GameObject FoundServerButtonPrefab()
    {
        var go = Prefab("FoundServerButton");
        go.AddComponent<RectTransform>();
        go.Add<Image>();
        Text("Label", go.transform);
        go.Add<Button>();
        go.Add<FoundServerButton>();
        return go;
    }

    /// <summary>
    /// One row per weapon: Resources name, Gun_Base subclass, fire mode name, magazine size, reload
    /// seconds, projectiles per shot, accuracy and seconds between shots. The Shotgun row gives 2
    /// shots per magazine, 5 pellets each, 0.5 s apart.
    /// </summary>
    static readonly (string name, System.Type type, string gunType, int mag, float reload, int pellets, float accuracy, float between)[] WeaponKinds =
    {
        ("Revolver", typeof(Revolver), "Manual", 6, 1f, 1, 95, 0.25f),
        ("Shotgun", typeof(Shotgun), "Manual", 2, 1.2f, 5, 70, 0.5f),
        ("MachineGun", typeof(MachineGun), "Automatic", 30, 1.5f, 1, 85, 0.08f),
        ("DroneGun", typeof(DroneGun), "Automatic", 10, 1f, 1, 90, 0.3f),
    };

    static void Weapons()
    {
        foreach (var w in WeaponKinds)
        {
            var go = Prefab(w.name);
            go.Add<NetworkIdentity>();
            // Sprite and Muzzle both hang under Handle, the muzzle 0.5 units along its x axis.
            var handle = Go("Handle", go.transform);
            var sprite = Go("Sprite", handle.transform);
            sprite.Add<SpriteRenderer>().sprite = Sprite(w.name);
            sprite.Add<Animator>();
            var muzzle = Go("Muzzle", handle.transform, 0.5f);
            // The component is added by Type because the type comes from the table. Unlike Add,
            // this skips Defaults, so the gun's serialized collections keep only their own
            // initializers.
            var gun = (Gun_Base)go.AddComponent(w.type);
            // The nested GunType enum is found by reflection, public or not, and "Manual" or
            // "Automatic" is parsed into it; a name it lacks throws ArgumentException.
            Set(gun, "PrefabName", w.name, "Handle", handle.transform, "Muzzle", muzzle.transform,
                "_GunType", System.Enum.Parse(typeof(Gun_Base).GetNestedType("GunType", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic), w.gunType),
                "Magazine_TotalCapacity", w.mag, "Magazine_ReloadDuration", w.reload, "ProjectilesPerShot", w.pellets,
                "Accuracy", w.accuracy, "TimeBetweenShots", w.between);
            // This is the path where Controller in EnemyResources finds a weapon, for example
            // NetworkPrefabs/Weapons/Revolver for AI_Grunt.
            StandIn.AddResource("NetworkPrefabs/Weapons/" + w.name, go);
        }
    }

    static GameObject ProjectilePrefab()
    {
        var go = Prefab("DebugProjectile");
        go.Add<NetworkIdentity>();
        go.Add<Rigidbody2D>();
        var collider = go.Add<CircleCollider2D>();
        collider.radius = 0.15f;
        // The projectile's collider is a trigger of radius 0.15, the same radius given to its
        // TimePhysicsObject2D.
        collider.isTrigger = true;
        Go("Sprite", go.transform).Add<SpriteRenderer>().sprite = Sprite("Projectile");
        go.Add<DebugProjectile>();
        go.Add<TimePhysicsObject2D>("TimePhysicsObject2DType", TimePhysicsObject2DType.Dynamic, "Radius", 0.15f);
        return go;
    }

    /// <summary>A player's pawn: body sprite, weapon pivot, interaction range and reload bar.</summary>
    static GameObject PawnPrefab(string name)
    {
        var go = Prefab(name, "Player_Synched", "Player");
        go.Add<NetworkIdentity>();
        go.Add<NetworkTransform>();
        go.Add<Rigidbody2D>();
        go.Add<CircleCollider2D>().radius = 0.4f;
        var sprite = Go("Sprite", go.transform);
        sprite.Add<SpriteRenderer>().sprite = Sprite(name);
        sprite.Add<Animator>();
        var pivot = Go("WeaponPivot", go.transform, 0.3f, -0.1f);
        // The interaction range is a 1.5-unit trigger on Ignore Raycast, so by the layer matrix it
        // passes through room triggers and IgnoreProjectile objects.
        var interact = Go("InteractTrigger", go.transform, layer: "Ignore Raycast");
        var range = interact.Add<CircleCollider2D>();
        range.radius = 1.5f;
        range.isTrigger = true;
        interact.Add<InteractCollisionListener>();
        // The reload bar is a world-space canvas with no raycaster, and its canvas group starts
        // fully transparent.
        var reload = Canvas("ReloadBar", go.transform, RenderMode.WorldSpace, raycaster: false);
        var group = reload.Add<CanvasGroup>();
        group.alpha = 0;
        Slider("Slider", reload.transform, raycastTarget: false);
        reload.Add<ReloadBar>("_canvasGroup", group);
        go.Add<PlayerPawn>("MoveSpeed", 5f, "WeaponPivot", pivot.transform, "playerDialogueData", Get<DialogueData>("PlayerBubble"));
        go.Add<PlayerHealth>("SecondsInvulnerableOnHit", 0.5f);
        go.Add<InteractScript>();
        go.Add<TimePhysicsObject2D>("TimePhysicsObject2DType", TimePhysicsObject2DType.Dynamic, "Radius", 0.4f);
        return go;
    }

    static GameObject PlayerControllerPrefab()
    {
        var go = Prefab("PlayerController");
        go.Add<NetworkIdentity>();
        // Player1Prefab is the Cowboy pawn and Player2Prefab the Cyborg, loaded from the paths
        // Resources registered before this prefab.
        go.Add<PlayerController>(
            "Player1Prefab", UnityEngine.Resources.Load<GameObject>("NetworkPrefabs/Players/Cowboy"),
            "Player2Prefab", UnityEngine.Resources.Load<GameObject>("NetworkPrefabs/Players/Cyborg"));
        return go;
    }

    #endregion

    #region MainMenu

    static void MainMenu()
    {
        var manager = Go("NetworkManager");
        // One TcpTransport serves both discovery and the network manager. Discovery listens on
        // Port % 10000 + 40000, so DESYNCHED_PORT=12345 gives 2345 + 40000 = 42345. Port reads the
        // environment variable on each access.
        var transport = manager.Add<TcpTransport>("port", Port);
        manager.Add<NetworkDiscovery>("transport", transport, "serverBroadcastListenPort", Port % 10000 + 40000);
        manager.Add<DesynchedNetworkManager>(
            "offlineScene", "MainMenu", "autoCreatePlayer", false, "transport", transport,
            "playerPrefab", Get<GameObject>("PlayerController"),
            "PersistentObjects", new[] { Get<GameObject>("PlayerManager"), Get<GameObject>("NetworkHelper"), Get<GameObject>("TimeManager") });
        manager.Add<DesynchedSceneManager>();

        var camera = Go("MainCamera", tag: "MainCamera", x: 0, y: 0);
        // The camera sits at z -10 so it looks at the level's z 0 plane; with orthographicSize 5
        // it shows 10 world units from top to bottom.
        camera.transform.position = new Vector3(0, 0, -10);
        var cam = camera.Add<Camera>();
        cam.orthographic = true;
        cam.orthographicSize = 5;
        camera.Add<MainCamera>();
        camera.Add<AudioSource>();
        camera.Add<AudioManager>();
        // The screen canvas is a child of the camera and renders through it. It holds a full 1920
        // by 1080 RawImage that carries ScreenRender and the screen material, and EffectLog reads
        // that RawImage's material.
        var screen = Canvas("ScreenCanvas", camera.transform, RenderMode.ScreenSpaceCamera, raycaster: false);
        screen.GetComponent<Canvas>().worldCamera = cam;
        screen.Add<CustomCanvasScaler>();
        var render = Ui("ScreenRender", screen.transform, 0, 0, 1920, 1080);
        render.Add<RawImage>().raycastTarget = false;
        render.Add<ScreenRender>("ScreenMaterialPrefab", Get<Material>("ScreenMat"));

        PlayerUI();
        Go("GameStateManager").Add<GameStateManager>();
        Go("InputManager").Add<InputManager>();
        Go("EventSystem").Add<EventSystem>();
        MenuCanvas();
    }

    static void PlayerUI()
    {
        var ui = Canvas("PlayerUI");
        // The UI scales from a 480 by 270 reference, a quarter of the 1920 by 1080 canvas on each
        // axis.
        ui.Add<CustomCanvasScaler>("m_UiScaleMode", CanvasScaler.ScaleMode.ScaleWithScreenSize, "m_ReferenceResolution", new Vector2(480, 270));
        var health = Ui("PlayerHealth", ui.transform);
        var time = Ui("Time", ui.transform);
        var clock = Ui("Clock", time.transform);
        Ui("Hand", clock.transform).Add<Animator>();
        var notEnough = Ui("NotEnoughTimePower", time.transform).Add<Animation>();
        // Every PlayerUI field is a child built here. TimeModeText starts as "SYNCHED", the value
        // MenuLog treats as not worth printing, and EnemyLog finds PlayerHealthSlider by its
        // object name, so these names and texts must stay.
        ui.Add<PlayerUI>(
            "TimeModeText", Text("TimeModeText", time.transform, "SYNCHED"),
            "TimeModeImage", Image("TimeModeImage", time.transform),
            "TimeScaleText", Text("TimeScaleText", time.transform, "x1.0"),
            "Player1_DesyncSlider", Slider("Player1_DesyncSlider", time.transform, raycastTarget: false),
            "Player2_DesyncSlider", Slider("Player2_DesyncSlider", time.transform, raycastTarget: false),
            "ClockGameObj", clock,
            "PlayerHealthSlider", Slider("PlayerHealthSlider", health.transform, raycastTarget: false),
            "PlayerHealthSlider_Damaged", Slider("PlayerHealthSlider_Damaged", health.transform, raycastTarget: false),
            "TimeBarCircle", Image("TimeBarCircle", time.transform),
            "TimeBarCircle_Feedback", Image("TimeBarCircle_Feedback", time.transform),
            "TimeBarBar", Image("TimeBarBar", time.transform),
            "TimeBarBar_Feedback", Image("TimeBarBar_Feedback", time.transform),
            "Anim_NotEnoughTimePower", notEnough,
            "PlayerHealth", health, "Time", time,
            "SyncImage", Sprite("Sync"), "DesyncImage", Sprite("Desync"));

        var pause = Ui("PauseMenu", ui.transform);
        pause.Add<PauseMenu>("Quit", Button("Quit", pause.transform));

        var gameOver = Ui("GameOverMenu", ui.transform);
        gameOver.Add<Animation>();
        // Quit sits at y -50 so it doesn't cover Retry at the centre.
        gameOver.Add<GameOverMenu>(
            "Time", Image("Time", gameOver.transform), "Paradox", Image("Paradox", gameOver.transform),
            "Continue", Image("Continue", gameOver.transform),
            "Retry", Button("Retry", gameOver.transform), "Quit", Button("Quit", gameOver.transform, y: -50));
    }

    static void MenuCanvas()
    {
        var canvas = Canvas("MenuCanvas");
        canvas.Add<CustomCanvasScaler>();
        var t = canvas.transform;
        var ip = Ui("Ip", t, 0, 100, 300, 40);
        ip.Add<Image>();
        var serverList = Ui("ServerList", t, 0, -100, 400, 300);
        var content = Ui("Content", serverList.transform, 0, 0, 400, 300);
        var overlay = Ui("ConnectionOverlay", t);
        overlay.Add<Animator>();
        // Three sets of three buttons share the positions y 50, 0 and -50: Play, Settings and
        // Quit; Host, Join and Back_Play; New, Continue and Back_Host. The Ip field shows its text
        // through a child Text, and contentBox is the RectTransform of Content inside ServerList.
        canvas.Add<MainMenuLogic>(
            "Play", Button("Play", t, 0, 50), "Settings", Button("Settings", t, 0, 0), "Quit", Button("Quit", t, 0, -50),
            "Host", Button("Host", t, 0, 50), "Join", Button("Join", t, 0, 0), "Back_Play", Button("Back_Play", t, 0, -50),
            "New", Button("New", t, 0, 50), "Continue", Button("Continue", t, 0, 0), "Back_Host", Button("Back_Host", t, 0, -50),
            "Ip", ip.Add<TMP_InputField>("m_TextComponent", Text("Text", ip.transform)),
            "JoinViaIp", Button("JoinViaIp", t, 200, 100), "Back_Join", Button("Back_Join", t, 0, -300),
            "contentBox", content.GetComponent<RectTransform>(), "ServerList", serverList,
            "FoundServerButtonPrefab", Get<GameObject>("FoundServerButton"),
            "RefreshServerList", Button("RefreshServerList", t, 200, -100),
            "NoServersFoundText", Text("NoServersFoundText", t, "No servers found").gameObject,
            "ConnectionOverlay", overlay);
    }

    #endregion

    static void LoadScreen()
    {
        var canvas = Canvas("LoadScreen", raycaster: false);
        canvas.Add<CustomCanvasScaler>();
        // Inside Game the name LoadScreen means this method, so global:: is needed to reach the
        // LoadScreen component class.
        canvas.Add<global::LoadScreen>("LoadScreenProgressBar", Slider("Progress", canvas.transform, raycastTarget: false));
    }

    #region Level

    /// <summary>Chapter_1_JAIL: the level manager, the start room with the spawn points, and the areas.</summary>
    static void Level()
    {
        var levelManager = Go("LevelManager").Add<LevelManager>();
        Go("TimePhysics").Add<TimePhysics>();
        Go("ParticleManager").Add<ParticleManager>();
        Go("EventSystem").Add<EventSystem>();

        // A 12 by 10 start room centred on the origin; the spawn points sit at (-2, 0) and (-2,
        // -2) relative to it.
        var start = Room<Room_Basic>("StartRoom", 0, 0, 12, 10);
        var spawn1 = Go("SpawnP1", start.transform, -2, 0).Add<PlayerSpawnPoint>("_spawnPointType", PlayerSpawnPoint.SpawnPointType.Player1);
        var spawn2 = Go("SpawnP2", start.transform, -2, -2).Add<PlayerSpawnPoint>("_spawnPointType", PlayerSpawnPoint.SpawnPointType.Player2);
        start.PlayerSpawnPoints = new List<PlayerSpawnPoint> { spawn1, spawn2 };
        // The list is assigned whole, replacing the empty one from Defaults, so the start room is
        // its first entry before any area adds rooms.
        levelManager.rooms = new List<Room> { start };
        PickupArea();
        WorldArea(levelManager);
        EnemyArea(levelManager);
        DialogueArea();
        TileArea();
        EffectArea();
    }

    // The level's areas, each added by another part of this class; rooms join levelManager.rooms.
    static partial void PickupArea();
    static partial void WorldArea(LevelManager levelManager);
    static partial void EnemyArea(LevelManager levelManager);
    static partial void DialogueArea();
    static partial void TileArea();
    static partial void EffectArea();

    /// <summary>A room: its trigger area (a rectangle around x, y), fog-of-war shape and events.</summary>
    public static T Room<T>(string name, float x, float y, float width, float height) where T : Room
    {
        var go = Go(name, null, x, y, layer: "Ignore Raycast");
        go.Add<NetworkIdentity>();
        var polygon = go.Add<PolygonCollider2D>();
        polygon.isTrigger = true;
        // The path is a rectangle centred on the room's position: width 12 and height 10 give
        // corners (-6, -5), (6, -5), (6, 5) and (-6, 5). SetPath(0) replaces the collider's first
        // path.
        polygon.SetPath(0, new List<Vector2> { new(-width / 2, -height / 2), new(width / 2, -height / 2), new(width / 2, height / 2), new(-width / 2, height / 2) });
        return go.Add<T>();
    }

    #endregion
}
