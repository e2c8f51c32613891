// Stand-in for the Unity engine (UnityEngine): objects, components, transforms, vectors, and Scene,
// the frame loop that runs Start, Update, coroutines and the game's physics at a fixed step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    string objectName;
    internal bool destroyed, keep;
    public virtual string name { get => objectName; set => objectName = value; }
    internal virtual bool Dead => destroyed;
    public static implicit operator bool(Object o) => o is not null && !o.Dead;
    public static bool operator ==(Object a, Object b) => a ? b && ReferenceEquals(a, b) : !b;
    public static bool operator !=(Object a, Object b) => !(a == b);
    /// <summary>
    /// Marks only the object passed. A component marked here does not keep its GameObject through
    /// Scene.Reset, unlike Unity, which keeps the component's whole hierarchy.
    /// </summary>
    public static void DontDestroyOnLoad(Object o) => o.keep = true;

    public static T Instantiate<T>(T original, Transform parent = null) where T : Object
    {
        var map = new Dictionary<object, object>();
        if (original is not GameObject o) return (T)Copy(original, map, true);
        var clone = CloneTree(o, parent, map);
        foreach (var (from, to) in map.Where(p => p.Key is Component).ToList()) CopyFields(from, to, map);
        clone.active = o.active || o.fake;
        return clone as T;
    }
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        var clone = Instantiate(original);
        (clone as GameObject).transform.position = position;
        return clone;
    }
    /// <summary>
    /// Takes the object out at once, unlike Unity, which delays destruction until after the current
    /// frame's update loop.
    /// </summary>
    public static void Destroy(Object o)
    {
        if (o is Component c) c.gameObject.components.Remove(c);
        if (o is GameObject g)
        {
            foreach (var child in g.transform.children.ToList()) Destroy(child.gameObject);
            Scene.Objects.Remove(g);
            g.transform.parent?.children.Remove(g.transform);
        }
        o.destroyed = true;
    }
    /// <summary>
    /// Returns a List, where Unity returns an array.
    /// </summary>
    public static List<T> FindObjectsOfType<T>() => Scene.Objects.Where(o => o && o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();

    static GameObject CloneTree(GameObject o, Transform parent, Dictionary<object, object> map)
    {
        var clone = new GameObject(o.name) { active = o.active };
        map[o] = clone;
        clone.transform.p = parent;
        parent?.children.Add(clone.transform);
        clone.transform.localPosition = o.transform.localPosition;
        foreach (var c in o.components)
        {
            var n = (Component)Activator.CreateInstance(c.GetType(), true);
            n.gameObject = clone;
            clone.components.Add(n);
            map[c] = n;
        }
        foreach (var child in o.transform.children) CloneTree(child.gameObject, clone.transform, map);
        return clone;
    }
    // As Unity's serializer: references inside the cloned tree are remapped, [Serializable]
    // classes and lists get copies of their own, delegates are not carried over.
    static object Copy(object v, Dictionary<object, object> map, bool deep = false)
    {
        var t = v?.GetType();
        if (v is null or Delegate) return null;
        if (!deep && (v is Object || t.IsValueType || (t.Attributes & TypeAttributes.Serializable) == 0)) return map.GetValueOrDefault(v, v);
        if (v is not IList list) return t.Assembly == typeof(object).Assembly ? v : CopyFields(v, Activator.CreateInstance(t, true), map);
        var copy = (IList)Activator.CreateInstance(t);
        foreach (var x in list) copy.Add(Copy(x, map));
        return copy;
    }
    static object CopyFields(object from, object to, Dictionary<object, object> map)
    {
        for (var t = from.GetType(); t != typeof(Component) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (t != typeof(Object) || f.Name == nameof(objectName)) f.SetValue(to, Copy(f.GetValue(from), map));
        return to;
    }
}

public sealed class GameObject : Object
{
    public readonly Transform transform;
    internal List<Component> components = new();
    internal bool active = true, fake;
    public GameObject(string name = "GameObject")
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        Scene.Objects.Add(this);
    }
    public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    /// <summary>
    /// Only sets the flag. Unity would also call OnEnable or OnDisable on the object's behaviours.
    /// </summary>
    public void SetActive(bool value) => active = value;
    public T AddComponent<T>() where T : Component
    {
        // No Awake or OnEnable runs here, unlike Unity's AddComponent, which calls them before
        // returning.
        var c = (T)Activator.CreateInstance(typeof(T), true);
        c.gameObject = this;
        // Unity's serializer fills a null public field of a [Serializable] class.
        foreach (var f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            if (f.GetValue(c) == null && (f.FieldType.Attributes & TypeAttributes.Serializable) != 0 && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
                f.SetValue(c, Activator.CreateInstance(f.FieldType));
        components.Add(c);
        return c;
    }
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? (transform.parent == null ? default : transform.parent.gameObject.GetComponentInParent<T>());
    /// <summary>
    /// Also searches inactive children, unlike Unity, which by default returns only components on
    /// active GameObjects.
    /// </summary>
    public T GetComponentInChildren<T>() where T : class => GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    internal override bool Dead => destroyed || gameObject.destroyed;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public sealed class Transform : Component
{
    internal Transform p;
    internal List<Transform> children = new();
    public Vector3 localPosition;
    public Vector3 position
    {
        // Adds the parents' offsets only, where Unity also applies the parents' rotation and
        // scale.
        get => p == null ? localPosition : p.position + localPosition;
        set => localPosition = p == null ? value : value - p.position;
    }
    public Transform parent
    {
        get => p;
        set { var world = position; p?.children.Remove(this); p = value; value?.children.Add(this); position = world; }
    }
}

public class MonoBehaviour : Component
{
    internal bool started;
    /// <summary>
    /// Returns nothing, and the routine keeps running after the behaviour is destroyed or its
    /// GameObject deactivated. Unity returns a Coroutine and stops it in those cases.
    /// </summary>
    public void StartCoroutine(IEnumerator routine) => Scene.Run(routine);
}

[Serializable]
public class Renderer { public bool enabled = true; }

public class AssetBundle
{
    static readonly Dictionary<string, Object> assets = new();
    /// <summary>
    /// A missing name gives a new empty asset of that name, kept across scene resets, unlike Unity,
    /// which returns null.
    /// </summary>
    public T LoadAsset<T>(string name) where T : Object, new() => (T)(assets.TryGetValue(name, out var a) ? a : assets[name] = new T { name = name, keep = true });
}

public class WaitForSeconds
{
    public readonly float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

/// <summary>The frame loop: a fixed step of BraveTime.DeltaTime, and the scene's reset.</summary>
public static class Scene
{
    public static float Time;
    internal static List<GameObject> Objects = new();
    internal static List<(IEnumerator routine, float until)> Routines = new List<(IEnumerator, float)>();
    static readonly Dictionary<(Type, string), MethodInfo> messages = new();

    public static void Step()
    {
        foreach (var b in Object.FindObjectsOfType<MonoBehaviour>().Where(b => !b.started)) { b.started = true; Send(b, "Start"); }
        foreach (var b in Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.started && b)) Send(b, "Update");
        var due = Routines.Where(r => r.until <= Time).ToList();
        Routines.RemoveAll(due.Contains);
        foreach (var (routine, _) in due) Run(routine);
        try
        {
            PhysicsEngine.Step();
            DeadlyDeadlyGoopManager.Step();
        }
        catch (Exception e) { Console.WriteLine(e); }
        Time += BraveTime.DeltaTime;
    }
    // Runs a coroutine to its next yield: a WaitForSeconds waits its time, anything else a frame.
    internal static void Run(IEnumerator routine)
    {
        try
        {
            if (routine.MoveNext()) Routines.Add((routine, Time + (routine.Current is WaitForSeconds w ? w.seconds : BraveTime.DeltaTime / 2)));
        }
        catch (Exception e) { Console.WriteLine(e); }
    }
    static void Send(MonoBehaviour b, string message)
    {
        var key = (b.GetType(), message);
        var m = messages.TryGetValue(key, out var found) ? found : messages[key] = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
        try { m?.Invoke(b, null); }
        catch (TargetInvocationException e) { Console.WriteLine(e.InnerException); }
    }
    /// <summary>Clears the scene as a scene load does, keeping DontDestroyOnLoad and fake prefabs.</summary>
    public static void Reset()
    {
        foreach (var o in Objects.Where(o => !Kept(o)).ToList()) Object.Destroy(o);
        Routines.Clear();
        DeadlyDeadlyGoopManager.Managers.Clear();
        PhysicsEngine.Walls.Clear();
        GameManager.Instance.PrimaryPlayer = GameManager.Instance.SecondaryPlayer = null;
        GameManager.Instance.SynergyManager.synergies.Clear();
        AkSoundEngine.Posted.Clear();
        SpawnManager.Spawned = 0;
    }
    static bool Kept(GameObject o) => o.keep || o.fake || o.transform.parent != null && Kept(o.transform.parent.gameObject);
}

public record struct Vector2(float x, float y)
{
    public static Vector2 zero => default;
    public static Vector2 one => new Vector2(1, 1);
    public float magnitude => MathF.Sqrt(x * x + y * y);
    public Vector2 normalized => magnitude > 1e-5f ? this / magnitude : zero;
    public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public override string ToString() => $"({x:0.##}, {y:0.##})";
}

public record struct Vector3(float x, float y, float z)
{
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
}

/// <summary>Plain stand-in: keeps the Euler angles it was made from.</summary>
public struct Quaternion
{
    public Vector3 eulerAngles;
    public static Quaternion identity => default;
    public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };
}

public record struct Color(float r, float g, float b, float a = 1)
{
    public static Color HSVToRGB(float h, float s, float v)
    {
        float f(float n) { var k = (n + h * 6) % 6; return v - v * s * Math.Clamp(Math.Min(k, 4 - k), 0, 1); }
        return new Color(f(5), f(3), f(1));
    }
}

public record struct Color32(byte r, byte g, byte b, byte a)
{
    public override string ToString() => $"({r},{g},{b})";
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    public static float Min(float a, float b) => Math.Min(a, b);
    public static float Max(float a, float b) => Math.Max(a, b);
}

public static class Random
{
    static readonly System.Random random = new();
    /// <summary>
    /// Never returns max, unlike Unity's float Range, which includes max.
    /// </summary>
    public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
}
