using System;
using System.Xml.Serialization;

namespace ElreRex.MobConf.Protocol.Data
{
    /// <summary>
    /// The data a server answer carries (MobCommand.CommandData); the XmlInclude list keeps the
    /// kind through XmlSerializer.
    /// </summary>
    [XmlInclude(typeof(NewInstallationData)), XmlInclude(typeof(UpdateData)), XmlInclude(typeof(StatisticData))]
    public abstract class MobCommandData
    {
    }

    /// <summary>Answer to a new installation: the Guid the server gave it.</summary>
    public class NewInstallationData : MobCommandData
    {
        public Guid InstallationGuid { get; set; }
    }

    /// <summary>Answer to an update: the server's config when it is newer, else null (up to date).</summary>
    public class UpdateData : MobCommandData
    {
        public MobConfig MobConfigData { get; set; }
    }

    /// <summary>Answer to statistics: when the next ones are due.</summary>
    public class StatisticData : MobCommandData
    {
        public DateTime NextStatisticUpdate { get; set; }
    }
}
