/*
 * An empty protocol message that is converted to and from XML with XmlSerializer. It has no
 * members, so serializing writes only the root element, and deserializing a null string returns
 * the default instance without parsing anything.
 */
using System.IO;
using System.Xml.Serialization;

namespace ElreRex.MobConf.Protocol
{
    [System.Serializable]
    public struct CommandInitialize
    {
        public string Serialize()
        {
            XmlSerializer xs = new XmlSerializer(typeof(CommandInitialize));
            StringWriter s = new StringWriter();
            xs.Serialize(s, this);
            return s.ToString();
        }

        public static CommandInitialize Deserialize(string s)
        {
            if (s == null) return new CommandInitialize();
            else
            {
                XmlSerializer xs = new XmlSerializer(typeof(CommandInitialize));
                StringReader r = new StringReader(s);
                return (CommandInitialize)xs.Deserialize(r);
            }
        }
    }
}
