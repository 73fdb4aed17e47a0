/*
 * Manages the owning player's three weapon slots. Number keys request a slot, and a switch waits
 * for the current weapon's cooldown before unequipping it and equipping the new one. It then tells
 * the server which slot is held so other clients show that weapon.
 */
using Mirror;
using System.Threading.Tasks;
using UnityEngine;

public class Loadout : NetworkBehaviour
{
    public static Loadout inst;
    public Weapon[] loadout = new Weapon[3];
    public static bool canFire = true;
    public PlayerServerLooky psl;
    int bufferNum = 0;

    private async void Start()
    { 
        await Task.Delay(100);
        if (!hasAuthority) { Destroy(this); return; }
        else inst = this; 
        // Each weapon is given its slot index. Switching to slot 1 and then to slot 0 lets the
        // second call run the full equip even when slot 0 is already recorded as equipped.
        for (int i = 0; i < loadout.Length; i++) { loadout[i].weaponSlot = i; }
        SwitchWeapon(1);
        SwitchWeapon(0); 
    }

    void Update()
    {
        if (GameState.GamePaused || PlayerDeath.dead) return;
        if (Input.GetButtonDown("One"))
        {
            SwitchWeapon(0);
        }
        else if (Input.GetButtonDown("Two"))
        {
            SwitchWeapon(1);
        }
        else if (Input.GetButtonDown("Three"))
        {
            SwitchWeapon(2);
        }
    }

    public async void SwitchWeapon(int nextWeapon)
    {
        if (nextWeapon == Weapon.equipped) return;
        // Each call that passes the same-slot check takes a new ticket. A call still waiting on
        // cooldown quits once a newer call has taken a ticket, so only the latest request
        // finishes. The cooldown is checked every 100 ms.
        bufferNum++;
        int funcId = bufferNum;
        if (loadout[Weapon.equipped].cooldown > 0f) 
        {
            while (loadout[Weapon.equipped].cooldown > 0f)
            {
                if(funcId != bufferNum) { return; }
                await Task.Delay(100);
            }
        }
        loadout[Weapon.equipped].UNEQUIP();
        loadout[nextWeapon].EQUIP();
        Weapon.equipped = nextWeapon;
        psl.WeaponHeld(Weapon.equipped);
    }
}
