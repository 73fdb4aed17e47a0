// Stand-in for the Unity engine's object model: Object, GameObject, Component, MonoBehaviour, Transform.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object
{
    public string name;
    internal bool destroyed;

    // A destroyed object equals null, as in Unity.
    public static bool operator ==(Object a, Object b)
    {
        bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
        return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);

    public static void Destroy(Object obj, float t = 0) => Engine.destroys.Add((obj, Engine.time + t));
    public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).kept = true;
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Engine.Clone(original, null, position, rotation);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Clone(original, parent, null, Quaternion.identity);
    public static T[] FindObjectsOfType<T>() where T : Component => Engine.Live<T>().ToArray();
}

public class GameObject : Object
{
    public string tag = "Untagged";
    public bool activeSelf { get; internal set; } = true;
    public Transform transform { get; }
    internal readonly List<Component> components = new();
    internal bool kept;

    public GameObject(string name)
    {
        this.name = name;
        transform = (Transform)Attach(typeof(Transform));
        Engine.objects.Add(this);
    }
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public void SetActive(bool value)
    {
        activeSelf = value;
        Engine.Wake(this);
    }
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T AddComponent<T>() where T : Component
    {
        var component = (T)Attach(typeof(T));
        Engine.Wake(this);
        return component;
    }
    internal Component Attach(System.Type type)
    {
        var component = (Component)System.Activator.CreateInstance(type, true);
        component.gameObject = this;
        // The name is copied once, so renaming the GameObject later leaves its components' names
        // behind, unlike Unity, where a component's name is always its GameObject's.
        component.name = name;
        components.Add(component);
        return component;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public bool CompareTag(string tag) => gameObject.tag == tag;
}

public class MonoBehaviour : Component
{
    internal bool awoken, started;
    /// <summary>
    /// Returns nothing here, where Unity returns a Coroutine handle that can be passed to
    /// StopCoroutine.
    /// </summary>
    public void StartCoroutine(IEnumerator routine)
    {
        if (routine.MoveNext()) Engine.coroutines.Add((this, routine));
    }
}

public class Transform : Component
{
    public Vector3 localPosition, localScale = new Vector3(1, 1, 1);
    public Quaternion localRotation = Quaternion.identity;
    internal Transform parentTransform;
    internal readonly List<Transform> children = new();

    // Setting the parent keeps the world pose.
    public Transform parent
    {
        get => parentTransform;
        // Only position and rotation are kept; localScale stays as it was, so under a scaled
        // parent the world scale changes, unlike Unity, which also adjusts the scale to keep it.
        set
        {
            (Vector3 p, Quaternion r) = (position, rotation);
            Link(value);
            SetPositionAndRotation(p, r);
        }
    }
    internal void Link(Transform value)
    {
        parentTransform?.children.Remove(this);
        parentTransform = value;
        value?.children.Add(this);
    }
    internal Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
    internal static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
        set => localPosition = parent == null ? value : Divide(Quaternion.Inverse(parent.rotation) * (value - parent.position), parent.lossyScale);
    }
    public Quaternion rotation
    {
        get => parent == null ? localRotation : parent.rotation * localRotation;
        set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
    }
    public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
    public Vector3 eulerAngles => rotation.eulerAngles;
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
    {
        this.position = position;
        this.rotation = rotation;
    }
    public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
    public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
}
