// Stand-in for Steamworks.NET's SteamManager script: whether Steam runs.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    /// True while Steam runs; a test may set it false.
    public static bool Initialized { get; set; } = true;
}
