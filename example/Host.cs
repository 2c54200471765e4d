using System;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// The example's commands, one a line: frames N; tap (a touch held one frame, released the next);
/// click X Y (GUI coordinates from the top left: the mouse pressed one frame, released the next);
/// drag X1 Y1 X2 Y2 N (pressed at 1, moved to 2 over N frames, released there); show (what the
/// last frame drew, the scene, the avatar and the ads); quit.
/// </summary>
public static class Host
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static string Execute(string line)
    {
        var a = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return "";
        try
        {
            switch (a[0])
            {
                case "frames": Engine.Frames(int.Parse(a[1], Inv)); break;
                case "tap":
                    var c = new Vector2(Screen.width / 2f, Screen.height / 2f);
                    Input.SetTouch(true, c); Engine.Frame();
                    Input.SetTouch(false, c); Engine.Frame();
                    break;
                case "click":
                    var p = Point(a, 1);
                    Input.SetMouse(p, true); Engine.Frame();
                    Input.SetMouse(p, false); Engine.Frame();
                    break;
                case "drag":
                    Vector2 from = Point(a, 1), to = Point(a, 3);
                    int n = int.Parse(a[5], Inv);
                    Input.SetMouse(from, true); Engine.Frame();
                    for (int i = 1; i <= n; i++) { Input.SetMouse(Vector2.Lerp(from, to, (float)i / n), true); Engine.Frame(); }
                    Input.SetMouse(to, false); Engine.Frame();
                    break;
                case "show": return Show();
                case "quit": Engine.Quit(); return "quit";
                default: return "unknown command: " + line;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
        {
            return "usage: frames N | tap | click X Y | drag X1 Y1 X2 Y2 N | show | quit";
        }
        return string.Format(Inv, "scene {0}, frame {1}, time {2:0.00}", Engine.LoadedScene, Time.frameCount, Time.time);
    }

    static Vector2 Point(string[] a, int i) => new Vector2(float.Parse(a[i], Inv), float.Parse(a[i + 1], Inv));

    static string Show()
    {
        var s = new StringBuilder();
        s.AppendFormat(Inv, "scene {0}, frame {1}, time {2:0.00}, timeScale {3}\n", Engine.LoadedScene, Time.frameCount, Time.time, Time.timeScale);
        foreach (var d in Engine.Drawn)
        {
            s.AppendFormat(Inv, "{0} ({1:0.#}, {2:0.#}, {3:0.#}, {4:0.#})", d.Kind, d.Rect.x, d.Rect.y, d.Rect.width, d.Rect.height);
            if (d.Kind != "label") s.Append(' ').Append(!d.Texture ? "no-texture" : d.Texture.name.Length > 0 ? d.Texture.name : "unnamed-texture");
            if (d.Text != null) s.Append(" \"").Append(d.Text.Replace("\n", "\\n")).Append('"');
            s.Append('\n');
        }
        var level = Engine.Find<LevelBehaviour>();
        if (level)
        {
            var pos = level.AvatarGameObject.transform.position;
            s.AppendFormat(Inv, "avatar ({0:0.000}, {1:0.000}) {2}", pos.x, pos.y, level.GetAvatar().GetDebugInfo().State);
        }
        else s.Append("avatar none");
        return s.Append(AdMobUnityPlugin.AdsShown ? ", ads shown" : ", ads hidden").ToString();
    }
}
