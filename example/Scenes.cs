using System.Text.RegularExpressions;

/// <summary>
/// The scenes, built in code: only the objects each script looks up, with blank placeholders for
/// textures, fonts and sounds. Build answers Engine.SceneBuilder.
/// </summary>
public static partial class Scenes
{
    public static bool Build(string name)
    {
        var m = Regex.Match(name, @"^Level_(\d+)-(\d+)$");
        if (m.Success) return BuildLevel(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
        switch (name)
        {
            case "Menu": return BuildMenu();
            case "Intro": return BuildIntro();
            case "Shop": return BuildShop();
            default: return false; // "ElreRex", the library's example, is run elsewhere
        }
    }
}
