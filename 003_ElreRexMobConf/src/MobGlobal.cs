/*
 * Loads and holds the shop's encrypted configuration and the player's local state, exchanging
 * commands with a MobConf server over blocking HTTP requests. Initialize is the entry point, and
 * its order matters: file paths are set first, then the config is read or fetched, and Local is
 * built only once Config exists, because Local is seeded from it. When the network is allowed, the
 * device is registered if it has no installation id, a newer config is requested, and usage
 * statistics are sent once they are due. If no config can be obtained, Initialize returns early
 * and both Config and Local stay null.
 */
using System.Collections.Generic;
using ElreRex.MobConf.Gui;
using ElreRex.MobConf.Protocol;
using System.IO;
using UnityEngine;
using System.Diagnostics;
using ElreRex.MobConf.Protocol.Data;
using System;
using System.Linq;
using Debug = UnityEngine.Debug;

namespace ElreRex.MobConf
{
    internal static class MobGlobal
    {
        #region Fields and Properties

        // MOBCONF_URL (e.g. http://localhost:51600) points the shop at another server.
        private static readonly string MobConfUrl = Environment.GetEnvironmentVariable("MOBCONF_URL") ?? "https://mobconf.example";

        /// <summary>
        /// The current decrypted configuration. ConfigUpdate replaces it with a whole new object
        /// but carries the InstallationGuid across.
        /// </summary>
        private static MobConfig m_Config;
        public static MobConfig Config { get { return m_Config; } }

        /// <summary>
        /// Per-player state. LocalInitialize either builds it from Config or loads it from disk.
        /// </summary>
        private static MobLocal m_Local;
        public static MobLocal Local { get { return m_Local; } }

        private static GuiRepository m_GuiRepository;
        public static GuiRepository GuiRepository { get { return m_GuiRepository; } }

        private static GuiEventHandler m_GuiEventHandler;
        public static GuiEventHandler GuiEventHandler { get { return m_GuiEventHandler; } }

        /// <summary>
        /// Both paths stay null until InitFileNames runs inside Initialize, so any load or save
        /// before that cannot find its file.
        /// </summary>
        private static string m_MobConfigFileName;
        private static string m_MobLocalFileName;

        /// <summary>
        /// Sent as the "id" form field with every command and appended to the config download URL.
        /// </summary>
        private static int m_ProjectId;

        #endregion

        #region Initialization

        public static void Initialize(int projectId, bool useNetwork, GuiRepository guiRepository, GuiEventHandler guiEventHandler)
        {
            m_GuiRepository = guiRepository;
            m_GuiEventHandler = guiEventHandler;
            m_ProjectId = projectId;

            InitFileNames();

            ConfigInitialize(useNetwork);
            // Local is also left null here, so callers must check for null before using either
            // property.
            if (m_Config == null)
                return;

            if (useNetwork)
            {
                // The update runs before LocalInitialize so that a first-run Local, and the unlock
                // flags set at the end of LocalInitialize, come from the newest config.
                ConfigUpdate();
                
                LocalInitialize();
                // A newly created MobLocal never sets NextStatisticUpdate, so it holds
                // DateTime.MinValue and statistics are sent on the first networked start.
                if (Local.NextStatisticUpdate < DateTime.Now)
                    SendStatistics();
            }
            else LocalInitialize();
        }

        /// <summary>
        /// Tries three sources in order: the saved file, a copy of InitialMob.Conf shipped in the
        /// data path, and a download. The downloaded bytes are written to disk only if they decrypt
        /// as a MobConfig.
        /// </summary>
        private static void ConfigInitialize(bool useNetwork)
        {
            WWW www;
            if (!File.Exists(m_MobConfigFileName))
            {
                if (File.Exists(Application.dataPath + "/InitialMob.Conf"))
                    File.Copy(Application.dataPath + "/InitialMob.Conf", m_MobConfigFileName);
                else
                {
                    www = new WWW(MobConfUrl + "/Home/Config/" + m_ProjectId);
                    WaitForWww(www);

                    MobConfig mobConfig;
                    // The raw encrypted bytes are stored unchanged, which is the format
                    // LoadMobConfig reads back.
                    if (MobSerializeable.TryDeserializeEncrypted<MobConfig>(www.bytes, out mobConfig))
                        File.WriteAllBytes(m_MobConfigFileName, www.bytes);
                    else
                    {
                        // Without a config there is no shop: Config and Local stay null.
                        Debug.LogError("MobConf: No config recieved");
                        m_Config = null;
                        m_Local = null;
                        return;
                    }
                }
            }

            LoadMobConfig();

            // When registration fails, nothing is saved and the stored guid stays empty, so the
            // next networked start tries again.
            if (useNetwork)
                if (m_Config.InstallationGuid == Guid.Empty)
                {
                    MobCommand mc = new MobCommand(m_Config.Passwd);

                    WWWForm form = new WWWForm();
                    if (Application.platform == RuntimePlatform.IPhonePlayer)
                        form.AddBinaryData("command", mc.Initialize_NewInstallation_iOS());
                    else if (Application.platform == RuntimePlatform.Android)
                        form.AddBinaryData("command", mc.Initialize_NewInstallation_Android());
                    else form.AddBinaryData("command", mc.Initialize_NewInstallation_Test());
                    form.AddField("id", m_ProjectId.ToString());

                    www = new WWW(MobConfUrl, form);
                    WaitForWww(www);
                    // A false result is only logged; the null check on CommandData below decides
                    // whether registration succeeded.
                    if (!mc.Command_Data(www.bytes)) Debug.Log("MobConf: No new installation data recieved");
                    if (mc.CommandData == null)
                        Debug.LogError("MobConf: New Installation Command Failed");
                    else
                    {
                        // The cast expects the server to answer this command with
                        // NewInstallationData.
                        m_Config.InstallationGuid = ((NewInstallationData)mc.CommandData).InstallationGuid;
                        SaveMobConfig();
                    }
                }
            // Also runs when the network is off or registration failed, in which case it logs the
            // empty guid.
            Debug.Log("MobConf installation guid = '" + m_Config.InstallationGuid.ToString() + "' registered");
        }

        /// <summary>
        /// Sends the local config Version. A response whose MobConfigData is null means no newer
        /// config exists.
        /// </summary>
        private static void ConfigUpdate()
        {
            MobCommand mc = new MobCommand(m_Config.Passwd);

            WWWForm form = new WWWForm();
            form.AddBinaryData("command", mc.Initialize_Update(m_Config.Version));
            form.AddField("id", m_ProjectId.ToString());

            WWW www = new WWW(MobConfUrl, form);
            WaitForWww(www);
            if (!mc.Command_Data(www.bytes)) Debug.Log("MobConf: No new installation data recieved");
            if (mc.CommandData == null)
                Debug.LogError("MobConf: New Installation Command Failed");
            else
            {
                UpdateData ad = (UpdateData)mc.CommandData;
                if (ad.MobConfigData == null)
                    Debug.Log("MobConf is up to date");
                else
                {
                    // The incoming config replaces the whole object, so the id registered for this
                    // device is saved first and put back before writing to disk.
                    Guid id = m_Config.InstallationGuid;
                    m_Config = ad.MobConfigData;
                    m_Config.InstallationGuid = id;
                    SaveMobConfig();
                    Debug.Log("MobConf updated to Version " + m_Config.Version);
                }
            }
        }

        private static void LocalInitialize()
        {
            string ErrorMessage;

            if (!File.Exists(m_MobLocalFileName))
            {
                // Each currency is copied into a new object, so balance changes made in Local do
                // not alter the config's currency entries.
                m_Local = new MobLocal();
                foreach (MobCurrency currency in m_Config.Currencies)
                    m_Local.Accounts.Add(new MobCurrency
                    {
                        Balance = currency.Balance,
                        Name = currency.Name,
                        Exchange = currency.Exchange,
                        isPaid = currency.isPaid
                    });
                // UnlockItem succeeds for these because CheckRequirements returns true when there
                // are no requirements to check.
                foreach (MobItemCollection itemCollection in m_Config.ItemColletions)
                    foreach (MobItem item in itemCollection.Items)
                        if (item.Requirements.Count == 0)
                            m_Local.UnlockItem(item, out ErrorMessage);

                SaveLocalConfig();
            }
            else LoadLocalConfig();

            // Despite its name, the array holds every item. The unlock flag lives on the config's
            // MobItem objects, so it must be rebuilt from Local's stored unlock list after each
            // load.
            MobItem[] itemsWithRequirements = GetAllItems();
            foreach (MobItem item in itemsWithRequirements)
                m_Local.CheckIfUnlocked(item);
        }

        /// <summary>
        /// On success, the counters are reset and saved with the new due time so the same figures
        /// are not sent twice. On failure, both stay as they are and sending is retried on the next
        /// start.
        /// </summary>
        private static void SendStatistics()
        {
            MobCommand mc = new MobCommand(m_Config.Passwd);

            WWWForm form = new WWWForm();
            form.AddBinaryData("command", mc.Initialize_Statistics(m_Config.InstallationGuid, Local.GameStarts, Local.LevelStarts, Local.PlayTime));
            form.AddField("id", m_ProjectId.ToString());

            WWW www = new WWW(MobConfUrl, form);
            WaitForWww(www);
            if (!mc.Command_Data(www.bytes)) Debug.Log("MobConf: Statistic not accepted");
            if (mc.CommandData == null)
                Debug.LogError("MobConf: Statistic Command Failed");
            else
            {
                StatisticData ad = (StatisticData)mc.CommandData;
                Local.NextStatisticUpdate = ad.NextStatisticUpdate;
                Local.ResetStatistics();
                SaveLocalConfig();
            }
        }

        #endregion

        #region Load Save Configs

        private static void InitFileNames()
        {
            m_MobConfigFileName = Application.persistentDataPath + "/Mob.Conf";
            m_MobLocalFileName = Application.persistentDataPath + "/MobLocal.Conf";
        }

        private static void LoadMobConfig()
        {
            // ConfigInitialize calls this only after making sure the file exists.
            m_Config = (MobConfig)MobSerializeable.DeserializeEncrypted<MobConfig>(File.ReadAllBytes(m_MobConfigFileName));
        }

        private static void SaveMobConfig()
        {
            File.WriteAllBytes(m_MobConfigFileName, m_Config.SerializeEncrypted());
        }

        /// <summary>
        /// Public so that callers can persist or reload Local after changing balances, unlocks or
        /// statistics.
        /// </summary>
        public static void LoadLocalConfig()
        {
            m_Local = (MobLocal)MobSerializeable.DeserializeEncrypted<MobLocal>(File.ReadAllBytes(m_MobLocalFileName));
        }

        public static void SaveLocalConfig()
        {
            File.WriteAllBytes(m_MobLocalFileName, m_Local.SerializeEncrypted());
        }

        #endregion

        #region Misc Methods

        /// <summary>
        /// Flattens all collections in order. Config must be non-null.
        /// </summary>
        internal static MobItem[] GetAllItems()
        {
            List<MobItem> items = new List<MobItem>();
            foreach (MobItemCollection itemCollection in Config.ItemColletions)
                foreach (MobItem item in itemCollection.Items)
                    items.Add(item);
            return items.ToArray();
        }

        /// <summary>
        /// Busy-waits on the calling thread until the request finishes or more than 5 seconds pass.
        /// After a timeout the caller carries on and depends on its own checks of the response.
        /// </summary>
        private static void WaitForWww(WWW www)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (!www.isDone)
                if (sw.Elapsed.TotalSeconds > 5)
                {
                    Debug.Log("Network Timeout");
                    break;
                }
        }

        // dummy purchase
        internal static bool Buy(MobItem item)
        {
            // Only sets the item's flag. Local's unlock list and balances are not touched or
            // saved, and a later CheckIfUnlocked recomputes the flag from that list.
            Debug.Log("Process Purchase");
            item.isUnlockedInternal = true;
            return true;
        }

        #endregion
    }
}
