using System;
using UnityEngine;

/// <summary>
/// dotnet run --project example -- SCENE: loads SCENE (ElreRex runs the library's example instead), then runs the commands read from stdin, one a
/// line (see Host), printing each result. At the end of input, or on quit, the application quits.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "ElreRex")
        {
            Console.Write(LibraryExample.Run());
            return 0;
        }
        Engine.SceneBuilder = Scenes.Build;
        if (!Engine.LoadScene(args.Length > 0 ? args[0] : "Menu")) return 1;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            Console.WriteLine(Host.Execute(line));
            if (line.Trim() == "quit") return 0;
        }
        Engine.Quit();
        return 0;
    }
}
