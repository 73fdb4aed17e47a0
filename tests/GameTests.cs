using System;
using System.IO;
using System.Linq;
using Mirror;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts a new game through the example's builders and plays it with the example's typed commands.
public abstract class GameTest
{
    protected readonly StringWriter output = new();

    protected GameTest()
    {
        Console.SetOut(output);
        Example.Start();
    }

    protected static void Run(params string[] lines) => Array.ForEach(lines, Example.Command);
    protected static void StartGame() => Run("press mouse", "wait 0.5", "join Alice", "wait 0.5", "press mouse", "ready Alice", "wait 1");
    protected static GameObject Host => NetworkClient.localPlayer.gameObject;
    protected static GameObject Alice => Example.Player("Alice");
    protected static int HP(GameObject player) => player.GetComponent<PlayerHealth>().Player_HP;
    protected static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"{actual}");
}

public class LobbyTests : GameTest
{
    static SteamLobby Lobby => NetworkManagerDM.inst.GetComponent<SteamLobby>();
    static string Name(PlayerInfoDisplay plate) => ((TextMeshProUGUI)Example.Get(plate, "displayNameText")).text;

    [Fact]
    public void ClickingTheHostButtonHostsALobbyWithTheHostsNameplate()
    {
        Run("press mouse", "wait 1");
        Assert.Contains("Lobby Created Successfully", output.ToString());
        Assert.False(Lobby.HostButton.activeSelf);
        Assert.True(Lobby.ReadyButton.activeSelf);
        Assert.Equal(SteamFriends.GetPersonaName() + "'s Lobby", Lobby.LobbyNameText.text);
        var plate = Assert.Single(NamePlateManager.nameplates);
        Assert.Equal(SteamFriends.GetPersonaName(), Name(plate));
        Assert.Equal(64, ((RawImage)Example.Get(plate, "profileImage")).texture.height);
    }

    [Fact]
    public void NoLobbyFromAClickOffTheButtonOrWithoutSteam()
    {
        Run("mouse 10 10", "press mouse", "wait 1");
        Assert.False(NetworkServer.active);

        Example.Start();
        SteamManager.Initialized = false;
        Run("press mouse", "wait 1");
        Assert.Contains("OPEN STEAM", output.ToString());
        Assert.False(NetworkServer.active);
    }

    [Fact]
    public void FriendsWhoJoinAreStackedInJoinOrderAndLeavingRemovesThem()
    {
        Run("press mouse", "wait 0.5", "join Alice", "join Bob", "wait 1");
        Assert.Equal(new[] { SteamFriends.GetPersonaName(), "Alice", "Bob" }, NamePlateManager.nameplates.Select(Name));
        Near(new Vector3(-6, -1, 0), NamePlateManager.nameplates[2].transform.position);

        var bob = Example.Player("Bob");
        Run("leave Bob", "wait 0.5");
        Assert.True(bob == null);
        Assert.Equal(2, NamePlateManager.nameplates.Count);
        Assert.Equal(2, NetworkServer.connections.Count);
    }

    [Fact]
    public void AcceptingAnInviteEntersTheLobbyAndStartsTheClientTowardTheHost()
    {
        Run("invite Carol", "wait 1");
        Assert.Contains("Request to Join Lobby", output.ToString());
        Assert.Equal("Carol's Lobby", Lobby.LobbyNameText.text);
        Assert.Equal(SteamFriends.Friend("Carol").ToString(), NetworkManagerDM.inst.networkAddress);
        Assert.True(NetworkClient.active && !NetworkServer.active);
    }

    [Fact]
    public void AClientThatConnectsWhileAGameIsInProgressIsDisconnected()
    {
        StartGame();
        Run("join Bob", "wait 0.5");
        Assert.Equal(2, NetworkServer.connections.Count);

        Example.Start();
        GameState.gameInProgress = true;
        Run("press mouse", "wait 1");
        Assert.Null(NetworkClient.localPlayer);
        Assert.Empty(NetworkServer.connections);
    }

    [Fact]
    public void TheGameStartsWhenEveryoneIsReadyWithAPlayerAtEachSpawnPoint()
    {
        Run("press mouse", "wait 0.5", "join Alice", "wait 0.5", "press mouse");
        var marker = (GameObject)Example.Get(NamePlateManager.nameplates[0], "readyRenderer");
        Assert.True(marker.activeSelf);
        Run("press mouse");
        Assert.False(marker.activeSelf || GameState.gameInProgress);

        Run("press mouse", "ready Alice", "wait 1");
        Assert.Contains("Changing Level from NamePlateManager", output.ToString());
        Assert.True(SceneManager.activeScene == "testing area" && GameState.gameInProgress);
        Near(new Vector3(0, 1, 0), Host.transform.position);
        Near(new Vector3(0, 1, 10), Alice.transform.position);
        Assert.Equal(200, HP(Alice));
    }
}

public class PlayingTests : GameTest
{
    public PlayingTests() => StartGame();

    static Vector3 Position => Host.transform.position;

    [Fact]
    public void MovingFollowsTheCameraKeepsToTheFloorAndStopsAtTheWall()
    {
        Run("look -90 0", "move 0 1", "wait 0.5");
        Assert.True(Position.x < -3);
        Near(new Vector3(Position.x, 1, 0), Position);
        Run("move 0 0", "wait 1");
        Assert.True(PlayerMovement.inst.velocity.magnitude < 0.1f);
        // With no gizmo drawing, only the last frame's collision rays are kept.
        Assert.Equal(PlayerMovement.inst.numPoints * PlayerMovement.inst.numDivisions, ((System.Collections.Generic.List<Ray>)Example.Get(PlayerMovement.inst, "funnyGizmos")).Count);

        Run("look 180 0", "move 0 1", "wait 1.5");
        Assert.Equal(4.5f, Position.x, 2);
    }

    [Fact]
    public void JumpingRisesUntilGravityOrACeilingStopsIt()
    {
        Run("press Jump", "wait 0.3");
        Assert.True(Position.y > 2.5f);
        Run("wait 1");
        Assert.True(PlayerMovement.inst.grounded);
        Assert.Equal(1, Position.y, 2);

        Example.Box("ceiling", new Vector3(0, 2.8f, 0), new Vector3(4, 0.2f, 4));
        Run("press Jump", "wait 0.3");
        Assert.True(Position.y <= 1.71f);
    }

    [Theory]
    [InlineData(1, "wait 0.05", true)]   // just off the ground: LoonTime still allows the jump
    [InlineData(3, "wait 0.25", true)]   // pressed shortly before landing: JumpTime jumps on landing
    [InlineData(10, "wait 0.25", false)] // pressed high in the air: nothing
    public void JumpInTheAir(int height, string wait, bool jumps)
    {
        Host.transform.position = new Vector3(30, height, 0); // off the floor's edge
        if (height > 1) Example.Box("ground", new Vector3(30, -0.5f, 0), new Vector3(4, 1, 4));
        Run(wait, "press Jump");
        float highest = 0;
        for (int frame = 0; frame < 80; frame++, Engine.Frame())
            highest = Mathf.Max(highest, PlayerMovement.inst.velocity.y);
        Assert.Equal(jumps, highest > 5);
    }

    [Fact]
    public void LookingTurnsThePlayerAndPitchesTheCameraWithinLimits()
    {
        Run("look 30 0", "look 0 20");
        Assert.Equal(30, Host.transform.eulerAngles.y, 1);
        Assert.Equal(340, PlayerCamera.inst.cam.transform.localEulerAngles.x, 1);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Run("look 0 500");
        Assert.Equal(270, PlayerCamera.inst.cam.transform.localEulerAngles.x, 1);
    }

    [Fact]
    public void TwoRocketsKillTheHostWhoOrbitsTheBodyAndRespawnsTwoSecondsLater()
    {
        Run("rocket Alice", "wait 0.5", "rocket Alice", "wait 0.5");
        Assert.True(PlayerDeath.dead && HP(Host) == 0);
        Assert.False(PlayerCamera.inst.modelCam.gameObject.activeSelf || PlayerCamera.inst.uiCam.gameObject.activeSelf);
        Vector3 body = Position;
        Run("move 0 1", "look 30 0", "wait 0.2");
        Near(body, Position);
        Assert.True(Vector3.Distance(PlayerCamera.inst.cam.transform.position, body) > 5);

        Run("move 0 0", "wait 2");
        Assert.False(PlayerDeath.dead);
        Assert.Equal(200, HP(Host));
        Assert.True(PlayerCamera.inst.modelCam.gameObject.activeSelf);
        Assert.Contains(PlayerDeath.spawnlocations, s => Vector3.Distance(s.position, Position) < 0.1f);
        Assert.True(PlayerMovement.inst.velocity.magnitude < 0.1f);
    }

    [Fact]
    public void OnlyTheDamagedPlayerDies()
    {
        Alice.GetComponent<PlayerHealth>().DAMAGE(200);
        Run("wait 0.2");
        Assert.False(PlayerDeath.dead);
    }
}

public class WeaponTests : GameTest
{
    public WeaponTests() => StartGame();

    [Fact]
    public void SwitchingWaitsOutTheCooldownAndOthersSeeTheHeldWeapon()
    {
        var shotgun = Host.GetComponent<Shotgun>();
        Run("state");
        Assert.Contains("slot 0, ", output.ToString());
        Assert.Contains("weapons: Shotgun shown, Chaingun hidden, RocketLauncher hidden", output.ToString());
        Run("look 180 0", "press mouse", "press Two", "wait 0.3");
        Assert.Equal(0, Weapon.equipped);
        Run("wait 0.6");
        Assert.Equal(1, Weapon.equipped);
        Assert.True(Host.GetComponent<Chaingun>().chaingunModelReference.activeSelf);
        Assert.False(shotgun.shotgunModelReference.activeSelf);
        Run("press Two", "press Three", "wait 0.3");
        Assert.Equal(2, Weapon.equipped);

        // Alice's copy on the host shows what she holds, and lost her first-person models; the host's own copy does not change.
        var theirs = Alice.GetComponent<PlayerServerLooky>();
        theirs.RPC_WeaponHeld(1);
        theirs.RPC_SetModelActive(false);
        Assert.Equal(new[] { false, true, false, false }, new[] { theirs.weapon1, theirs.weapon2, theirs.weapon3, theirs.model }.Select(w => w.activeSelf));
        Assert.True(Alice.GetComponent<NetworkIdentity>().NetworkBehaviours.OfType<Shotgun>().Single().shotgunModelReference == null);
        var mine = Host.GetComponent<PlayerServerLooky>();
        mine.RPC_SetModelActive(false);
        Assert.True(mine.model.activeSelf);
    }

    [Fact]
    public void ShotgunAndChaingunHitsDamageOthersWithNumbersSoundAndTrails()
    {
        Run("press mouse", "wait 0.1");
        int damage = 200 - HP(Alice);
        Assert.True(damage > 0 && damage % 10 == 0);
        Assert.NotEmpty(Object.FindObjectsOfType<DamageNumber>());
        Assert.NotEmpty(Object.FindObjectsOfType<TrailRenderer>());
        Assert.Contains(FormattableString.Invariant($"[audio] hit pitch {Mathf.Lerp(1, 0.5f, Mathf.InverseLerp(5, 100, damage)):F2}"), output.ToString());
        Run("wait 1.5");
        Assert.Empty(Object.FindObjectsOfType<DamageNumber>());
        Assert.Empty(Object.FindObjectsOfType<TrailRenderer>());

        Run("press Two", "wait 0.3", "hold mouse", "wait 0.5", "release mouse", "wait 0.1");
        int hp = HP(Alice);
        Assert.InRange(200 - damage - hp, 15, 80); // a random spread: some shots miss
        Assert.Equal(0, hp % 5);
        Run("wait 0.5", "look 180 0", "hold mouse", "wait 0.5");
        Assert.Equal(hp, HP(Alice));
    }

    [Fact]
    public void RocketsExplodeOnHitDamagingOthersLessWithDistanceAndPushingAll()
    {
        Run("press Three", "wait 0.3", "press mouse");
        var rocket = Object.FindObjectsOfType<Rocket>().Single();
        Assert.Same(NetworkServer.localConnection, rocket.Owner);
        Run("wait 0.5");
        Assert.True(!rocket.armed && rocket.ps.transform.parent == null);
        foreach (Transform child in rocket.transform) Assert.False(child.gameObject.activeSelf);
        Near(new Vector3(0, 1, 9.5f), Object.FindObjectsOfType<Transform>().Single(t => t.name == "explosion").position);
        Run("look 0 -90", "wait 0.6", "press mouse", "wait 0.05");
        Assert.True(PlayerMovement.inst.velocity.y > 0); // a rocket jump, unhurt
        Assert.Equal(200, HP(Host));

        Run("wait 1", "rocket Alice", "wait 0.5");
        Assert.Contains("DIRECT!", output.ToString());
        Assert.Equal(100, HP(Host));
        Assert.True(PlayerMovement.inst.velocity.z < 0);
        RocketAtFloor(new Vector3(0, 0, 2)); // it skims the floor, and explodes where its trigger box touches it
        var explosion = Object.FindObjectsOfType<Transform>().Last(t => t.name == "explosion").position;
        int splash = (int)(100 * (1 - Vector3.Distance(explosion, new Vector3(0, 1, 0)) / Rocket.explosionRange));
        Assert.InRange(splash, 1, 99);
        Assert.Equal(100 - splash, HP(Host));
        RocketAtFloor(new Vector3(0, 0, 7)); // out of range
        Assert.Equal(100 - splash, HP(Host));
    }

    static void RocketAtFloor(Vector3 target)
    {
        Host.transform.position = new Vector3(0, 1, 0);
        PlayerMovement.inst.velocity = Vector3.zero;
        Example.Rocket("Alice", target);
        Run("wait 0.5");
    }
}

public class TestGunTests : GameTest
{
    [Fact]
    public void ATestGunInTheLoadoutShowsItsModelWhenEquippedAndSaysBamOnceASecond()
    {
        Run("testgun");
        StartGame();

        var gun = Host.GetComponent<Test_Gun>();
        Assert.False(gun.modelReference.activeSelf);
        Run("press Three", "wait 0.3", "hold mouse", "wait 1.5");
        Assert.True(gun.modelReference.activeSelf);
        Assert.Equal(2, output.ToString().Split("BAM!").Length - 1);
    }
}
