/*
 * Networked hit points: local writes go through the setter, and SET and DAMAGE_PLAYER are server
 * commands that any client may call; the resulting SyncVar change reaches everyone.
 */
using UnityEngine;
using Mirror;

public class PlayerHealth : NetworkBehaviour
{
    [SyncVar, SerializeField] int HP = 200;
    public int Player_HP
    { 
        get{return HP;}
        set{HP = value; SET(value);}
    }

    [Command(requiresAuthority = false)] public void SET(int newHP)
    {
        HP = newHP;
    }


    public void DAMAGE(int dmg)
    {
        DamageNumberManager.SpawnDamageNumber(this.transform.position, dmg);
        DAMAGE_PLAYER(dmg);
    }



    [Command(requiresAuthority = false)] public void DAMAGE_PLAYER(int dmg)
    {
        HP = HP - dmg; //automattically syncs bc networked
    }

    void LateUpdate()
    {
        // Only the owner triggers its own death, and only while dead is false.
        if(HP <= 0 && hasAuthority)
        {
            if(!PlayerDeath.dead)
                PlayerDeath.inst.TriggerDeath();
        }
    }
}
