/*
 * Drives the item shop end to end. Each test resets the engine, gives the app data paths fresh
 * temporary folders and writes the server's config file, then loads the Shop scene and runs frames
 * and scripted input. It then checks the drawn labels, the log and the encrypted files saved. A
 * single server instance is started once and shared by all tests, so the constructor resets its
 * config path, version and statistics interval before each test. Some tests call the
 * serialisation, requirement and connection classes directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElreRex.MobConf;
using ElreRex.MobConf.Protocol;
using MobConfServer;
using UnityEngine;
using Xunit;

/// <summary>The item shop's jobs M1-M7 through the Shop scene and the frame loop, against the server stand-in.</summary>
public class ShopTests : IDisposable
{
    static readonly MobConfService Server = MobConfService.Start(0, null);
    static readonly string ConfigXml = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Config.xml"));
    /// <summary>
    /// Runs before any test, so every shop built here finds the shared server through MOBCONF_URL.
    /// </summary>
    static ShopTests() { Environment.SetEnvironmentVariable("MOBCONF_URL", Server.Url); }

    public ShopTests()
    {
        // Reset clears the engine state that earlier tests left behind. The fixed 1024x768 screen
        // matters because the click coordinates in the tests assume that layout.
        Engine.Reset();
        Engine.SceneBuilder = Scenes.Build;
        Screen.width = 1024; Screen.height = 768;
        // Each data path gets its own new folder, so no saved file from another test can be read
        // back.
        Application.persistentDataPath = Temp();
        Application.dataPath = Temp();
        Server.ConfigPath = Path.Combine(Temp(), "Config.xml");
        ServerVersion(1);
        // A one-day interval lets statistics be sent once and then not be due again within a test.
        Server.StatisticInterval = TimeSpan.FromDays(1);
    }

    readonly List<string> temps = new List<string>();
    /// <summary>
    /// Each folder gets a unique name and is recorded, so Dispose can delete every one recursively
    /// after the engine is reset.
    /// </summary>
    string Temp() { var d = Path.Combine(Path.GetTempPath(), "shoptest-" + Guid.NewGuid().ToString("N")); Directory.CreateDirectory(d); temps.Add(d); return d; }
    public void Dispose() { Engine.Reset(); foreach (var d in temps) Directory.Delete(d, true); }
    /// <summary>
    /// Only the exact text "&lt;Version&gt;1&lt;/Version&gt;" is replaced. If the config lacks that
    /// text, the version is left as it is.
    /// </summary>
    static void ServerVersion(int v) => File.WriteAllText(Server.ConfigPath, ConfigXml.Replace("<Version>1</Version>", "<Version>" + v + "</Version>"));

    /// <summary>
    /// The options are set after LoadScene and before any frame runs, so the behaviour reads them
    /// during its 30 start-up frames. File.Delete does nothing when the file is absent.
    /// </summary>
    static MobConfigBehaviour Shop(bool network = false, bool display = true, bool initialFile = true, int project = 1)
    {
        Engine.LoadScene("Shop");
        if (!initialFile) File.Delete(Path.Combine(Application.dataPath, "InitialMob.Conf"));
        var shop = Engine.Find<MobConfigBehaviour>();
        shop.ProjectId = project;
        shop.UseNetwork = network;
        shop.DisplayItemShop = display;
        Engine.Frames(30);
        return shop;
    }

    /// <summary>
    /// Commands are separated by ';' and run in order, for example "click 660 70;frames 40".
    /// </summary>
    static void Run(string commands) { foreach (var c in commands.Split(';')) Host.Execute(c); }
    /// <summary>
    /// Keeps the draw order, which the Take(4) check in M1 relies on.
    /// </summary>
    static List<string> Labels() => Engine.Drawn.Where(d => d.Kind == "label").Select(d => d.Text).ToList();
    /// <summary>
    /// Reads and decrypts a file from persistentDataPath with the default key.
    /// </summary>
    static T Saved<T>(string file) => MobSerializeable.DeserializeEncrypted<T>(File.ReadAllBytes(Path.Combine(Application.persistentDataPath, file)));

    [Fact]
    public void M1_FirstStartCreatesAccountsAndListsThem_SecondStartKeepsTheLocalFile()
    {
        // The data folders are fresh, so this is a first start: Coins 100 and Gems 0 must be drawn
        // first and also written to the saved files.
        var shop = Shop(display: false);
        Assert.Equal(new[] { "Coins", "100", "Gems", "0" }, Labels().Take(4));
        Assert.Equal(100, Saved<MobLocal>("MobLocal.Conf").Accounts.Single(a => a.Name == "Coins").Balance);
        Assert.Equal(2, Saved<MobConfig>("Mob.Conf").ItemColletions.Count);

        // The balance of 125 shows after one frame and survives a second load of the scene, so the
        // saved local file wins over the starting balance.
        shop.AddCredits("Coins", 25);
        Engine.Frame();
        Assert.Contains("125", Labels());
        Shop(display: false);
        Assert.Contains("125", Labels());
    }

    [Fact]
    public void M1_FirstStartWithoutInitialMobConfDownloadsIt()
    {
        // Without InitialMob.Conf the config must come from the server for project 1.
        Shop(initialFile: false);
        Assert.Equal(1, Saved<MobConfig>("Mob.Conf").Project);
        Assert.Contains("Coins", Labels());

        // A new data folder means no saved config, and project 7 is unknown to the server, so the
        // shop should log the missing config without throwing.
        Application.persistentDataPath = Temp();
        Shop(initialFile: false, project: 7); // a project the server doesn't have: nothing to download
        Engine.Quit();
        Assert.Contains("MobConf: No config recieved", Engine.Log);
        Assert.DoesNotContain(Engine.Log, l => l.Contains("Exception"));
    }

    [Fact]
    public void M2_ShopSelectsOpensRefusesAnUnmetRequirementAndBuys()
    {
        Shop();
        Assert.Contains(Engine.Drawn, d => d.Kind == "quad");
        Run("click 660 70;frames 40;drag 900 400 300 400 10;frames 30"); // Hats, swipe "Top Hat" open
        Assert.Contains("Requirements: 10 Coins Black Duck ", Labels());
        // The screen height goes back to 768 afterwards so the later clicks hit the same layout.
        Screen.height = 2560;
        Engine.Frame();
        Assert.Equal(256, Engine.Drawn.Single(d => d.Text == "Top Hat").FontSize); // the headline on a tall screen
        Screen.height = 768;
        // Buying without Black Duck logs the error and shows no confirmation.
        Run("click 870 690;frames 5"); // Buy
        Assert.Contains("Requires Black Duck", Engine.Log);
        Assert.DoesNotContain("Are you shure??", Labels());

        Run("click 150 690;frames 40;click 360 70;frames 40;drag 900 400 300 400 10;frames 30"); // Back, Ducks, "Black Duck"
        Run("click 870 690;frames 5");
        Assert.Contains("Are you shure??", Labels());
        Run("click 660 460;frames 40"); // confirm
        Assert.Contains("Black Duck\nUnlocked\nRuns at night", Labels());
        Assert.Contains("Golden Duck\nRequirements: 20 Gems \nShines", Labels());
    }

    [Fact]
    public void M3_NetworkModeRegistersAnInstallationAndSendsStatisticsOnlyWhenDue()
    {
        Shop(network: true);
        // Network mode stores the installation GUID in Mob.Conf, and the server counts one
        // statistics upload. The next update lies about a day ahead, with a margin down to 23
        // hours.
        Guid guid = Saved<MobConfig>("Mob.Conf").InstallationGuid;
        Assert.True(Server.Installations.ContainsKey(guid));
        Assert.Equal(1, Server.Installations[guid].Statistics);
        Assert.True(Saved<MobLocal>("MobLocal.Conf").NextStatisticUpdate > DateTime.Now.AddHours(23));

        Shop(network: true); // not due yet
        Assert.Equal(guid, Saved<MobConfig>("Mob.Conf").InstallationGuid);
        Assert.Equal(1, Server.Installations[guid].Statistics);
        Assert.Equal(1, Saved<MobLocal>("MobLocal.Conf").LevelStarts); // kept until the next statistics
    }

    [Fact]
    public void M3_StatisticsAreSentAgainOnceDue()
    {
        // A negative interval makes the next update already due, so the second start sends again:
        // 2 statistics and 1 level start.
        Server.StatisticInterval = TimeSpan.FromHours(-1);
        Shop(network: true);
        Shop(network: true);
        var installation = Server.Installations[Saved<MobConfig>("Mob.Conf").InstallationGuid];
        Assert.Equal((2, 1), (installation.Statistics, installation.LevelStarts));
    }

    [Theory]
    [InlineData(2, 2)]
    [InlineData(1, 1)]
    [InlineData(0, 1)]
    public void M3_UpdateTakesTheServerConfigOnlyWhenNewer(int serverVersion, int expected)
    {
        // Server version 2 replaces the local version 1, while 1 or 0 keeps it. The installation
        // GUID is set in every case.
        ServerVersion(serverVersion);
        Shop(network: true);
        var saved = Saved<MobConfig>("Mob.Conf");
        Assert.Equal(expected, saved.Version);
        Assert.NotEqual(Guid.Empty, saved.InstallationGuid);
        Assert.Contains(serverVersion > 1 ? "MobConf updated to Version 2" : "MobConf is up to date", Engine.Log);
    }

    [Fact]
    public void M4_DownloadConfigFromPort51600_NullWhenTheServerIsDown()
    {
        // A second server listens on the default port with the same config. DownloadConfig returns
        // null for an unknown project and once that server is disposed.
        using (var server = MobConfService.Start(MobConfService.DefaultPort, Server.ConfigPath))
        {
            var config = Connection.DownloadConfig(1);
            Assert.Equal(new[] { "Coins", "Gems" }, config.Currencies.Select(c => c.Name));
            Assert.Null(Connection.DownloadConfig(7));
        }
        Assert.Null(Connection.DownloadConfig(1));
    }

    [Fact]
    public void M5_SerializeableRoundTripsAndKeys()
    {
        var config = MobSerializeable.Deserialize<MobConfig>(ConfigXml);
        byte[] key = { 1, 2, 3 };
        // Round trips run with the default key, a byte key and a string key, each compared through
        // its serialised form.
        Assert.Equal(config.Serialize(), MobSerializeable.DeserializeEncrypted<MobConfig>(config.SerializeEncrypted()).Serialize());
        Assert.Equal(config.Serialize(), MobSerializeable.DeserializeEncrypted<MobConfig>(config.SerializeEncrypted(key), key).Serialize());
        Assert.Equal(config.Serialize(), MobSerializeable.DeserializeEncrypted<MobConfig>(config.SerializeEncrypted("AQID"), "AQID").Serialize());
        // A wrong key makes the Try call fail and leaves its output null.
        Assert.False(MobSerializeable.TryDeserializeEncrypted(config.SerializeEncrypted(key), new byte[] { 9 }, out MobConfig wrong));
        Assert.Null(wrong);

        string file = Path.Combine(Temp(), "c.conf");
        File.WriteAllBytes(file, config.SerializeEncrypted(key));
        MobItem item = MobConfig.Load(file, key).ItemColletions[0].Items[1];
        // Color holds "yellow", so asking for it as an int is expected to fall back to the default
        // 7.
        Assert.Equal(("Black Duck", 2, 1.5f, "yellow", 7), (item.Name, item.GetPropertyOrDefault("Speed", 0), item.GetPropertyOrDefault("Scale", 0f), item.GetPropertyOrDefault("Color", ""), item.GetPropertyOrDefault("Color", 7)));
        Assert.Equal(70, ((MobButtonValue)item.Data[0]).ButtonUp.Length);
        Assert.Equal("Requirements: 50 Coins ", item.RequirementString);
    }

    [Fact]
    public void M5_UnmetRequirements_TooLittleUnknownCurrencyRequiredItem()
    {
        // Coins 49 is one short of Black Duck's 50. Golden Duck needs Gems, which has no account,
        // and the hat needs Black Duck.
        var config = MobSerializeable.Deserialize<MobConfig>(ConfigXml);
        var local = new MobLocal();
        local.Accounts.Add(new MobCurrency { Name = "Coins", Balance = 49 });
        MobItem black = config.ItemColletions[0].Items[1], golden = config.ItemColletions[0].Items[2], hat = config.ItemColletions[1].Items[1];

        Assert.False(local.UnlockItem(black, out string error));
        Assert.Equal("Insufficiant Coins", error);
        Assert.False(local.CheckRequirements(golden, out error));
        Assert.Equal("Unknown Currency", error);
        local.AddCredits("Coins", 1);
        Assert.False(local.CheckRequirements(hat, out error));
        Assert.Equal("Requires Black Duck", error);

        // After the added coin, 50 Coins unlock Black Duck, which meets the hat's requirement and
        // changes Black Duck's requirement text.
        Assert.True(local.UnlockItem(black, out error));
        Assert.True(local.CheckIfUnlocked(black));
        Assert.True(local.CheckRequirements(hat, out error));
        Assert.Equal("Unlocked", black.RequirementString);
    }

    [Fact]
    public void M6_LeavingTheSceneAddsLevelTime_QuittingAddsAGameStart()
    {
        Shop();
        // Reloading the scene counts one level start but no game start. The new instance runs
        // offline, and quitting adds the second level start and the game start.
        Engine.LoadScene("Shop");
        Assert.Equal((1, 0), (Saved<MobLocal>("MobLocal.Conf").LevelStarts, Saved<MobLocal>("MobLocal.Conf").GameStarts));
        Engine.Find<MobConfigBehaviour>().UseNetwork = false;
        Engine.Frame();
        Engine.Quit();
        Assert.Equal((2, 1), (Saved<MobLocal>("MobLocal.Conf").LevelStarts, Saved<MobLocal>("MobLocal.Conf").GameStarts));
    }

    [Fact]
    public void M7_GetSelectedItemsReportsTheItemPickedInEachCategory()
    {
        // With display off, the category buttons are drawn. Clicking the Hats row picks Top Hat,
        // while Ducks keeps Yellow Duck.
        var shop = Shop(display: false);
        Assert.Contains(Engine.Drawn, d => d.Kind == "button" && d.Text == "Top Hat");
        Run("click 440 210;frames 1"); // Hats row, second button
        var picked = shop.GetSelectedItems();
        Assert.Equal("Yellow Duck", picked["Ducks"].Name);
        Assert.Equal("Top Hat", picked["Hats"].Name);
    }

    [Fact]
    public void WrongKey_TheServerRefusesTheCommand()
    {
        // The key {9} differs from the server's, so the server answers with no bytes. Command_Data
        // then fails and leaves CommandData null.
        var command = new MobCommand(new byte[] { 9 });
        var form = new WWWForm();
        form.AddBinaryData("command", command.Initialize_Update(0));
        form.AddField("id", "1");
        var www = new WWW(Server.Url, form);
        while (!www.isDone) { }
        Assert.Null(www.bytes);
        Assert.False(command.Command_Data(www.bytes));
        Assert.Null(command.CommandData);
    }
}
