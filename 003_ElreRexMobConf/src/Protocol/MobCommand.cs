using System;
using ElreRex.MobConf.Protocol.Data;

namespace ElreRex.MobConf.Protocol
{
    public enum MobCommandType
    {
        NewInstallation_iOS,
        NewInstallation_Android,
        NewInstallation_Test,
        Update,
        Statistics
    }

    /// <summary>
    /// A command as the client posts it (form field "command"), encrypted with the project's
    /// Passwd. ID pairs the answer with its command.
    /// </summary>
    public class MobRequest : MobSerializeable
    {
        public Guid ID { get; set; }
        public MobCommandType Type { get; set; }
        public int Version { get; set; }
        public Guid InstallationGuid { get; set; }
        public int GameStarts { get; set; }
        public int LevelStarts { get; set; }
        public float PlayTime { get; set; }
    }

    /// <summary>
    /// The server's answer, encrypted with the same Passwd: the command's ID, whether it was
    /// accepted, and its data.
    /// </summary>
    public class MobAnswer : MobSerializeable
    {
        public Guid ID { get; set; }
        public bool Accept { get; set; }
        public MobCommandData Data { get; set; }
    }

    /// <summary>
    /// One command to the MobConf server: Initialize_* gives the bytes to post, Command_Data reads
    /// the answer into CommandData.
    /// </summary>
    public class MobCommand
    {
        private readonly byte[] m_Passwd;
        private readonly Guid m_ID = Guid.NewGuid();

        /// <summary>The answer's data; null when there was no readable answer to this command.</summary>
        public MobCommandData CommandData { get; private set; }

        public MobCommand(byte[] passwd)
        {
            m_Passwd = passwd;
        }

        public byte[] Initialize_NewInstallation_iOS() { return Initialize(new MobRequest { Type = MobCommandType.NewInstallation_iOS }); }
        public byte[] Initialize_NewInstallation_Android() { return Initialize(new MobRequest { Type = MobCommandType.NewInstallation_Android }); }
        public byte[] Initialize_NewInstallation_Test() { return Initialize(new MobRequest { Type = MobCommandType.NewInstallation_Test }); }

        public byte[] Initialize_Update(int version)
        {
            return Initialize(new MobRequest { Type = MobCommandType.Update, Version = version });
        }

        public byte[] Initialize_Statistics(Guid installationGuid, int gameStarts, int levelStarts, float playTime)
        {
            return Initialize(new MobRequest { Type = MobCommandType.Statistics, InstallationGuid = installationGuid, GameStarts = gameStarts, LevelStarts = levelStarts, PlayTime = playTime });
        }

        private byte[] Initialize(MobRequest request)
        {
            request.ID = m_ID;
            return request.SerializeEncrypted(m_Passwd);
        }

        /// <summary>
        /// Reads the server's answer. False when it is missing, unreadable with the Passwd, for
        /// another command, or refused; CommandData holds whatever data a readable answer carried.
        /// </summary>
        public bool Command_Data(byte[] answer)
        {
            MobAnswer a;
            CommandData = null;
            if (answer == null || !MobSerializeable.TryDeserializeEncrypted(answer, m_Passwd, out a) || a == null || a.ID != m_ID)
                return false;
            CommandData = a.Data;
            return a.Accept;
        }
    }
}
