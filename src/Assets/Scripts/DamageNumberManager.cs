/*
 * Keeps one static spawner for damage labels: after a 100 ms wait, the owned copy becomes inst and
 * other copies remove this component.
 */
using UnityEngine;
using Mirror;

public class DamageNumberManager : NetworkBehaviour
{
    public static DamageNumberManager inst;
    public DamageNumber prefab;
    async void Awake()
    {
        await System.Threading.Tasks.Task.Delay(100);
        if(base.hasAuthority)
            inst = this;
        else {
            Destroy(this);
        }
    }

    public static void SpawnDamageNumber(Vector3 position, int damage)
    {
        // The label is created locally with Instantiate and is not spawned over the network.
        DamageNumber dm = Instantiate(inst.prefab, position, Quaternion.identity);
        dm.textmesh.text = damage.ToString();
    }
}
