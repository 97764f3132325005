using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Something whose values are kept in the save file.
/// </summary>
public interface ISaveable {
	void Sync(SaveHelper save);
	void PostSync(bool loading);
}

/// <summary>
/// Saves and loads the registered ISaveables to one text file, save.txt under
/// Application.persistentDataPath, one "key=value" line per value.
/// </summary>
public class SystemSave : Singleton<SystemSave> {
	private static readonly string FILE_NAME = "save.txt";

	private List<ISaveable> m_saveables = new List<ISaveable>();

	public void RegisterSaveable(ISaveable saveable) {
		if(!m_saveables.Contains(saveable))
			m_saveables.Add(saveable);
	}

	public void Save() {
		SaveHelper save = new SaveHelper(false, new Dictionary<string, string>());
		SyncAll(save);

		List<string> lines = new List<string>();
		foreach(KeyValuePair<string, string> pair in save.GetValues())
			lines.Add(pair.Key + "=" + pair.Value);

		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllLines(GetPath(), lines.ToArray());
	}

	/// <summary>
	/// A coroutine: reads the file (when there is one) into every registered saveable.
	/// </summary>
	public IEnumerator Load() {
		Dictionary<string, string> values = new Dictionary<string, string>();
		if(File.Exists(GetPath())) {
			foreach(string line in File.ReadAllLines(GetPath())) {
				int split = line.IndexOf('=');
				if(split > 0)
					values[line.Substring(0, split)] = line.Substring(split + 1);
			}
		}

		SyncAll(new SaveHelper(true, values));
		yield break;
	}

	private void SyncAll(SaveHelper save) {
		foreach(ISaveable saveable in m_saveables)
			saveable.Sync(save);
		foreach(ISaveable saveable in m_saveables)
			saveable.PostSync(save.GetLoading());
	}

	private string GetPath() {
		return Path.Combine(Application.persistentDataPath, FILE_NAME);
	}

	private void Awake() {
		SetSingleton();
		DontDestroyOnLoad(this);
	}
}

/// <summary>
/// Passed to ISaveable.Sync: when loading, Sync sets the value from the file if the key is there;
/// when saving, it records the value.
/// </summary>
public class SaveHelper {
	private bool m_loading;
	private Dictionary<string, string> m_values;

	public SaveHelper(bool loading, Dictionary<string, string> values) {
		m_loading = loading;
		m_values = values;
	}

	public bool GetLoading() {
		return m_loading;
	}

	public Dictionary<string, string> GetValues() {
		return m_values;
	}

	public void Sync(string key, ref bool value) {
		string text = Sync(key, value ? "1" : "0");
		value = text == "1";
	}

	public void Sync(string key, ref float value) {
		string text = Sync(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
		float result;
		if(float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
			value = result;
	}

	/// <summary>
	/// Records text when saving; returns the stored text (loading), or text itself.
	/// </summary>
	private string Sync(string key, string text) {
		if(!m_loading)
			m_values[key] = text;
		else if(m_values.ContainsKey(key))
			text = m_values[key];
		return text;
	}
}
