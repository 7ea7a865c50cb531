// A plain stand-in for the Unity engine (UnityEngine): it is not Unity. It holds only what the game's
// scripts, the example and the tests call, and renders nothing. Engine.Step is the part of Unity's
// player loop that these scripts rely on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;

    internal virtual bool Destroyed => false;

    // >>>> As in Unity: a destroyed object is false and == null
    public static implicit operator bool(Object o) => o is not null && !o.Destroyed;
    public static bool operator ==(Object a, Object b) => !a && !b || ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    // >>>> Copies the prefab with its children and components; references inside it point at the copy
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        var copies = new Dictionary<Object, Object>();
        foreach (var g in original.Tree())
        {
            // Only fields that hold a UnityEngine.Object are pointed at the copy; other reference
            // fields, such as arrays and lists, stay shared with the prefab, whereas Unity gives
            // the copy its own serialized arrays and lists.
            var copy = (GameObject)g.MemberwiseClone();
            copies[g] = copy;
            copy.components = new List<Component>();
            foreach (var c in g.components)
                copy.components.Add((Component)(copies[c] = (Component)c.MemberwiseClone()));
        }

        foreach (var copy in copies.Values)
        {
            foreach (var field in copy.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (field.GetValue(copy) is Object value && copies.TryGetValue(value, out var inCopy))
                    field.SetValue(copy, inCopy);

            if (copy is Transform t)
                t.children = t.children.Select(c => (Transform)copies[c]).ToList();

            if (copy is GameObject g)
                Engine.scene.Add(g);
        }

        var root = (GameObject)copies[original];
        root.transform.position = position;
        return root;
    }

    public static void Destroy(GameObject obj)
    {
        if (obj)
            Engine.doomed.Add(obj);
    }

    public static T FindObjectOfType<T>() => Engine.Active<T>().FirstOrDefault();
}

public class GameObject : Object
{
    public string tag = "Untagged";
    public int layer;
    public bool activeSelf = true;
    public Transform transform;
    internal List<Component> components = new List<Component>();
    internal bool destroyed;

    internal override bool Destroyed => destroyed;

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Engine.scene.Add(this);
    }

    public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// This only sets the flag and sends no OnEnable or OnDisable, as Unity would.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component, new()
    {
        // Awake is never sent, neither here nor by Instantiate; Unity calls it when an active
        // component is added or instantiated.
        var component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

    // >>>> The object itself first, then its children
    public T[] GetComponentsInChildren<T>() => Tree().SelectMany(g => g.components.OfType<T>()).ToArray();

    internal IEnumerable<GameObject> Tree() => transform.children.SelectMany(c => c.gameObject.Tree()).Prepend(this);

    public static GameObject Find(string name) => Engine.scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

    public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.scene.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
}

public class Component : Object
{
    public GameObject gameObject;

    internal override bool Destroyed => gameObject.destroyed;

    public Transform transform => gameObject.transform;

    public string tag => gameObject.tag;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
}

public class Transform : Component
{
    public Vector3 localPosition, up, localScale = new Vector3(1, 1, 1);
    internal Transform parentTransform;
    internal List<Transform> children = new List<Transform>();

    // >>>> A child moves with its parent
    public Vector3 position
    {
        // A parent adds only its position; its rotation and scale, which Unity applies to
        // children, are ignored.
        get => parentTransform ? parentTransform.position + localPosition : localPosition;
        set => localPosition = parentTransform ? value - parentTransform.position : value;
    }

    public Transform parent
    {
        get => parentTransform;
        set
        {
            var keep = position;
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
            position = keep;
        }
    }
}

public class MonoBehaviour : Component
{
    internal bool started;

    public void StartCoroutine(IEnumerator routine) => Engine.Resume(this, routine);

    public static void print(object message) => Debug.Log(message);
}

public class WaitForSeconds
{
    public float seconds;

    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public class Rigidbody2D : Component
{
    public Vector2 velocity;
}

public class Collider2D : Component
{
}

public class CircleCollider2D : Collider2D
{
    public float radius = 0.5f;
}

public class SpriteRenderer : Component
{
    public bool flipX;
    public Color color = new Color(1, 1, 1);
    public Sprite sprite;
}

// >>>> A blank placeholder for the game's art
public class Sprite : Object
{
}

// >>>> Plays nothing: it keeps the last state or trigger for the host to read
public class Animator : Component
{
    public string state;

    public void Play(string name) => state = name;

    public void SetTrigger(string name) => state = name;
}

// >>>> Screen units are world units
public class Camera : Component
{
    public static Camera main => FindObjectOfType<Camera>();

    public Vector3 ScreenToWorldPoint(Vector3 position) => position;
}

public struct RaycastHit2D
{
    public Collider2D collider;

    public Transform transform => collider.transform;

    public static implicit operator bool(RaycastHit2D hit) => hit.collider;
}

public static class Physics2D
{
    static IEnumerable<CircleCollider2D> InMask(int layerMask) => Engine.Active<CircleCollider2D>().Where(c => (layerMask >> c.gameObject.layer & 1) == 1);

    static float Distance(Collider2D c, Vector2 point) => Vector3.Distance(c.transform.position, point);

    // >>>> Cast straight into the screen: the collider that holds the point, the one whose centre is nearest
    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
    {
        return new RaycastHit2D { collider = InMask(layerMask).Where(c => Distance(c, origin) <= c.radius).OrderBy(c => Distance(c, origin)).FirstOrDefault() };
    }

    public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) => OverlapCircleAll(point, radius, layerMask).FirstOrDefault();

    public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) => InMask(layerMask).Where(c => Distance(c, point) <= c.radius + radius).ToArray();
}

public static class LayerMask
{
    static string[] layers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", "Placeable", "Towers", "Enemies" };

    public static int GetMask(params string[] names) => names.Sum(n => 1 << NameToLayer(n));

    public static int NameToLayer(string name) => Array.IndexOf(layers, name);
}

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public static Vector2 zero => new Vector2(0, 0);
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 forward => new Vector3(0, 0, 1);

    public Vector3 normalized => Distance(this, zero) < 1e-5f ? zero : this * (1 / Distance(this, zero));

    public static float Distance(Vector3 a, Vector3 b)
    {
        var d = a - b;
        return MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);

    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
}

public struct Quaternion
{
    public static Quaternion identity;
}

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b, float a = 1)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }
}

public static class Mathf
{
    public const float Infinity = float.PositiveInfinity;

    public static float Floor(float f) => MathF.Floor(f);

    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
}

public static class Random
{
    static System.Random random = new System.Random();

    /// <summary>
    /// This is backed by System.Random, so a seed gives a different sequence here than the same
    /// seed gives in Unity.
    /// </summary>
    public static void InitState(int seed) => random = new System.Random(seed);

    public static int Range(int min, int max) => random.Next(min, max);
}

public static class Time
{
    /// <summary>
    /// Time moves only in Engine.Step, by the fixed deltaTime, unlike Unity's measured frame time.
    /// </summary>
    public static float time, deltaTime = 0.02f, fixedDeltaTime = 0.02f;
}

// >>>> The player's log
public static class Debug
{
    public static void Log(object message) => Console.Error.WriteLine(message);
}

// >>>> The host sets the mouse and holds a button (0 left, 1 right) for one frame
public static class Input
{
    public static Vector3 mousePosition;
    public static int button = -1;

    /// <summary>
    /// This is true on every frame the button is held, whereas Unity reports only the frame in
    /// which it went down.
    /// </summary>
    public static bool GetMouseButtonDown(int b) => b == button;

    public static bool GetMouseButton(int b) => b == button;
}

public static class Application
{
    public static bool quitCalled;

    public static void Quit() => quitCalled = true;
}

// >>>> The engine's part, which no script calls
public static class Engine
{
    public static List<GameObject> scene = new List<GameObject>();
    internal static List<GameObject> doomed = new List<GameObject>();
    static List<(MonoBehaviour owner, IEnumerator routine, float at)> routines = new List<(MonoBehaviour, IEnumerator, float)>();
    static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

    public static List<T> Active<T>() => scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToList();

    // >>>> A prefab is not in the scene
    public static GameObject Prefab(GameObject prefab)
    {
        foreach (var g in prefab.Tree())
            scene.Remove(g);
        return prefab;
    }

    public static void Clear()
    {
        scene.ForEach(g => g.destroyed = true);
        scene.Clear();
        doomed.Clear();
        routines.Clear();
        touching.Clear();
    }

    internal static void Resume(MonoBehaviour owner, IEnumerator routine)
    {
        // Any yielded value other than WaitForSeconds resumes on the next Step; a yielded
        // IEnumerator is not run as a nested coroutine, as Unity would run it.
        if (routine.MoveNext())
            routines.Add((owner, routine, Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
    }

    // >>>> Messages go to private methods by name; an exception is logged, as Unity does
    static void Send(MonoBehaviour target, string message, params object[] args)
    {
        try
        {
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, args);
        }
        catch (TargetInvocationException e)
        {
            Debug.Log(e.InnerException);
        }
    }

    public static void Step()
    {
        Time.time += Time.deltaTime;

        var behaviours = Active<MonoBehaviour>();
        foreach (var b in behaviours.Where(b => !b.started))
        {
            b.started = true;
            Send(b, "Start");
        }

        foreach (var b in behaviours.Where(b => b.gameObject.activeInHierarchy))
            Send(b, "Update");

        foreach (var r in routines.Where(r => r.at <= Time.time).ToList())
        {
            routines.Remove(r);
            if (r.owner)
                Resume(r.owner, r.routine);
        }

        // Velocity is applied once per Step with deltaTime and no gravity, unlike a Unity dynamic
        // body, which has a gravity scale of 1 by default.
        foreach (var body in Active<Rigidbody2D>())
            body.transform.position += (Vector3)body.velocity * Time.deltaTime;

        // >>>> Triggers: two colliders that start to overlap, one of them with a Rigidbody2D
        var colliders = Active<CircleCollider2D>();
        // No isTrigger flag is checked and there is no collision response, stay message or exit
        // message, unlike Unity; each overlapping ordered pair sends OnTriggerEnter2D to the
        // scripts of its first collider.
        var now = new HashSet<(Collider2D, Collider2D)>();
        foreach (var a in colliders)
            foreach (var b in colliders)
                if (a != b && (a.GetComponent<Rigidbody2D>() || b.GetComponent<Rigidbody2D>()) && Vector3.Distance(a.transform.position, b.transform.position) <= a.radius + b.radius)
                    now.Add((a, b));

        foreach (var (a, b) in now.Where(pair => !touching.Contains(pair)))
            foreach (var script in a.gameObject.components.OfType<MonoBehaviour>())
                Send(script, "OnTriggerEnter2D", b);
        touching = now;

        foreach (var g in doomed.SelectMany(g => g.Tree()).ToList())
        {
            g.destroyed = true;
            g.transform.parentTransform?.children.Remove(g.transform);
            scene.Remove(g);
        }
        doomed.Clear();
        routines.RemoveAll(r => !r.owner);
    }
}
