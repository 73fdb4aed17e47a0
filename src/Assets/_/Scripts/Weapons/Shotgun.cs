/*
 * Fires a spread of hitscan rays from the camera, each aimed through a point on an imaginary plane
 * ahead of it, and deals dmg for every ray that hits through the base DamageCast.
 */
using System.Collections.Generic;
using UnityEngine;

public class Shotgun : Weapon
{
    public GameObject shotgunModelReference;

    [Header("Settings")]
    public float planeDist;
    public int dmg;

    public override float WeaponCooldown { get { return 0.75f; } }

    public override void WeaponNotAuthorized()
    {
        base.WeaponNotAuthorized();
        Destroy(shotgunModelReference);
    }

    public override void EQUIP()
    {
        base.EQUIP();
        shotgunModelReference.SetActive(true);
    }

    public override void UNEQUIP()
    {
        base.UNEQUIP();
        shotgunModelReference.SetActive(false);
    }

    public override void FIRE1() {
        base.FIRE1();

        // Parameters for offsets
        Vector3 camForward = PlayerCamera.inst.cam.transform.forward;
        Vector3 camUp = PlayerCamera.inst.cam.transform.up;
        Vector3 camRight = PlayerCamera.inst.cam.transform.right;

        // Calculate direction list
        List<Vector3> directions = new List<Vector3>();
        // The plane sits planeDist ahead and the ring points lie one unit off centre, so planeDist
        // sets the spread: planeDist 10 gives about 5.7 degrees.
        Vector3 planeCenter = PlayerCamera.inst.cam.transform.position + camForward * planeDist;

        directions.Add(planeCenter);

        float step = 40;
        // Places nine points at 0, 40, ..., 320 degrees on a unit circle in the camera's up/right
        // plane. With the centre that makes ten rays, so a full hit deals ten times dmg.
        for (int i = 0; i < 9; i++) {
            float angle = i * step;
            Vector3 actual = planeCenter + Mathf.Sin(angle * Mathf.Deg2Rad) * camUp + Mathf.Cos(angle * Mathf.Deg2Rad) * camRight;
            directions.Add(actual);
        }

        // Shoot rays
        foreach (Vector3 item in directions) {
            Vector3 dir = (item - PlayerCamera.inst.cam.transform.position).normalized;
            DamageCast(new Ray(PlayerCamera.inst.cam.transform.position, dir), dmg);
        }
    }
}
