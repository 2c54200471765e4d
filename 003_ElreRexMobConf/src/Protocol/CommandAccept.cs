/*
 * A protocol message that pairs a command Guid with an accept flag and converts to and from XML
 * through XmlSerializer, which works through the public read/write properties. A null string
 * deserializes to the default value: an empty Guid and false.
 */
using System.IO;
using System.Xml.Serialization;

namespace ElreRex.MobConf.Protocol
{
    [System.Serializable]
    public struct CommandAccept
    {
        private System.Guid m_ID;
        public System.Guid ID { get { return m_ID; } set { m_ID = value; } }

        private bool m_Accept;
        public bool Accept { get { return m_Accept; } set { m_Accept = value; } }

        public string Serialize()
        {
            XmlSerializer xs = new XmlSerializer(typeof(CommandAccept));
            StringWriter s = new StringWriter();
            xs.Serialize(s, this);
            return s.ToString();
        }

        public static CommandAccept Deserialize(string s)
        {
            if (s == null) return new CommandAccept();
            else
            {
                XmlSerializer xs = new XmlSerializer(typeof(CommandAccept));
                StringReader r = new StringReader(s);
                return (CommandAccept)xs.Deserialize(r);
            }
        }
    }
}
