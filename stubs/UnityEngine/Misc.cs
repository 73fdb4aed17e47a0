// Stand-in for the rest of the Unity engine that src/ touches: input, time, logging, cursor, inspector attributes,
// textures, audio (the device: it prints what it plays), particles and trails.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public static class Input
{
    static readonly Dictionary<string, float> axes = new();
    static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>();
    public static Vector3 mousePosition;

    public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
    public static bool GetButtonDown(string buttonName) => down.Contains(buttonName);
    public static bool GetMouseButton(int button) => held.Contains("mouse");
    public static bool GetMouseButtonDown(int button) => down.Contains("mouse");

    // The driver's side: what the player's hands do. The mouse button is the button "mouse".
    public static void SetAxis(string axisName, float value) => axes[axisName] = value;
    public static void Hold(string button) { if (held.Add(button)) down.Add(button); }
    public static void Release(string button) => held.Remove(button);
    internal static void EndFrame() => down.Clear();
    internal static void Reset()
    {
        axes.Clear();
        held.Clear();
        mousePosition = new Vector3(320, 240);
    }
}

public static class Time
{
    public static float deltaTime => 1f / 60;
    public static float unscaledDeltaTime => deltaTime;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogError(object message) => Console.WriteLine("Error: " + message);
}

public enum CursorLockMode { None, Locked }
public static class Cursor
{
    public static CursorLockMode lockState;
    public static bool visible = true;
}

// Editor drawing: there is no editor here.
public static class Gizmos
{
    public static void DrawLine(Vector3 from, Vector3 to) { }
}

public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
public class SerializeField : Attribute { }
public class HideInInspector : Attribute { }

public enum TextureFormat { RGBA32 }
public class Texture2D : Object
{
    public readonly int width, height;
    public byte[] pixels;
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { this.width = width; this.height = height; }
    public void LoadRawTextureData(byte[] data) => pixels = (byte[])data.Clone();
    public void Apply() { }
}

public class AudioClip : Object { }
public class AudioSource : Component
{
    public float volume = 1, pitch = 1;
    public void PlayOneShot(AudioClip clip) => Console.WriteLine(FormattableString.Invariant($"[audio] {clip.name} pitch {pitch:F2} volume {volume:F2}"));
}

// Particles are drawn, and nothing is drawn here.
public class ParticleSystem : Component
{
    public void Stop() { }
}

public class TrailRenderer : Component
{
    public float time = 0.1f;
}
