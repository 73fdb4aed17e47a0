/*
 * Weapon that only logs on fire; it spawns its model as a child at the inspector-set local pose
 * and toggles it with the equip state.
 */
using UnityEngine;

public class Test_Gun : Weapon
{
    public GameObject modelPrefab;

    [HideInInspector]
    public GameObject modelReference;

    public Vector3 localPosition;
    public Vector3 eulers;

    public override float WeaponCooldown { get { return 1.0f; } }

    public override void WeaponAwake()
    {
        base.WeaponAwake();

        modelReference = Instantiate(modelPrefab, transform);
        modelReference.transform.localPosition = localPosition;
        modelReference.transform.localEulerAngles = eulers;

        // The model starts hidden, and EQUIP shows it again.
        modelReference.SetActive(false);
    }

    public override void FIRE1()
    {
        base.FIRE1();
        Debug.Log("BAM!");
    }

    public override void EQUIP()
    {
        base.EQUIP();
        modelReference.SetActive(true);
    }

    public override void UNEQUIP()
    {
        base.UNEQUIP();
        modelReference.SetActive(false);
    }
}
