/*
 * Holds the player-side state that MobGlobal stores encrypted on disk: statistics counters,
 * currency accounts and the IDs of unlocked items. A MobItemRequirement describes one condition on
 * an item: a currency amount, an in-app package and a prerequisite item. CheckRequirements tests
 * an item's conditions against the accounts and the unlock list, UnlockItem records the item's ID
 * when they pass, and CheckIfUnlocked writes the result onto the item's isUnlockedInternal flag.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElreRex.MobConf
{
    /// <summary>
    /// RequiredCurrency and RequiredInAppPackage are read through Length, so they must be non-null
    /// (empty means "not required"). A negative RequiredItem means no prerequisite item, and
    /// RequiredItemName is used only in the error text.
    /// </summary>
    [System.Serializable]
    public class MobItemRequirement :  MobSerializeable
    {
        #region Fields and Properties

        private int m_RequiredItem;
        public int RequiredItem { get { return m_RequiredItem; } set { m_RequiredItem = value; } }

        private string m_RequiredItemName;
        public string RequiredItemName { get { return m_RequiredItemName; } set { m_RequiredItemName = value; } }

        private string m_RequiredInAppPackage;
        public string RequiredInAppPackage { get { return m_RequiredInAppPackage; } set { m_RequiredInAppPackage = value; } }

        private string m_RequiredCurrency;
        public string RequiredCurrency { get { return m_RequiredCurrency; } set { m_RequiredCurrency = value; } }

        private int m_RequiredMoney;
        public int RequiredMoney { get { return m_RequiredMoney; } set { m_RequiredMoney = value; } }

        #endregion
    }

    public class MobLocal : MobSerializeable
    {
        #region

        /// <summary>
        /// These counters cover the time since the last accepted statistics upload; MobGlobal calls
        /// ResetStatistics after the server responds.
        /// </summary>
        private float m_PlayTime;
        public float PlayTime { get { return m_PlayTime; } set { m_PlayTime = value; } }

        private int m_LevelStarts;
        public int LevelStarts { get { return m_LevelStarts; } set { m_LevelStarts = value; } }

        private int m_GameStarts;
        public int GameStarts { get { return m_GameStarts; } set { m_GameStarts = value; } }

        private System.DateTime m_NextStatisticUpdate;
        /// <summary>
        /// MobGlobal sends statistics at startup when this time is earlier than now.
        /// </summary>
        public System.DateTime NextStatisticUpdate { get { return m_NextStatisticUpdate; } set { m_NextStatisticUpdate = value; } }

        public string Stats { get { return "Playtime: " + m_PlayTime + " LevelStarts: " + m_LevelStarts + " GameStarts: " + m_GameStarts; } }

        public void ResetStatistics()
        {
            m_PlayTime = 0;
            m_LevelStarts = 0;
            m_GameStarts = 0;
        }

        /// <summary>
        /// Accumulates per level. For example, levels of 30.5 and 12 seconds give PlayTime 42.5 and
        /// LevelStarts 2.
        /// </summary>
        public void AddStatisticsLevel(float playTime)
        {
            m_PlayTime += playTime;
            m_LevelStarts++;
        }

        public void AddStatisticsGame(float playTime)
        {
            m_GameStarts++;
        }

        #endregion

        #region Accounts



        /// <summary>
        /// Filled with copies of the config currencies on first run; after that it comes from the
        /// saved file.
        /// </summary>
        private List<MobCurrency> m_Accounts = new List<MobCurrency>();
        public List<MobCurrency> Accounts { get { return m_Accounts; } }
        #endregion

        /// <summary>
        /// The persisted record of unlocks, which CheckIfUnlocked and prerequisite checks consult
        /// by item ID.
        /// </summary>
        private List<int> m_UnlockedItems = new List<int>();

        #region Unlocks

        /// <summary>
        /// Items with no requirements count as unlocked whatever the list holds. Otherwise the
        /// result is whether the item's ID is in the list, and it is both stored on the item and
        /// returned.
        /// </summary>
        public bool CheckIfUnlocked(MobItem item)
        {
            if (item.Requirements.Count == 0)
                return item.isUnlockedInternal = true;
            else return item.isUnlockedInternal = m_UnlockedItems.Any(x => x == item.ID);
        }

        /// <summary>
        /// Requirements are tested in order, and the first failing one sets ErrorMessage and
        /// returns false. Balances are only compared, never deducted. For example, a balance of 40
        /// against RequiredMoney 50 yields "Insufficiant" followed by the currency name.
        /// </summary>
        public bool CheckRequirements(MobItem item, out string ErrorMessage)
        {
            ErrorMessage = "";
            foreach (MobItemRequirement ir in item.Requirements)
            {
                if (ir.RequiredCurrency.Length > 0)
                {
                    MobCurrency mc = m_Accounts.Find(x => x.Name == ir.RequiredCurrency);
                    if (mc != null)
                    {
                        if (mc.Balance < ir.RequiredMoney)
                        {
                            ErrorMessage = "Insufficiant " + ir.RequiredCurrency;
                            return false;
                        }
                    }
                    else
                    {
                        ErrorMessage = "Unknown Currency";
                        return false;
                    }
                }
                if (ir.RequiredInAppPackage.Length > 0)
                    throw new System.NotImplementedException();
                // The test is >= 0, so an item with ID 0 can be a prerequisite.
                if (ir.RequiredItem >= 0)
                    if (!m_UnlockedItems.Any(x => x == ir.RequiredItem))
                    {
                        ErrorMessage = "Requires " + ir.RequiredItemName;
                        return false;
                    }
            }
            return true;
        }

        public bool UnlockItem(MobItem item, out string ErrorMessage)
        {
            // Only records the ID. The item's flag changes only when CheckIfUnlocked runs, and
            // saving is left to the caller.
            if (CheckRequirements(item, out ErrorMessage))
            {
                m_UnlockedItems.Add(item.ID);
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Adds to every account whose name matches and silently ignores an unknown currency. A
        /// negative amount lowers the balance.
        /// </summary>
        public void AddCredits(string currency, int amount)
        {
            foreach (MobCurrency mc in m_Accounts)
                if (currency == mc.Name) mc.Balance += amount;
        }

        #endregion
    }
}
