// The start: builds the prefabs and the two scenes in code, as the Unity project holds them, loads the lobby and plays
// typed commands, one a line, until the end of input. Tests use the same builders through Start and Command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Mirror;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Example
{
    /// <summary>
    /// Printed for any command whose first word or word count matches no case in Command.
    /// </summary>
    const string Usage = "usage: mouse X Y | press|hold|release mouse|Jump|One|Two|Three | move H V | look DX DY | wait S | state | testgun | join|ready|leave|rocket|invite NAME";
    /// <summary>
    /// Maps each friend's name to the connection that join made for them; Player, Rocket, ready,
    /// leave and rocket look names up here, so an unknown name throws KeyNotFoundException, which
    /// Main prints as an error. A second join under the same name points the entry at the newer
    /// connection.
    /// </summary>
    static readonly Dictionary<string, NetworkConnectionToClient> friends = new();
    /// <summary>
    /// Templates filled by BuildPrefabs and read by the scene builders, so BuildPrefabs must run
    /// before either scene loads, as Start orders it.
    /// </summary>
    static GameObject lobbyPlayer;
    static GameObject gamePlayer;

    public static void Main()
    {
        Start();
        // Reads until ReadLine returns null at the end of input; a failing command prints its
        // message and the loop goes on to the next line.
        for (string line; (line = Console.ReadLine()) != null;)
            try { Command(line); } catch (Exception e) { Console.WriteLine("Error: " + e.Message); }
    }

    /// A new game: everything from before is gone, the prefabs are made and the lobby is loaded.
    public static void Start()
    {
        Engine.Reset();
        // Names from an earlier game would otherwise still point at that game's connections.
        friends.Clear();
        // Static fields outlive scenes and earlier games in the same process, so each new game
        // sets them back by hand.
        GameState.gameInProgress = GameState.GamePaused = PlayerDeath.dead = false;
        GameState.numPlayersConnected = Weapon.equipped = 0;
        var assets = new GameObject("assets");
        // The templates hang under an inactive parent so they stay out of play, and
        // DontDestroyOnLoad keeps them when LoadScene replaces the scene.
        assets.SetActive(false);
        Object.DontDestroyOnLoad(assets);
        BuildPrefabs(assets.transform);
        // LoadScene finds a scene's builder by this exact name, so any name passed to LoadScene or
        // ServerChangeScene must match a key here.
        SceneManager.builders["lobby"] = BuildLobby;
        SceneManager.builders["testing area"] = BuildTestingArea;
        SceneManager.LoadScene("lobby");
    }

    /// <summary>
    /// With no parent, localPosition is also the world position, so Make("x", null, p) places a
    /// root object at p.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, Vector3 localPosition = default)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = localPosition;
        return go;
    }

    public static BoxCollider Box(string name, Vector3 position, Vector3 size)
    {
        var box = Make(name, null, position).AddComponent<BoxCollider>();
        box.size = size;
        return box;
    }

    // What the inspector sets on a private [SerializeField].
    public static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);
    /// <summary>
    /// Reads a private field the same way, as State does for the nameplates' text and image.
    /// </summary>
    public static object Get(object target, string field) => Field(target, field).GetValue(target);
    /// <summary>
    /// GetType gives the runtime type, and GetField does not return private fields declared on a
    /// base class, so the field must be declared on that exact class; an unknown name gives null
    /// and Set or Get then throws NullReferenceException.
    /// </summary>
    static FieldInfo Field(object target, string field) => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

    /// <summary>
    /// Order matters: the explosion, damage number and trail exist before the rocket and player
    /// that reference them, and the rocket exists before the launcher that takes it as its prefab.
    /// </summary>
    static void BuildPrefabs(Transform assets)
    {
        lobbyPlayer = Make("lobby player", assets);
        lobbyPlayer.AddComponent<NetworkIdentity>();
        var info = lobbyPlayer.AddComponent<PlayerInfoDisplay>();
        Set(info, "profileImage", Make("avatar", lobbyPlayer.transform).AddComponent<RawImage>());
        Set(info, "displayNameText", Make("name", lobbyPlayer.transform).AddComponent<TextMeshProUGUI>());
        var readyMarker = Make("ready marker", lobbyPlayer.transform);
        readyMarker.SetActive(false);
        Set(info, "readyRenderer", readyMarker);

        var explosion = Make("explosion", assets);
        var damageNumber = Make("damage number", assets).AddComponent<DamageNumber>();
        damageNumber.textmesh = damageNumber.gameObject.AddComponent<TextMeshProUGUI>();
        var trail = Make("bullet trail", assets).AddComponent<TrailRenderer>();

        var rocket = Make("rocket", assets);
        rocket.AddComponent<NetworkIdentity>();
        var rocketBox = rocket.AddComponent<BoxCollider>();
        rocketBox.isTrigger = true;
        rocketBox.size = new Vector3(0.3f, 0.3f, 0.3f);
        var rocketScript = rocket.AddComponent<Rocket>();
        rocketScript.ps = Make("rocket particles", rocket.transform).AddComponent<ParticleSystem>();
        rocketScript.explosion = explosion;
        Make("rocket model", rocket.transform);

        gamePlayer = Make("player", assets);
        gamePlayer.tag = "Player";
        gamePlayer.transform.localScale = new Vector3(1, 2, 1);
        gamePlayer.AddComponent<BoxCollider>();
        gamePlayer.AddComponent<NetworkIdentity>();
        var view = gamePlayer.AddComponent<PlayerCamera>();
        view.sensitivity = 1;
        view.cam = Make("camera", gamePlayer.transform, new Vector3(0, 0.25f, 0)).AddComponent<Camera>();
        view.uiCam = Make("ui camera", view.cam.transform).AddComponent<Camera>();
        view.modelCam = Make("model camera", view.cam.transform).AddComponent<Camera>();

        var movement = gamePlayer.AddComponent<PlayerMovement>();
        Set(movement, "cam", view.cam);
        // 10f, not 10: FieldInfo.SetValue does not convert a boxed int to a float field and throws
        // ArgumentException.
        Set(movement, "speed", 10f);
        (movement.accel, movement.decel, movement.fallRate, movement.maxFall, movement.jumpPower) = (1, 10, 30, 50, 10);
        movement.LoonTime = movement.JumpTime = 0.2f;
        (movement.radius, movement.numPoints, movement.height, movement.yHeightShift, movement.numDivisions) = (0.5f, 8, 1.8f, 0.9f, 3);

        gamePlayer.AddComponent<PlayerHealth>();
        var looky = gamePlayer.AddComponent<PlayerServerLooky>();
        looky.model = Make("model", gamePlayer.transform);
        looky.weapon1 = Make("shotgun (third person)", looky.model.transform);
        looky.weapon2 = Make("chaingun (third person)", looky.model.transform);
        looky.weapon3 = Make("rocket launcher (third person)", looky.model.transform);
        gamePlayer.AddComponent<PlayerDeath>().psl = looky;
        var sound = gamePlayer.AddComponent<PlayerSoundManager>();
        sound.source = gamePlayer.AddComponent<AudioSource>();
        sound.hitSound = new AudioClip { name = "hit" };
        gamePlayer.AddComponent<DamageNumberManager>().prefab = damageNumber;

        // Under the camera, so the shot origin follows its pitch; the offset puts it right of,
        // below and ahead of the camera.
        var muzzle = Make("muzzle", view.cam.transform, new Vector3(0.3f, -0.2f, 0.5f)).transform;
        var firstPerson = Make("first-person models", gamePlayer.transform).transform; // not under a camera: Weapon.WeaponNotAuthorized removes them
        var shotgun = gamePlayer.AddComponent<Shotgun>();
        shotgun.planeDist = 10;
        shotgun.dmg = 10;
        shotgun.shotgunModelReference = Make("shotgun", firstPerson);
        var chaingun = gamePlayer.AddComponent<Chaingun>();
        chaingun.planeDist = 10;
        chaingun.dmg = 5;
        chaingun.chaingunModelReference = Make("chaingun", firstPerson);
        var launcher = gamePlayer.AddComponent<RocketLauncher>();
        launcher.rocketPrefab = rocket;
        launcher.rocketLauncherModelReference = Make("rocket launcher", firstPerson);
        foreach (var weapon in new Weapon[] { shotgun, chaingun, launcher })
            (weapon.trail, weapon.shootPosition) = (trail, muzzle);
        foreach (Transform model in firstPerson) model.gameObject.SetActive(false); // shown when equipped
        var loadout = gamePlayer.AddComponent<Loadout>();
        // Index 0, 1 and 2 are slots One, Two and Three; testgun replaces index 2 on this
        // template.
        loadout.loadout = new Weapon[] { shotgun, chaingun, launcher };
        loadout.psl = looky;
    }

    /// <summary>
    /// Builder for the lobby scene, run by LoadScene. The host and ready buttons share one spot and
    /// size, and the ready button starts hidden, so only the host button shows at first.
    /// </summary>
    static void BuildLobby()
    {
        var camera = Make("Main Camera", null, new Vector3(0, 0, -10));
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        var hostButton = Box("host button", Vector3.zero, new Vector3(4, 1, 0.2f)).gameObject;
        var funnyButton = hostButton.AddComponent<FunnyButton>();
        var readyButton = Box("ready button", Vector3.zero, new Vector3(4, 1, 0.2f)).gameObject;
        readyButton.AddComponent<StartGameButton>();
        readyButton.SetActive(false);
        var lobbyName = Make("lobby name", null, new Vector3(0, 4, 0)).AddComponent<TextMeshProUGUI>();
        lobbyName.gameObject.SetActive(false);
        Make("name plates").AddComponent<NamePlateManager>().anchor = new Vector3(-6, 3, 0);
        var levelManager = Make("level manager");
        // With a NetworkIdentity, NetworkServer.SpawnScene finds and spawns the level manager when
        // hosting starts or the scene changes.
        levelManager.AddComponent<NetworkIdentity>();
        levelManager.AddComponent<LevelManager>();

        var network = Make("network manager");
        var manager = network.AddComponent<NetworkManagerDM>();
        manager.playerPrefab = lobbyPlayer;
        manager.maxConnections = 4;
        var steamLobby = network.AddComponent<SteamLobby>();
        (steamLobby.HostButton, steamLobby.ReadyButton, steamLobby.LobbyNameText) = (hostButton, readyButton, lobbyName);
        // The host button reaches the lobby through this reference, which can only be set once
        // both components exist.
        funnyButton.steamLobby = steamLobby;
    }

    /// <summary>
    /// Builder for the testing area. The floor's top is at y 0 (centre -0.5, height 1) and it spans
    /// x -20 to 20 and z -15 to 25; the wall fills x 5 to 6, y 0 to 4 and z -5 to 15, beside the
    /// line between the spawns.
    /// </summary>
    static void BuildTestingArea()
    {
        Box("floor", new Vector3(0, -0.5f, 5), new Vector3(40, 1, 40));
        Box("wall", new Vector3(5.5f, 2, 5), new Vector3(1, 4, 20));
        var hostSpawn = Make("spawn 1", null, new Vector3(0, 1, 0)).transform;
        var otherSpawn = Make("spawn 2", null, new Vector3(0, 1, 10)).transform;
        // Turned 180 degrees about y, so a player at spawn 2, 10 units along z, faces spawn 1.
        otherSpawn.localEulerAngles = new Vector3(0, 180, 0);
        var spawner = Make("player spawn");
        spawner.AddComponent<NetworkIdentity>();
        var playerSpawn = spawner.AddComponent<PlayerSpawn>();
        playerSpawn.playerPrefab = gamePlayer;
        playerSpawn.spawns = new[] { hostSpawn, otherSpawn };
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same under any locale; text that is not a number
    /// throws FormatException, which Main reports.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
    public static GameObject Player(string name) => friends[name].identity.gameObject;

    /// The friend's rocket launcher's command: a rocket owned by them, from their player toward the target.
    public static void Rocket(string name, Vector3 target)
    {
        var from = Player(name).transform.position;
        var launcher = friends[name].identity.NetworkBehaviours.OfType<RocketLauncher>().First();
        typeof(RocketLauncher).GetMethod("CMD_RocketSpawn", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(launcher, new object[] { from, Quaternion.LookRotation(target - from), friends[name] });
    }

    public static void Command(string line)
    {
        // Runs of spaces count as one separator, so a blank line gives no words at all.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Matches on the first word and the word count together, so a known command with the wrong
        // number of words falls to default.
        switch (words.FirstOrDefault(), words.Length)
        {
            // An empty or blank line does nothing.
            case (null, 0): break;
            case ("mouse", 3): Input.mousePosition = new Vector3(Number(words[1]), Number(words[2])); break;
            // Held for exactly one frame, so that frame sees the key down and the release comes
            // before the next command.
            case ("press", 2): Input.Hold(words[1]); Engine.Frame(); Input.Release(words[1]); break;
            case ("hold", 2): Input.Hold(words[1]); break;
            case ("release", 2): Input.Release(words[1]); break;
            case ("move", 3): Input.SetAxis("Horizontal", Number(words[1])); Input.SetAxis("Vertical", Number(words[2])); break;
            // The mouse deltas last one frame and then go back to 0, so one look turns once; move,
            // by contrast, keeps its axes until the next move.
            case ("look", 3):
                Input.SetAxis("Mouse X", Number(words[1]));
                Input.SetAxis("Mouse Y", Number(words[2]));
                Engine.Frame();
                Input.SetAxis("Mouse X", 0);
                Input.SetAxis("Mouse Y", 0);
                break;
            // Runs frames until the summed deltaTime reaches S: with a deltaTime of 0.02, wait
            // 0.05 runs frames at t = 0, 0.02 and 0.04, three in all; zero or a negative S runs
            // none.
            case ("wait", 2): for (float t = 0; t < Number(words[1]); t += Time.deltaTime) Engine.Frame(); break;
            case ("state", 1): State(); break;
            case ("testgun", 1): // the next game's players hold a test gun in slot Three, in place of the rocket launcher
                // Changes the player template, so players already in the scene keep their weapons;
                // running it twice adds a second Test_Gun and swaps slot Three again.
                var gun = gamePlayer.AddComponent<Test_Gun>();
                // Parented to the template's parent, the inactive assets object, so the model is
                // itself a hidden template and not part of the player.
                gun.modelPrefab = Make("test gun model", gamePlayer.transform.parent);
                gamePlayer.GetComponent<Loadout>().loadout[2] = gun;
                break;
            // A friend's client, played through the paths its messages take on the host.
            case ("join", 2):
                // The friend enters the host's Steam lobby first, then gets a server connection;
                // OnServerConnect may drop it, so a player is added only if the connection is
                // still listed, the same order StartHost follows.
                SteamMatchmaking.Enter(SteamLobby.LobbyId, SteamFriends.Friend(words[1]));
                NetworkServer.connections.Add(friends[words[1]] = new NetworkConnectionToClient());
                NetworkManagerDM.inst.OnServerConnect(friends[words[1]]);
                if (NetworkServer.connections.Contains(friends[words[1]])) NetworkManagerDM.inst.OnServerAddPlayer(friends[words[1]]);
                break;
            case ("ready", 2):
                var display = Player(words[1]).GetComponent<PlayerInfoDisplay>();
                // Each ready flips the friend's current state.
                display.ChangeReadyState(!display.ready);
                break;
            // Disconnect removes the connection and calls OnServerDisconnect; the name stays in
            // friends, so a second leave finds the connection already gone and does nothing.
            case ("leave", 2): friends[words[1]].Disconnect(); break;
            // Aims at the host's own player; with no host started, localPlayer is null and this
            // throws.
            case ("rocket", 2): Rocket(words[1], NetworkClient.localPlayer.transform.position); break;
            case ("invite", 2):
                // The friend's game hosts a lobby as SteamLobby.OnLobbyCreated does; then you accept their invite.
                var friend = SteamFriends.Friend(words[1]);
                var lobby = SteamMatchmaking.CreateLobbyAs(friend);
                // HostAddress is the friend's Steam ID in decimal digits, from CSteamID.ToString.
                SteamMatchmaking.SetLobbyData(lobby, "HostAddress", friend.ToString());
                SteamMatchmaking.SetLobbyData(lobby, "name", words[1] + "'s Lobby");
                // The join request is only posted: Steam.RunCallbacks hands it to the handler on a
                // later frame, so a wait or other frame-running command must follow before the
                // join shows.
                SteamFriends.AcceptInvite(lobby);
                break;
            default: Console.WriteLine(Usage); break;
        }
    }

    /// <summary>
    /// activeSelf ignores parents, so an object shown under a hidden parent still reads shown; a
    /// null reference, as LobbyNameText?.gameObject gives when no text is set, reads gone.
    /// </summary>
    static string Shown(GameObject go) => go == null ? "gone" : go.activeSelf ? "shown" : "hidden";

    static void State()
    {
        Console.WriteLine($"scene: {SceneManager.activeScene}");
        var steamLobby = NetworkManagerDM.inst.GetComponent<SteamLobby>();
        Console.WriteLine($"lobby UI: host button {Shown(steamLobby.HostButton)}, ready button {Shown(steamLobby.ReadyButton)}, "
            + $"lobby name {Shown(steamLobby.LobbyNameText?.gameObject)} \"{steamLobby.LobbyNameText?.text}\"");
        foreach (var plate in NamePlateManager.nameplates)
        {
            // A nameplate whose texture is still unset prints avatar none.
            var avatar = ((RawImage)Get(plate, "profileImage")).texture;
            Console.WriteLine($"nameplate: {((TextMeshProUGUI)Get(plate, "displayNameText")).text}, ready {plate.ready}, at {plate.transform.position}, "
                + $"avatar {(avatar == null ? "none" : avatar.width + "x" + avatar.height)}");
        }
        // Only connections that have a player object are listed.
        foreach (var conn in NetworkServer.connections.Where(c => c.identity != null))
        {
            var health = conn.identity.GetComponent<PlayerHealth>();
            // The host's connection is named by the local persona; any other is named by finding
            // it among the values in friends.
            string whose = conn == NetworkServer.localConnection ? SteamFriends.GetPersonaName() : friends.First(f => f.Value == conn).Key;
            // Without a PlayerHealth the object is still the lobby player.
            Console.WriteLine($"player: {whose}, at {conn.identity.transform.position}, {(health == null ? "in the lobby" : "HP " + health.Player_HP)}");
        }
        if (PlayerCamera.inst != null)
            Console.WriteLine($"local player: dead {PlayerDeath.dead}, slot {Weapon.equipped}, yaw {PlayerCamera.inst.transform.eulerAngles.y:F1}, "
                + $"pitch {PlayerCamera.inst.cam.transform.localEulerAngles.x:F1}, velocity {PlayerMovement.inst?.velocity}");
        if (Loadout.inst != null)
            Console.WriteLine("weapons: " + string.Join(", ", Loadout.inst.loadout.Select(w => w.GetType().Name + " " + Shown((GameObject)w.GetType().GetFields()
                .First(f => f.Name.EndsWith("ModelReference", StringComparison.OrdinalIgnoreCase)).GetValue(w)))));
        Console.WriteLine($"network: server {NetworkServer.active}, client {NetworkClient.active}, address {NetworkManagerDM.inst.networkAddress}");
        // The explosion template has no component of its own, so explosions are counted by object
        // name.
        Console.WriteLine($"objects: damage numbers {Object.FindObjectsOfType<DamageNumber>().Length}, rockets {Object.FindObjectsOfType<Rocket>().Length}, "
            + $"trails {Object.FindObjectsOfType<TrailRenderer>().Length}, explosions {Object.FindObjectsOfType<Transform>().Count(t => t.name == "explosion")}");
    }
}
