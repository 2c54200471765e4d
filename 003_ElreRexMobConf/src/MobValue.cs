using System.Xml.Serialization;

namespace ElreRex.MobConf
{
    /// <summary>
    /// A named value in MobItem.Data; the XmlInclude list lets a List&lt;MobValue&gt; keep each
    /// kind through XmlSerializer (written as xsi:type).
    /// </summary>
    [System.Serializable]
    [XmlInclude(typeof(MobIntValue)), XmlInclude(typeof(MobFloatValue)), XmlInclude(typeof(MobStringValue)), XmlInclude(typeof(MobButtonValue))]
    public abstract class MobValue : MobSerializeable
    {
        public string Name { get; set; }
    }

    [System.Serializable]
    public class MobIntValue : MobValue
    {
        public int Value { get; set; }
    }

    [System.Serializable]
    public class MobFloatValue : MobValue
    {
        public float Value { get; set; }
    }

    [System.Serializable]
    public class MobStringValue : MobValue
    {
        public string Value { get; set; }
    }

    /// <summary>
    /// The three images of a button, as image file bytes (PNG) for Texture2D.LoadImage.
    /// </summary>
    [System.Serializable]
    public class MobButtonValue : MobValue
    {
        public byte[] ButtonUp { get; set; }
        public byte[] ButtonDown { get; set; }
        public byte[] ButtonSelected { get; set; }
    }
}
