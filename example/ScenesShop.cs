using System;
using System.IO;
using ElreRex.MobConf;
using ElreRex.MobConf.Gui;
using ElreRex.MobConf.Security;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// The item shop: a camera with GuiEventHandler, GuiRepository and MobConfigBehaviour (project 1,
    /// the shop displayed; network mode when MOBCONF_URL names a server). What the game ships in
    /// Application.dataPath, InitialMob.Conf, is the server stand-in's Config.xml encrypted with the
    /// default key. The button images come from the config (blank placeholders).
    /// </summary>
    static bool BuildShop()
    {
        string xml = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "InitialMob.xml"));
        File.WriteAllBytes(Path.Combine(Application.dataPath, "InitialMob.Conf"), Cryptography.Encrypt(xml));

        var camera = new GameObject("Main Camera");
        camera.AddComponent<Camera>();
        camera.AddComponent<GuiEventHandler>();
        camera.AddComponent<GuiRepository>();
        var shop = camera.AddComponent<MobConfigBehaviour>();
        shop.ProjectId = 1;
        shop.UseNetwork = Environment.GetEnvironmentVariable("MOBCONF_URL") != null;
        shop.DisplayItemShop = true;
        return true;
    }
}
