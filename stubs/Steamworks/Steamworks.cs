// Stand-in for Steamworks.NET and its SteamManager script: signed in as the local user, with the friends the example
// names; lobbies live in this process, and callbacks come on the main thread in the next frame. Avatars are blank.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Steamworks;

public struct CSteamID
{
    public ulong m_SteamID;
    public CSteamID(ulong id) { m_SteamID = id; }
    public override string ToString() => m_SteamID.ToString();
}

public enum EResult { k_EResultOK = 1 }
public enum ELobbyType { k_ELobbyTypeFriendsOnly = 1 }
public struct LobbyCreated_t { public EResult m_eResult; public ulong m_ulSteamIDLobby; }
public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; }
public struct GameLobbyJoinRequested_t { public CSteamID m_steamIDLobby; }
public struct AvatarImageLoaded_t { public CSteamID m_steamID; public int m_iImage; }

public class Callback<T>
{
    public delegate void DispatchDelegate(T param);
    public static Callback<T> Create(DispatchDelegate func)
    {
        Steam.handlers.Add(func);
        return new Callback<T>();
    }
}

internal static class Steam
{
    internal const ulong FirstUser = 76561197960265728, FirstLobby = 109775240000000000;
    internal const int AvatarSize = 64;
    internal static readonly List<Delegate> handlers = new();
    static readonly List<Action> pending = new();
    internal static readonly List<string> users = new(); // users[0] is the local user
    internal static readonly Dictionary<ulong, (List<CSteamID> members, Dictionary<string, string> data)> lobbies = new();
    internal static readonly HashSet<ulong> avatarsLoaded = new();

    internal static void Reset()
    {
        handlers.Clear();
        pending.Clear();
        lobbies.Clear();
        avatarsLoaded.Clear();
        users.Clear();
        users.Add(Environment.GetEnvironmentVariable("STEAM_NAME") ?? Environment.UserName);
        SteamManager.Initialized = true;
    }

    internal static void Post<T>(T data) => pending.Add(() =>
    {
        foreach (var handler in handlers.OfType<Callback<T>.DispatchDelegate>().ToList())
            try { handler(data); } catch (Exception e) { Console.WriteLine(e); }
    });

    // SteamAPI.RunCallbacks, which SteamManager calls each frame: what was posted before this frame is delivered.
    internal static void RunCallbacks()
    {
        var now = pending.ToList();
        pending.Clear();
        now.ForEach(callback => callback());
    }
}

public static class SteamUser
{
    /// <summary>
    /// A fixed ID for the local user here; Steam returns the signed-in account's own ID.
    /// </summary>
    public static CSteamID GetSteamID() => new CSteamID(Steam.FirstUser);
}

public static class SteamFriends
{
    public static string GetPersonaName() => Steam.users[0];
    public static string GetFriendPersonaName(CSteamID steamIDFriend) => Steam.users.ElementAtOrDefault((int)(steamIDFriend.m_SteamID - Steam.FirstUser)) ?? "[unknown]";

    // An avatar not loaded yet answers -1, and its AvatarImageLoaded_t follows.
    public static int GetLargeFriendAvatar(CSteamID steamIDFriend)
    {
        int image = (int)(steamIDFriend.m_SteamID - Steam.FirstUser) + 1;
        if (Steam.avatarsLoaded.Add(steamIDFriend.m_SteamID))
        {
            Steam.Post(new AvatarImageLoaded_t { m_steamID = steamIDFriend, m_iImage = image });
            return -1;
        }
        return image;
    }

    // Stand-in only: the friend of that name (known from now on), and accepting an invite to a lobby.
    public static CSteamID Friend(string name)
    {
        int index = Steam.users.IndexOf(name, 1);
        if (index < 0) { index = Steam.users.Count; Steam.users.Add(name); }
        return new CSteamID(Steam.FirstUser + (ulong)index);
    }
    public static void AcceptInvite(CSteamID lobby) => Steam.Post(new GameLobbyJoinRequested_t { m_steamIDLobby = lobby });
}

public static class SteamUtils
{
    public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
    {
        // Every image reports 64 by 64 here, valid handle or not; Steam reports the size of the
        // image the handle names.
        pnWidth = pnHeight = Steam.AvatarSize;
        return iImage > 0 && iImage <= Steam.users.Count;
    }
    public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
    {
        if (iImage <= 0 || iImage > Steam.users.Count || nDestBufferSize < Steam.AvatarSize * Steam.AvatarSize * 4) return false;
        Array.Clear(pubDest, 0, Steam.AvatarSize * Steam.AvatarSize * 4);
        return true;
    }
}

public static class SteamMatchmaking
{
    // The local user owns and enters the new lobby.
    public static void CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
    {
        // The lobby type and member cap are ignored and nothing is returned here, where
        // Steamworks.NET returns a call handle and Steam applies both settings to the new lobby.
        var lobby = CreateLobbyAs(SteamUser.GetSteamID());
        Steam.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.m_SteamID });
        Steam.Post(new LobbyEnter_t { m_ulSteamIDLobby = lobby.m_SteamID });
    }
    public static void JoinLobby(CSteamID steamIDLobby)
    {
        Enter(steamIDLobby, SteamUser.GetSteamID());
        Steam.Post(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID });
    }
    public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
    {
        // Any caller may write here and true always comes back; Steam lets only the lobby's owner
        // set lobby data.
        Steam.lobbies[steamIDLobby.m_SteamID].data[pchKey] = pchValue;
        return true;
    }
    public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) =>
        Steam.lobbies.TryGetValue(steamIDLobby.m_SteamID, out var lobby) ? lobby.data.GetValueOrDefault(pchKey, "") : "";
    public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember) => Steam.lobbies[steamIDLobby.m_SteamID].members[iMember];

    // Stand-in only: what a friend's own Steam does, hosting a lobby or entering one.
    public static CSteamID CreateLobbyAs(CSteamID owner)
    {
        var lobby = new CSteamID(Steam.FirstLobby + (ulong)Steam.lobbies.Count);
        Steam.lobbies[lobby.m_SteamID] = (new List<CSteamID>(), new Dictionary<string, string>());
        Enter(lobby, owner);
        return lobby;
    }
    public static void Enter(CSteamID lobby, CSteamID user) => Steam.lobbies[lobby.m_SteamID].members.Add(user);
}
