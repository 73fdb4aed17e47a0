/*
 * Chaingun weapon built on the shared Weapon base. It shows or hides its model on equip and
 * unequip, and removes the model from copies without authority. Each primary fire sends one damage
 * ray from the camera with random spread, and the cooldown override is 0.01 s. Each shot's ray is
 * also stored and drawn as a gizmo.
 */
using System.Collections.Generic;
using UnityEngine;

public class Chaingun : Weapon
{
    [Header("Settings")]
    public float planeDist;
    public int dmg;
    public GameObject chaingunModelReference;
    public override float WeaponCooldown => 0.01f;
    public override void WeaponNotAuthorized()
    {
        base.WeaponNotAuthorized();
        Destroy(chaingunModelReference);
    }
    public override void EQUIP()
    {
        base.EQUIP();



        chaingunModelReference.SetActive(true);
    }
    public override void UNEQUIP()
    {
        base.UNEQUIP();
        chaingunModelReference.SetActive(false);
    }
    public override void FIRE1()
    {
        base.FIRE1();
        Vector3 rayDirection = PlayerCamera.inst.cam.transform.forward;
        Vector3 camUp = PlayerCamera.inst.cam.transform.up;
        Vector3 camRight = PlayerCamera.inst.cam.transform.right;

        Vector3 raycastBeginPoint = PlayerCamera.inst.cam.transform.position + rayDirection * planeDist;
        // For spread, a random point is taken on a disk of radius up to 1 that faces the camera,
        // planeDist ahead of it, and that point sets the ray direction. With planeDist 10, the
        // widest shot is about 5.7 degrees off center. Choosing the radius uniformly places more
        // shots near the center than an even spread over the disk area would.
        float camRad = Random.Range(0, 359.9f);
        float camHeight = Random.Range(0f, 1f);
        Vector3 camCirclePoint = raycastBeginPoint + 
            Mathf.Sin(camRad * Mathf.Deg2Rad) * camUp * camHeight + 
            Mathf.Cos(camRad * Mathf.Deg2Rad) * camRight * camHeight;

        //Debug
        Vector3 direction = (camCirclePoint - PlayerCamera.inst.cam.transform.position).normalized;
        debugRayOrigin.Add(PlayerCamera.inst.cam.transform.position);
        // The debug line runs planeDist along the shot direction rather than ending at the disk
        // point.
        debugRayEnd.Add(PlayerCamera.inst.cam.transform.position + direction * planeDist);

        DamageCast(new Ray(PlayerCamera.inst.cam.transform.position, direction), dmg);
    }
    List<Vector3> debugRayOrigin = new List<Vector3>();
    List<Vector3> debugRayEnd = new List<Vector3>();
    private void OnDrawGizmos()
    {
        if(debugRayOrigin != null && debugRayOrigin.Count > 0)
        {
            for (int i = 0; i < debugRayOrigin.Count; i++)
            {
                Gizmos.DrawLine(debugRayOrigin[i], debugRayEnd[i]);
            }
        }   
    }
}
