/*
 * Serializes an object to XML, optionally passing the text through Cryptography, and reads it back
 * the same way; MobConfig builds on this to hold a project's configuration. Serialize runs
 * XmlSerializer on the runtime type, and the encrypted variants wrap that text, taking the key as
 * Base64 text, as raw bytes, or not at all. Deserialize parses with a locked-down XmlTextReader,
 * and the Try variants turn any failure into false. MobConfig carries ids, a key, item
 * collections, currencies, button data and a set of integer GUI element settings. Load reads a
 * file and decrypts it with the given key.
 */
namespace ElreRex.MobConf
{
	using System;
	using System.IO;
	using System.Xml;
	using System.Collections.Generic;
	using System.Xml.Serialization;
	using ElreRex.MobConf.Security;

	public class MobSerializeable
	{
		public string Serialize()
		{
			// GetType rather than the base type, so a derived class such as MobConfig writes all
			// its own public read/write properties.
			XmlSerializer ser = new XmlSerializer(GetType());
			StringWriter sw = new StringWriter();
			ser.Serialize(sw, this);

			return sw.ToString();
		}
		
		public byte[] SerializeEncrypted()
		{
			return Cryptography.Encrypt(Serialize());
		} 

		public byte[] SerializeEncrypted(string passwordText)
		{
			// The text must be Base64 of the raw key bytes; anything else throws FormatException
			// before encryption starts.
			byte[] key = Convert.FromBase64String(passwordText);
			return Cryptography.Encrypt(Serialize(), key);
		}
		
		public byte[] SerializeEncrypted(byte[] passwd)
		{
			return Cryptography.Encrypt(Serialize(), passwd);
		}
		
		public static T Deserialize<T>(string s)
		{
			// A null string yields null or the type's default value instead of an exception.
			if (s == null)
				return default(T);
			
			XmlSerializer ser = new XmlSerializer(typeof(T));
			StringReader sr = new StringReader(s);
			XmlTextReader xr = new XmlTextReader(sr);
			// With no resolver, external resources referenced by the document are not loaded.
			xr.XmlResolver = null;
			// Insignificant whitespace is skipped; Normalization normalizes attribute values and
			// enforces XML character-range checks.
			xr.WhitespaceHandling = WhitespaceHandling.Significant;
			xr.Normalization = true;
			
			return (T) ser.Deserialize(xr);
		}
		
		public static T DeserializeEncrypted<T>(byte[] b)
		{
			return Deserialize<T>(Cryptography.Decrypt(b));
		}
		
		public static T DeserializeEncrypted<T>(byte[] b, string passwordText)
		{
			byte[] key = Convert.FromBase64String(passwordText);
			return Deserialize<T>(Cryptography.Decrypt(b, key));
		}
		
		public static T DeserializeEncrypted<T>(byte[] b, byte[] passwd)
		{
			return Deserialize<T>(Cryptography.Decrypt(b, passwd));
		}
		
		/// <summary>
		/// Any exception, whether from decryption or from XML parsing, is swallowed; the caller
		/// sees only false and a default obj.
		/// </summary>
		public static bool TryDeserializeEncrypted<T>(byte[] b, out T obj)
		{
			try
			{
				obj = Deserialize<T>(Cryptography.Decrypt(b));
				return true;
			}
			catch
			{
				obj = default(T);
				return false;
			}
		}
		
		public static bool TryDeserializeEncrypted<T>(byte[] b, byte[] passwd, out T obj)
		{
			try
			{
				obj = Deserialize<T>(Cryptography.Decrypt(b, passwd));
				return true;
			}
			catch
			{
				obj = default(T);
				return false;
			}
		}
	}

	[Serializable]
	public class MobConfig : MobSerializeable
	{
		public int Version {
			get { return this.version; }
			set { version = value; }
		}

		public int Project {
			get { return this.project; }
			set { project = value; }
		}

		public Guid InstallationGuid {
			get { return this.installationGuid; }
			set { installationGuid = value; }
		}

		/// <summary>
		/// XmlSerializer writes a byte array as Base64 text inside the XML.
		/// </summary>
		public byte[] Passwd {
			get { return this.password; }
			set { this.password = value; }
		}

		public List<MobItemCollection> ItemColletions {
			get { return this.itemCollections; }
			set { itemCollections = value; }
		}

		public List<MobCurrency> Currencies {
			get { return m_Currencies; }
			set { m_Currencies = value; }
		}

		public List<MobButtonValue> GuiElements {
			get { return m_GuiElements; }
			set { m_GuiElements = value; }
		}

		/// <summary>
		/// Plain ints; nothing in this class checks them against GuiElements.
		/// </summary>
		public int NewGameGuiElement {
			get { return this.newGameGuiElement; }
			set { newGameGuiElement = value; }
		}

		public int SelectGameGuiElement {
			get { return this.selectGameGuiElement; }
			set { selectGameGuiElement = value; }
		}

		public int BuyGuiElement {
			get { return this.buyGuiElement; }
			set { buyGuiElement = value; }
		}

		public int BackGuiElement {
			get { return this.backGuiElement; }
			set { backGuiElement = value; }
		}

		public int ArrowGuiElement {
			get { return this.arrowGuiElement; }
			set { arrowGuiElement = value; }
		}

		public int SlotGuiElement {
			get { return this.slotGuiElement; }
			set { slotGuiElement = value; }
		}

		public int MenuGuiElement {
			get { return this.menuGuiElement; }
			set { menuGuiElement = value; }
		}

		public int PlayGuiElement {
			get { return this.playGuiElement; }
			set { playGuiElement = value; }
		}

		public int PauseGuiElement {
			get { return this.pauseGuiElement; }
			set { pauseGuiElement = value; }
		}

		public int ReplayGuiElement {
			get { return this.replayGuiElement; }
			set { replayGuiElement = value; }
		}

		public int ContinueGuiElement {
			get { return this.continueGuiElement; }
			set { continueGuiElement = value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ElreRex.MobConf.MobConfig"/> class.
		/// </summary>
		public MobConfig() : base()
		{
			// The constructor runs before deserialization fills properties, so a list whose
			// element is absent from the XML stays empty rather than null.
			ItemColletions = new List<MobItemCollection>();
			Currencies = new List<MobCurrency>();
			GuiElements = new List<MobButtonValue>();
		}

		public static MobConfig Load(string filename, byte[] passwd)
		{
			byte[] b = File.ReadAllBytes(filename);
			// Unlike the Try variants, a missing file or a failed decryption throws to the caller.
			return DeserializeEncrypted<MobConfig>(b, passwd);
		}

		public Dictionary<string, MobItemCollection> GetDictionary()
		{
			var o = new Dictionary<string, MobItemCollection>();

			foreach (var i in ItemColletions)
			{
				// Add throws on a duplicate or null collection name, so names must be unique and
				// set.
				o.Add(i.Name, i);
			}

			return o;
		}

		public void InitializeForGui()
		{
			foreach (var itemCollection in ItemColletions)
			{
				// Every collection is given the same shared GuiElements list.
				itemCollection.InitializeForGui(GuiElements);
			}
		}

		private int version;
		private int project;
		private Guid installationGuid;
		private byte[] password;
		private List<MobItemCollection> itemCollections;
		private List<MobCurrency> m_Currencies;
		private List<MobButtonValue> m_GuiElements;
		private int newGameGuiElement;
		private int selectGameGuiElement;
		private int buyGuiElement;
		private int backGuiElement;
		private int arrowGuiElement;
		private int slotGuiElement;
		private int menuGuiElement;
		private int playGuiElement;
		private int pauseGuiElement;
		private int replayGuiElement;
		private int continueGuiElement;
	}
}
