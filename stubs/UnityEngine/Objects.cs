// Part of the engine stand-in (a plain replacement of the engine for the project's scripts).
// Objects, game objects, components and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public partial class Object
{
    /// <summary>
    /// Models Unity's object layer with few members: every game object is registered with Engine on
    /// creation and owns a component list that starts with its transform, each attached component
    /// is reported to Engine, and transforms work out world position, rotation and scale through
    /// their parents on every read.
    /// </summary>
    internal bool destroyed;
    string m_Name = "";
    public virtual string name { get => m_Name; set => m_Name = value; }
    /// <summary>False for null and for a destroyed object, as in the engine.</summary>
    public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
    public static bool operator ==(Object a, Object b) { bool x = a, y = b; return x || y ? ReferenceEquals(a, b) : true; }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object o) => o is Object b ? this == b : o == null && !this;
    public override int GetHashCode() => base.GetHashCode();
    /// <summary>Removes the object at the end of the frame.</summary>
    public static void Destroy(Object obj) => Engine.Destroy(obj);
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed partial class RequireComponent : Attribute
{
    public Type m_Type0;
    /// <summary>
    /// Only the one-type constructor exists; Unity's RequireComponent also takes two or three
    /// types.
    /// </summary>
    public RequireComponent(Type type) { m_Type0 = type; }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed partial class SerializeField : Attribute { }

public sealed partial class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    public GameObject() : this("New Game Object") { }
    public GameObject(string name)
    {
        this.name = name;
        Engine.objects.Add(this);
        transform = (Transform)Attach(new Transform());
    }
    public Transform transform { get; }
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type)
    {
        foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
        return Attach((Component)Activator.CreateInstance(type, true));
    }
    Component Attach(Component c) { c.gameObject = this; components.Add(c); Engine.Added(c); return c; }
    public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
    public Component GetComponent(Type type) => components.Find(c => !c.destroyed && type.IsInstanceOfType(c));
    public Renderer renderer => GetComponent<Renderer>();
    public AudioSource audio => GetComponent<AudioSource>();
    public Animation animation => GetComponent<Animation>();
    public Rigidbody rigidbody => GetComponent<Rigidbody>();
    public Collider collider => GetComponent<Collider>();
}

public partial class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    public Component GetComponent(Type type) => gameObject.GetComponent(type);
    public Renderer renderer => gameObject.renderer;
    public AudioSource audio => gameObject.audio;
    public Animation animation => gameObject.animation;
    public Rigidbody rigidbody => gameObject.rigidbody;
    public Collider collider => gameObject.collider;
}

public partial class Behaviour : Component
{
    public bool enabled { get; set; } = true;
}

public partial class MonoBehaviour : Behaviour
{
    internal bool awoken, started;
    public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
}

public partial class YieldInstruction { }

public sealed partial class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public sealed partial class Coroutine : YieldInstruction
{
    internal MonoBehaviour owner;
    internal IEnumerator routine;
    internal double wake;
    internal int frame;
    internal bool done;
}

/// <summary>Local pose relative to the parent; world pose worked out through the parents.</summary>
public sealed partial class Transform : Component
{
    Transform m_Parent;
    internal readonly List<Transform> children = new List<Transform>();
    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    /// <summary>Setting it keeps the world pose, as the engine's property does.</summary>
    public Transform parent
    {
        get => m_Parent;
        set
        {
            if (ReferenceEquals(value, m_Parent)) return;
            Vector3 p = position, s = lossyScale; Quaternion r = rotation;
            m_Parent?.children.Remove(this);
            m_Parent = value;
            value?.children.Add(this);
            position = p; rotation = r;
            localScale = value ? Div(s, value.lossyScale) : s;
        }
    }
    public Vector3 position
    {
        get => m_Parent ? m_Parent.TransformPoint(localPosition) : localPosition;
        set => localPosition = m_Parent ? m_Parent.InverseTransformPoint(value) : value;
    }
    public Quaternion rotation
    {
        get => m_Parent ? m_Parent.rotation * localRotation : localRotation;
        set => localRotation = m_Parent ? Quaternion.Inverse(m_Parent.rotation) * value : value;
    }
    /// <summary>
    /// Multiplies scales axis by axis and ignores rotation, so for a rotated child of a
    /// non-uniformly scaled parent it can differ from Unity's, which reads the scale off the world
    /// matrix.
    /// </summary>
    public Vector3 lossyScale => m_Parent ? Vector3.Scale(m_Parent.lossyScale, localScale) : localScale;
    public Vector3 TransformPoint(Vector3 p)
    {
        p = localPosition + localRotation * Vector3.Scale(localScale, p);
        return m_Parent ? m_Parent.TransformPoint(p) : p;
    }
    public Vector3 InverseTransformPoint(Vector3 p)
    {
        if (m_Parent) p = m_Parent.InverseTransformPoint(p);
        return Div(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
    }
    public int GetChildCount() => children.Count;
    public Transform GetChild(int index) => children[index];
    static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
}
