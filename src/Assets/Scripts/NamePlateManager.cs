/*
 * Stacks every registered nameplate downward from anchor each frame and, once all report ready,
 * starts the match and switches the server scene.
 */
using System.Collections.Generic;
using UnityEngine;

public class NamePlateManager : MonoBehaviour
{
    public float space = 2;
    public Vector3 anchor;
    public static List<PlayerInfoDisplay> nameplates = new List<PlayerInfoDisplay>();
    void Awake()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if(nameplates.Count == 0)
            return;
        //use anchor as stack start
        for( int i = 0; i < nameplates.Count; i++)
        {
            // Index 0 sits at anchor; with space 2, the third plate (i = 2) sits 4 units below it.
            nameplates[i].transform.position = anchor - new Vector3(0, space * i);
        }
    }


    public static void CheckReady()
    {
        // An empty list also passes this check.
        foreach(PlayerInfoDisplay info in nameplates)
        {
            if(info.ready == false)
                return;
        }
        GameState.gameInProgress = true;
        // The count is taken before the next line empties the list.
        GameState.numPlayersConnected = NetworkManagerDM.inst.players.Count;
        NetworkManagerDM.inst.players = new List<Mirror.NetworkConnection>();
		NetworkManagerDM.inst.ServerChangeScene("testing area");
        Debug.Log("Changing Level from NamePlateManager");
    }
}
