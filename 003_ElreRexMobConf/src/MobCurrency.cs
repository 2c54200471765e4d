/*
 * Holds a currency's name, balance, exchange rate and paid flag as settable properties for
 * serialization.
 */
using System.Xml.Serialization;


namespace ElreRex.MobConf
{
    public class MobCurrency: MobSerializeable
    {
        public string Name { get; set; }
        public int Balance { get; set; }
        
        public float Exchange { get; set; }

        public bool isPaid { get; set; }

    }
}
