/*
 * Plays at most one pitched hit sound per frame for the owning player. It adds up all damage
 * reported during the frame and plays the sound in LateUpdate.
 */
using Mirror;
using System.Threading.Tasks;
using UnityEngine;

public class PlayerSoundManager : NetworkBehaviour
{
    public static PlayerSoundManager inst;
    public AudioSource source;
    [Header("Volume Control")]
    public static float hitSoundVolume = 0.25f;

    [Header("Hit Sound")]
    public AudioClip hitSound;
    public const int dmgHighMax = 5;
    public const int dmgDeepMax = 100;
    int dmgFrame;

    /// <summary>
    /// After a short delay, copies without authority remove this component, so only the owning
    /// player's instance becomes the static instance.
    /// </summary>
    private async void Awake()
    {
        await Task.Delay(100);
        if (!hasAuthority) Destroy(this);
        else inst = this; 
    }

    private void LateUpdate()
    {
        if (inst == null) return;
        UpdateHitSound();
    }
    public void UpdateHitSound()
    {
        inst.source.volume = hitSoundVolume;
        if (dmgFrame > 0)
        {
            // More damage gives a lower pitch: 5 or less plays at 1, 100 or more at 0.5, and 52
            // maps to about 0.75.
            float pitch = Mathf.Lerp(1, 0.5f, Mathf.InverseLerp(dmgHighMax, dmgDeepMax, dmgFrame));
            inst.source.pitch = pitch;
            inst.source.PlayOneShot(inst.hitSound);
            dmgFrame = 0;
        }
    }
    /// <summary>
    /// Both this and the target RPC add to the same counter, so several hits in one frame produce a
    /// single sound.
    /// </summary>
    public static void PlayHitSound(int dmg) { inst.dmgFrame += dmg; }
    [TargetRpc]
    public void RPC_Hitsound(NetworkConnection conn, int dmg)
    {
        inst.dmgFrame += dmg;
    }
}
