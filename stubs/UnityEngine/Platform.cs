// Stand-in of the engine's platform services (plain, headless): application, log, saved preferences, screen, displays, quality, cursor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {
	public static class Application {
		public static bool isEditor => false;
		public static string persistentDataPath => Engine.PersistentDataPath;
		public static void Quit() { Engine.Quit(); }
	}

	public static class Debug {
		public static bool isDebugBuild => true;
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}

	// Kept in memory and in a file under the persistent data path ("key=value" lines), so they survive a restart.
	public static class PlayerPrefs {
		private const string FileName = "playerprefs.txt";
		private static Dictionary<string, int> s_ints;

		public static int GetInt(string key, int defaultValue = 0) {
			int value;
			return Ints().TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value) {
			Ints()[key] = value;
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, int> pair in s_ints)
				text.Append(pair.Key).Append('=').Append(pair.Value).Append('\n');
			Directory.CreateDirectory(Engine.PersistentDataPath);
			File.WriteAllText(Path.Combine(Engine.PersistentDataPath, FileName), text.ToString());
		}

		private static Dictionary<string, int> Ints() {
			if (s_ints != null)
				return s_ints;
			s_ints = new Dictionary<string, int>();
			string path = Path.Combine(Engine.PersistentDataPath, FileName);
			if (File.Exists(path)) {
				foreach (string line in File.ReadAllLines(path)) {
					int split = line.LastIndexOf('=');
					int value;
					if (split > 0 && int.TryParse(line.Substring(split + 1), out value))
						s_ints[line.Substring(0, split)] = value;
				}
			}
			return s_ints;
		}

		internal static void Reset() { s_ints = null; }
	}

	// The window: 1280x720 windowed until set; a chosen size is kept in the preferences, as the engine does.
	public static class Screen {
		private const string KeyWidth = "Screen.width", KeyHeight = "Screen.height", KeyFullScreen = "Screen.fullScreen";

		public static int width => PlayerPrefs.GetInt(KeyWidth, 1280);
		public static int height => PlayerPrefs.GetInt(KeyHeight, 720);

		public static bool fullScreen {
			get { return PlayerPrefs.GetInt(KeyFullScreen, 0) != 0; }
			set { PlayerPrefs.SetInt(KeyFullScreen, value ? 1 : 0); }
		}

		public static Resolution[] resolutions => new[] {
			new Resolution { width = 800, height = 600 },
			new Resolution { width = 1024, height = 768 },
			new Resolution { width = 1280, height = 720 },
			new Resolution { width = 1366, height = 768 },
			new Resolution { width = 1600, height = 900 },
			new Resolution { width = 1920, height = 1080 },
		};

		public static void SetResolution(int width, int height, bool fullscreen) {
			PlayerPrefs.SetInt(KeyWidth, width);
			PlayerPrefs.SetInt(KeyHeight, height);
			fullScreen = fullscreen;
		}
	}

	public class Display {
		private static Display[] s_displays = new Display[0];

		// One per display the driver was given (Engine.DisplayCount).
		public static Display[] displays {
			get {
				if (s_displays.Length != Engine.DisplayCount) {
					s_displays = new Display[Math.Max(Engine.DisplayCount, 1)];
					for (int i = 0; i < s_displays.Length; i++)
						s_displays[i] = new Display();
				}
				return s_displays;
			}
		}

		public int systemWidth => 1920;
		public int systemHeight => 1080;
		// Opens the display; nothing to open headless.
		public void Activate() { }
	}

	public static class QualitySettings {
		private const string Key = "QualitySettings.level";
		public static int GetQualityLevel() => PlayerPrefs.GetInt(Key, 1);
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { PlayerPrefs.SetInt(Key, index); }
	}

	public static class Cursor {
		public static bool visible = true;
	}

	internal static class Platform {
		// For the driver's Reset: statics back to a fresh start (preferences are read again from the file).
		internal static void ResetStatics() {
			PlayerPrefs.Reset();
			GUI.color = Color.white;
			Cursor.visible = true;
			Physics2D.ResetState();
		}
	}
}
