/*
 * Shows or hides the launcher model on equip and, on fire, asks the server to spawn a rocket at
 * the local camera's position and rotation.
 */
using UnityEngine;
using Mirror;

public class RocketLauncher : Weapon
{
    public GameObject rocketLauncherModelReference;

    public GameObject rocketPrefab;

    public override float WeaponCooldown { get { return 0.5f; } }

    public override void WeaponNotAuthorized()
    {
        base.WeaponNotAuthorized();
        Destroy(rocketLauncherModelReference);
    }

    public override void EQUIP()
    {
        base.EQUIP();
        rocketLauncherModelReference.SetActive(true);
    }

    public override void UNEQUIP()
    {
        base.UNEQUIP();
        rocketLauncherModelReference.SetActive(false);
    }

    public override void FIRE1()
    {
        base.FIRE1();

        CMD_RocketSpawn(PlayerCamera.inst.gameObject.transform.position, Quaternion.Euler(PlayerCamera.inst.cam.transform.eulerAngles));
    }

    [Command] private void CMD_RocketSpawn(Vector3 playerPos, Quaternion orien, NetworkConnectionToClient conn = null)
    {
        GameObject go = Instantiate(rocketPrefab, playerPos, orien);
        // Mirror fills conn with the sender's connection, which becomes the rocket's Owner (whose
        // collider it ignores) and, through Spawn, its authority holder.
        go.GetComponent<Rocket>().Owner = conn;

        NetworkServer.Spawn(go, conn);
    }
}
