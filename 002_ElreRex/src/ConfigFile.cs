using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace ElreRex
{
	/// <summary>
	/// The player's saved progress: the highest unlocked level and the best time of each level,
	/// kept as key=value lines in a file under Application.persistentDataPath, so a new ConfigFile
	/// reads what an earlier one wrote.
	/// </summary>
	public class ConfigFile
	{
		/// <summary>
		/// What GetLevelTime answers for a level that has no saved time.
		/// </summary>
		public const float NoTime = 99999999f;

		private readonly Dictionary<string, string> m_Values = new Dictionary<string, string>();

		private static string FileName
		{
			get { return Path.Combine(Application.persistentDataPath, "Progress.cfg"); }
		}

		public ConfigFile()
		{
			if (!File.Exists(FileName))
				return;
			foreach (string line in File.ReadAllLines(FileName))
			{
				int eq = line.IndexOf('=');
				if (eq > 0)
					m_Values[line.Substring(0, eq)] = line.Substring(eq + 1);
			}
		}

		public int GetMaxLevel()
		{
			string v;
			return m_Values.TryGetValue("MaxLevel", out v) ? int.Parse(v, CultureInfo.InvariantCulture) : 0;
		}

		public void SetMaxLevel(int level)
		{
			Set("MaxLevel", level.ToString(CultureInfo.InvariantCulture));
		}

		public float GetLevelTime(int key)
		{
			string v;
			return m_Values.TryGetValue("LevelTime" + key, out v) ? float.Parse(v, CultureInfo.InvariantCulture) : NoTime;
		}

		public void SetLevelTime(int key, float time)
		{
			Set("LevelTime" + key, time.ToString("R", CultureInfo.InvariantCulture));
		}

		private void Set(string key, string value)
		{
			m_Values[key] = value;
			Directory.CreateDirectory(Path.GetDirectoryName(FileName));
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in m_Values)
				lines.Add(kv.Key + "=" + kv.Value);
			File.WriteAllLines(FileName, lines);
		}
	}
}
