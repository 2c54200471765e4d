// Part of the engine stand-in (a plain replacement of the engine for the project's scripts).
// Input: the host sets the touch and the mouse; each frame compares them with the frame before.
// A touch is reported while held (Began, then Moved or Stationary); the frame it is released has no touch.
namespace UnityEngine;

public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

public partial struct Touch
{
    public int fingerId;
    public Vector2 position, deltaPosition;
    public TouchPhase phase;
}

public static partial class Input
{
    static bool touchSet, mouseSet, mouseHeld, mouseDown, mouseUp;
    static Vector2 touchPos;
    static Vector3 mouseSetPos;
    static Touch[] current = new Touch[0];

    /// <summary>Host side: a finger held (or not) at a screen point (origin bottom left) from the next frame on.</summary>
    public static void SetTouch(bool held, Vector2 screenPos) { touchSet = held; touchPos = screenPos; }
    /// <summary>Host side: the left button held (or not) at a GUI point (origin top left) from the next frame on.</summary>
    public static void SetMouse(Vector2 guiPos, bool held) { mouseSet = held; mouseSetPos = new Vector3(guiPos.x, Screen.height - guiPos.y, 0); }

    internal static void Latch()
    {
        mouseDown = mouseSet && !mouseHeld; mouseUp = !mouseSet && mouseHeld; mouseHeld = mouseSet;
        mousePosition = mouseSetPos;
        if (!touchSet) current = new Touch[0];
        else
        {
            var was = current.Length > 0 ? current[0].position : touchPos;
            current = new[] { new Touch { position = touchPos, deltaPosition = touchPos - was,
                phase = current.Length == 0 ? TouchPhase.Began : touchPos.x != was.x || touchPos.y != was.y ? TouchPhase.Moved : TouchPhase.Stationary } };
        }
    }
    internal static void Reset() { touchSet = mouseSet = mouseHeld = mouseDown = mouseUp = false; current = new Touch[0]; }

    public static int touchCount => current.Length;
    public static Touch[] touches => (Touch[])current.Clone();
    public static Touch GetTouch(int index) => current[index];
    /// <summary>In screen pixels, origin bottom left.</summary>
    public static Vector3 mousePosition { get; private set; }
    public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
    public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
    public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
    public static bool GetButtonDown(string buttonName) => buttonName == "Fire1" && mouseDown;
}
