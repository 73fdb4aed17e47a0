/*
 * Base class for owner-side weapon input. Each frame, the copy whose slot matches the static
 * equipped index counts down its swap and fire cooldowns and calls FIRE1 while the left mouse
 * button is held. Subclasses override the hooks, EQUIP/UNEQUIP and FIRE1, and call base to keep
 * the cooldowns working. DamageCast raycasts, applies damage locally and relays a tracer through
 * the server to every client.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using System.Threading.Tasks;

public class Weapon : NetworkBehaviour
{
	public static int equipped = 0;

	public const float globalWeaponSwitchCooldown = 0.15f;

	[HideInInspector]
	public int weaponSlot;

	[HideInInspector]
	public float cooldown;
	[HideInInspector]
	public float swapCooldown;

	public virtual float WeaponCooldown { get { return 0.5f; } }
	
	[Header("Bullet Tracers")]
	public TrailRenderer trail;
	public Transform shootPosition;
	public GameObject impactParticle;

	protected async void Awake() {
		// Authority is checked only after a 100 ms delay. Copies not owned here run
		// WeaponNotAuthorized and drop this component, so only the owner reads input.
		await Task.Delay(100);
		if (!hasAuthority) {
			// Destroy all weapons who do not belong to the local client
			WeaponNotAuthorized();
			Destroy(this);
			return;
		}
		WeaponAwake();
	}

	public virtual void WeaponAwake()
    {

    }

	public virtual void WeaponNotAuthorized()
    {

    }

    protected void Update()
	{
		if (equipped != weaponSlot || GameState.GamePaused || PlayerDeath.dead) {
			return;
		}

		if (swapCooldown > 0) {
			swapCooldown -= Time.deltaTime;
			return;
		}

		// The check is strictly below zero: UNEQUIP's reset to 0 lets the weapon fire one frame
		// after the swap delay ends.
		if (cooldown < 0)
		{
			if (Input.GetMouseButton(0))
			{
				FIRE1();
			}
		}
		else
		{
			cooldown -= Time.deltaTime;
		}
	}

	public virtual void FIRE1()
    {
		cooldown = WeaponCooldown;
	}

	public virtual void EQUIP()
    {
		swapCooldown = globalWeaponSwitchCooldown;
	}

	public virtual void UNEQUIP()
    {
		cooldown = 0;
	}

	protected void DamageCast(Ray ray, int damage)
    {
		if (Physics.Raycast(ray, out RaycastHit hit))
        {
			if (trail != null){
				CMD_Trail(shootPosition.position, hit.point, hit.normal);
			}

			// The shooting client applies damage straight to the hit PlayerHealth, and the
			// gameObject check skips the weapon's own object.
			if (hit.collider.CompareTag("Player") && (hit.collider.gameObject != gameObject))
            {
				hit.collider.GetComponent<PlayerHealth>().DAMAGE(damage);
				PlayerSoundManager.PlayHitSound(damage);
			}
        }
    }

	[Command(requiresAuthority = false)]
	public void CMD_Trail(Vector3 shootpos, Vector3 hitpoint, Vector3 hitnormal)
    {
		RPC_Trail(shootpos, hitpoint, hitnormal);
    }

	[ClientRpc]
	public void RPC_Trail(Vector3 shootpos, Vector3 hitpoint, Vector3 hitnormal) {
		StartCoroutine(SpawnTrail(shootpos, hitpoint, hitnormal));
	}

	private IEnumerator SpawnTrail(Vector3 origin, Vector3 hit, Vector3 hitnormal)
	{
		TrailRenderer t = GameObject.Instantiate(trail, origin, Quaternion.identity);

		while (t.transform.position != hit)
		{
			t.transform.position = Vector3.MoveTowards(t.transform.position, hit, Time.deltaTime * 360);
			yield return null;
		}

		// The tracer moves at 360 units per second and is then kept for the trail's time so its
		// tail fades before removal.
		Destroy(t.gameObject, t.time);
	}
}
