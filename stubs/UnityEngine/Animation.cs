// Part of the engine stand-in (a plain replacement of the engine for the project's scripts).
// Named animation states that run their clip's length in game time; nothing is posed.
using System.Collections.Generic;

namespace UnityEngine;

public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

public sealed partial class AnimationClip : Object
{
    public float length;
    public WrapMode wrapMode;
}

public sealed partial class AnimationState
{
    public string name { get; internal set; }
    public AnimationClip clip { get; internal set; }
    public float speed = 1, time;
    /// <summary>True while the state plays.</summary>
    public bool enabled;
    public float length => clip.length;
}

/// <summary>
/// Play stops the other states (one playing does not rewind) and drops the queue; PlayQueued starts
/// its state once nothing plays. A state that does not loop stops after length / speed seconds.
/// </summary>
public sealed partial class Animation : Behaviour
{
    readonly List<AnimationState> states = new List<AnimationState>();
    readonly Queue<AnimationState> queue = new Queue<AnimationState>();
    public AnimationState this[string name] => states.Find(s => s.name == name);
    public bool isPlaying => states.Exists(s => s.enabled);
    public void AddClip(AnimationClip clip, string newName) => states.Add(new AnimationState { name = newName, clip = clip });
    public bool IsPlaying(string name) => this[name]?.enabled == true;
    public bool Play(string name)
    {
        var s = this[name];
        if (s == null) return false;
        queue.Clear();
        foreach (var o in states) if (o != s) { o.enabled = false; o.time = 0; }
        if (!s.enabled) { s.enabled = true; s.time = 0; }
        return true;
    }
    public AnimationState PlayQueued(string name)
    {
        var s = this[name];
        if (s == null) return null;
        queue.Enqueue(s);
        if (!isPlaying) Next();
        return s;
    }
    internal void Advance(float dt)
    {
        foreach (var s in states)
            if (s.enabled && (s.time += dt * s.speed) >= s.length && s.clip.wrapMode != WrapMode.Loop) { s.enabled = false; s.time = 0; }
        if (!isPlaying && queue.Count > 0) Next();
    }
    void Next() { var s = queue.Dequeue(); s.enabled = true; s.time = 0; }
}
