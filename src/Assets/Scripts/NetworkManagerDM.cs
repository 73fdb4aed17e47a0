/*
 * Network manager that tracks connections in players, tags each new player object with a Steam
 * lobby member id, and refuses new connections while a match runs.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using Steamworks;

public class NetworkManagerDM : NetworkManager
{
    public static NetworkManagerDM inst;
    public List<NetworkConnection> players = new List<NetworkConnection>();
    public static List<NetworkConnection> Players { get { return inst.players; } }

    public override void Awake()
    {
        base.Awake();
        inst = this;
    }

    
    public override void OnServerAddPlayer(NetworkConnection conn)
    {
        base.OnServerAddPlayer(conn);
        players.Add(conn);

        // The player just added is already counted in numPlayers, so numPlayers - 1 indexes the
        // lobby member in the same join position; with three players, the third gets index 2.
        CSteamID steamId = SteamMatchmaking.GetLobbyMemberByIndex(SteamLobby.LobbyId, numPlayers - 1);
        
        conn.identity.GetComponent<PlayerInfoDisplay>().SetSteamId(steamId.m_SteamID);
    }

    public override void OnServerDisconnect(NetworkConnection conn)
    {
        base.OnServerDisconnect(conn);
        GameState.numPlayersConnected--;
        players.Remove(conn);
    }

    public override void OnServerConnect(NetworkConnection conn)
    {
        // Mid-match joins are dropped before Mirror handles them.
        if(GameState.gameInProgress)
        {
            conn.Disconnect();
            return;
        }
        base.OnServerConnect(conn);
    }
}
