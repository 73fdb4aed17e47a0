/*
 * Waits until the server's player list reaches the expected player count, then registers the
 * scene's spawn points for respawning. On the server it then replaces each connection's player
 * object with a freshly spawned one.
 */
using Mirror;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class PlayerSpawn : NetworkBehaviour
{
    public GameObject playerPrefab;
    public Transform[] spawns;
    private async void Start()
    {
        while(NetworkManagerDM.Players.Count < GameState.numPlayersConnected)
        {
            await Task.Delay(100);
        }
        PlayerDeath.spawnlocations = new List<Transform>();

        foreach (Transform spawnTransform in spawns)
        {
            PlayerDeath.spawnlocations.Add(spawnTransform);
        }
        if (isServer) ResetPlayers();
    }
    [Server]
    public void ResetPlayers()
    {
        for(int i = 0; i < NetworkManagerDM.Players.Count; i++)
        {

            NetworkServer.RemovePlayerForConnection(NetworkManagerDM.Players[i], true);

            // Players alternate between the first two spawn points: indexes 0, 2 and 4 use
            // spawns[0], and odd indexes use spawns[1].
            GameObject spawnedPlayer = Instantiate(playerPrefab, spawns[i%2].position, Quaternion.Euler(spawns[i%2].localEulerAngles));
            NetworkServer.Spawn(spawnedPlayer);
            NetworkServer.AddPlayerForConnection(NetworkManagerDM.Players[i], spawnedPlayer);
        }
    }
    void Update()
    {

    }
}
