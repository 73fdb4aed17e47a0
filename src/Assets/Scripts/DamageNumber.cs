/*
 * Turns a damage label to face the player's model camera, moves it by a damped velocity and
 * destroys it after lifetime seconds.
 */
using UnityEngine;
using TMPro;

public class DamageNumber : MonoBehaviour
{
    [Header("settings")]
    public Vector3 velocity = new Vector3(0, 1, 0);
    public float lifetime = 1;
    public float damping = 1; //1 is no damping at all, 0 will be 0 lol
    public TextMeshProUGUI textmesh;

    float timer;
    void Update()
    {
        if(PlayerCamera.inst != null)
            transform.LookAt(PlayerCamera.inst.modelCam.transform.position); //"billboard" effect

        transform.position += velocity * Time.deltaTime;
        // Damping applies per frame, not per second: 0.9 leaves about 0.35 of the speed after ten
        // frames.
        velocity *= damping;

        timer += Time.deltaTime;
        if(timer>lifetime)
            Destroy(this.gameObject); 
    }
}
