/*
 * Handles the owning player's death. TriggerDeath hides the model and UI cameras and the model,
 * waits two seconds, restores them, sets health to 200, zeroes movement and moves the player to a
 * random spawn point. PlayerCamera and PlayerHealth read the static dead flag to switch to orbit
 * view and to avoid a second trigger.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class PlayerDeath : NetworkBehaviour
{
    public static PlayerDeath inst;
    public static bool dead;
    public static List<Transform> spawnlocations;
    public PlayerServerLooky psl;

    async void Awake()
    {
        await System.Threading.Tasks.Task.Delay(100);
        if(!base.hasAuthority)
            Destroy(this);
        else 
        {
            inst = this;
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public async void TriggerDeath()
    {
        dead = true;
        PlayerCamera.inst.modelCam.gameObject.SetActive(false);
        PlayerCamera.inst.uiCam.gameObject.SetActive(false);
        psl.SetModelActive(false);
        
        await System.Threading.Tasks.Task.Delay(2000);
        
        
        dead = false;
        PlayerCamera.inst.modelCam.gameObject.SetActive(true);
        PlayerCamera.inst.uiCam.gameObject.SetActive(true);
        psl.SetModelActive(true);

        GetComponent<PlayerHealth>().Player_HP = 200;
        PlayerMovement.inst.velocity = new Vector3();
        
        // With no spawn points, the player revives where they died.
        if(spawnlocations.Count > 0)
        {
            int i = Random.Range(0, spawnlocations.Count);
            transform.position = spawnlocations[i].position;
            transform.localEulerAngles = new Vector3(0, spawnlocations[i].localEulerAngles.y, 0);
            PlayerCamera.inst.cam.transform.localEulerAngles = new Vector3();
        }
    }
}
