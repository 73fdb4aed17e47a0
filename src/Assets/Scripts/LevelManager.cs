/*
 * The latest awake instance becomes inst; its RPC turns off automatic player creation on clients.
 */
using UnityEngine;
using Mirror;


public class LevelManager : NetworkBehaviour
{
    public static LevelManager inst;

    void Awake()
    {
        inst = this;
    }
    
    [ClientRpc]
    public void ChangeLevel(string scene)
    {
        NetworkManagerDM.inst.autoCreatePlayer = false;
    }
}
