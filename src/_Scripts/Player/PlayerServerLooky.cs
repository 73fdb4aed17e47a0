/*
 * Mirrors the local player's visible state to other clients. The owning client calls a command,
 * the server relays it as a client RPC, and every client except the owner applies it, so the
 * owner's own view is left alone. Slots 0 to 2 each show exactly one of the three weapon objects.
 */
using Mirror;
using UnityEngine;

public class PlayerServerLooky : NetworkBehaviour
{
    public GameObject model;
    public GameObject weapon1;
    public GameObject weapon2;
    public GameObject weapon3;

    [Command]
    public void SetModelActive(bool active)
    {
        RPC_SetModelActive(active);
    }

    [ClientRpc]
    public void RPC_SetModelActive(bool active)
    {
        if(!hasAuthority) model.SetActive(active);
    }

    [Command]
    public void WeaponHeld(int slot)
    {
        RPC_WeaponHeld(slot);
    }

    [ClientRpc]
    public void RPC_WeaponHeld(int slot)
    {
        if (hasAuthority) return;
        switch (slot)
        {
            case 0:
                weapon1.SetActive(true);
                weapon2.SetActive(false);
                weapon3.SetActive(false);
                break;
            case 1:
                weapon1.SetActive(false);
                weapon2.SetActive(true);
                weapon3.SetActive(false);
                break;
            case 2:
                weapon1.SetActive(false);
                weapon2.SetActive(false);
                weapon3.SetActive(true);
                break;
            // Any other slot leaves all three weapon objects as they were.
            default: break;
        }
    }
}
