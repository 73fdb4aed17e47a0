/*
 * Flies a rocket on the server, sweeping a ray over each frame's step and also reacting to trigger
 * contacts, and explodes it on the first solid hit that is not its owner or after a frame limit.
 * Explode broadcasts the blast, disarms the rocket and destroys it one second later. Each client
 * then scales damage and knockback for its own local player by distance to the blast point.
 */
using UnityEngine;
using Mirror;
using System.Threading.Tasks;
using TMPro;

public class Rocket : NetworkBehaviour
{
    public NetworkConnection Owner;
    public const float rocketSpeed = 50f;
    public const int rocketDmg = 100;

    public const float explosionRange = 5f;
    public const float directRange = 0.75f;
    public const float explosionPush = 25f;

    private Vector3 lastPos;
    /// <summary>
    /// Counts Update calls, not milliseconds; once it passes lifeLimit (10,000 frames) the rocket
    /// explodes.
    /// </summary>
    private int lifetimeMS;
    public bool armed = true;
    private int lifeLimit = 10_000;

    public ParticleSystem ps;
    public GameObject explosion;

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active) { return; }
        if (!armed) { return; }
        lastPos = transform.position;
        transform.position += transform.forward * Time.deltaTime * rocketSpeed;

        // Check to see if rocket will hit anything now
        if (Physics.Raycast(lastPos, (transform.position - lastPos).normalized, out RaycastHit hit, Vector3.Distance(transform.position, lastPos))
            && hit.collider.gameObject != gameObject
            && !hit.collider.isTrigger
            && !hit.collider.Equals(Owner.identity.gameObject.GetComponent<Collider>()))
        {
            // Snaps the rocket back to the hit point so the blast is centred where the ray struck
            // rather than past it.
            transform.position = hit.point;
            Explode();
        }

        lifetimeMS++;
        if (lifetimeMS > lifeLimit) {
            Explode();
        }
    }

    [ServerCallback]
    private void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active) { return; }
        if (!armed) { return; }
        if (other.isTrigger) { return; }
        if (other.Equals(Owner.identity.gameObject.GetComponent<Collider>()))
        {
            return;
        }
        Explode();
    }

    [Command(requiresAuthority = false)]
    public async void Explode()
    {
        RPC_HitByExplosion(transform.position);
        // Clearing armed stops Update and OnTriggerEnter from starting another explosion during
        // the one second before the object is destroyed.
        armed = false;
        await Task.Delay(1000);
        NetworkServer.Destroy(gameObject);
    }

    [ClientRpc]
    private void RPC_HitByExplosion(Vector3 explosion_position)
    {
        ps.transform.parent = null;
        ps.Stop();
        // Hide rocket mesh
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
        Instantiate(explosion, ps.transform.position, Quaternion.identity);

        GameObject localPlayer = PlayerCamera.inst.gameObject;
        float distToPlayer = Vector3.Distance(localPlayer.transform.position, explosion_position);

        if (distToPlayer < explosionRange)
        {
            // The launcher gives authority to the shooter's connection, so the shooter takes no
            // damage but still gets the push below.
            if (!hasAuthority) {

                if (distToPlayer < directRange)
                {
                    localPlayer.GetComponent<PlayerHealth>().DAMAGE(rocketDmg);
                    PlayerSoundManager.inst.RPC_Hitsound(Owner, rocketDmg);
                    Debug.Log("DIRECT!");
                } else {
                    // Damage falls off linearly: at 2.5 units it is 100 * (1 - 2.5/5) = 50, and at
                    // 5 units it reaches 0.
                    int damage = (int)(rocketDmg * (1.0f - (distToPlayer / explosionRange)));
                    localPlayer.GetComponent<PlayerHealth>().DAMAGE(damage);
                    PlayerSoundManager.inst.RPC_Hitsound(Owner, damage);
                    Debug.Log(damage);
                }
            }
            
            Vector3 forceDirection = localPlayer.transform.position - explosion_position;
            // Knockback also falls off linearly and is halved on the ground: at 2.5 units
            // grounded, 25 * 0.5 * 0.5 = 6.25 velocity is added.
            float groundedMulti = PlayerMovement.inst.grounded ? 0.5f : 1;
            PlayerMovement.inst.velocity += forceDirection.normalized * explosionPush * (1 - (forceDirection.magnitude / explosionRange)) * groundedMulti;
        }
    }
}
