// Stand-in for the Unity engine: Time, Application, PlayerPrefs (a JSON file), Resources (JSON files), Debug, Input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		internal static double m_Time;

		public static float deltaTime { get; internal set; }

		public static float time {
			get { return (float)m_Time; }
		}

		public static int frameCount { get; internal set; }

		// The real clock, whatever the frames say.
		public static float realtimeSinceStartup {
			get { return (float)clock.Elapsed.TotalSeconds; }
		}
	}

	public static class Application
	{
		public static string loadedLevelName { get; internal set; } = "";

		// The scene is replaced at the end of the frame (see Engine.SceneLoader).
		public static void LoadLevel(string name)
		{
			Engine.pendingLevel = name;
		}

		public static void Quit()
		{
			Engine.QuitRequested = true;
		}

		/// <summary>
		/// Unity opens the URL with the system's browser or handler; this stub only logs it.
		/// </summary>
		public static void OpenURL(string url)
		{
			Engine.Log("OpenURL: " + url);
		}

		// From CultureInfo.CurrentUICulture.
		public static SystemLanguage systemLanguage {
			get {
				string code = CultureInfo.CurrentUICulture.Name.Split('-')[0].ToLowerInvariant();
				SystemLanguage language;
				return languages.TryGetValue(code, out language) ? language : SystemLanguage.Unknown;
			}
		}

		/// <summary>
		/// Only these six codes are recognized and any other UI language gives Unknown, where Unity
		/// reports many more languages.
		/// </summary>
		static readonly Dictionary<string, SystemLanguage> languages = new Dictionary<string, SystemLanguage> {
			{ "en", SystemLanguage.English }, { "fr", SystemLanguage.French }, { "de", SystemLanguage.German },
			{ "it", SystemLanguage.Italian }, { "pt", SystemLanguage.Portuguese }, { "es", SystemLanguage.Spanish },
		};
	}

	// Unity's values.
	public enum SystemLanguage
	{
		English = 10, French = 14, German = 15, Italian = 21, Portuguese = 28, Spanish = 34, Unknown = 42
	}

	// In memory, loaded from Engine.PrefsPath (a JSON object) at first use, written back on Save.
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;

		static Dictionary<string, object> Prefs {
			get {
				if (prefs == null) {
					prefs = Load();
				}
				return prefs;
			}
		}

		static Dictionary<string, object> Load()
		{
			Dictionary<string, object> loaded = new Dictionary<string, object>();
			if (Engine.PrefsPath == null || !File.Exists(Engine.PrefsPath)) {
				return loaded;
			}
			try {
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(Engine.PrefsPath))) {
					foreach (JsonProperty p in doc.RootElement.EnumerateObject()) {
						if (p.Value.ValueKind == JsonValueKind.String) {
							loaded[p.Name] = p.Value.GetString();
						} else if (p.Value.ValueKind == JsonValueKind.Number) {
							loaded[p.Name] = p.Value.GetSingle();
						}
					}
				}
			} catch (Exception e) {
				Engine.Log("PlayerPrefs: can't read " + Engine.PrefsPath + ": " + e.Message);
			}
			return loaded;
		}

		internal static void ClearCache()
		{
			prefs = null;
		}

		/// <summary>
		/// Unity also writes PlayerPrefs on its own when the application quits; in this class the
		/// file is written only here.
		/// </summary>
		public static void Save()
		{
			if (Engine.PrefsPath == null) {
				return;
			}
			string dir = Path.GetDirectoryName(Path.GetFullPath(Engine.PrefsPath));
			Directory.CreateDirectory(dir);
			File.WriteAllText(Engine.PrefsPath, JsonSerializer.Serialize(Prefs, new JsonSerializerOptions { WriteIndented = true }));
		}

		public static bool HasKey(string key)
		{
			return Prefs.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			Prefs.Remove(key);
		}

		public static void SetString(string key, string value)
		{
			Prefs[key] = value;
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			object value;
			return Prefs.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
		}

		public static void SetFloat(string key, float value)
		{
			Prefs[key] = value;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			object value;
			return Prefs.TryGetValue(key, out value) && value is float ? (float)value : defaultValue;
		}
	}

	public class TextAsset : Object
	{
		string m_Text;

		public TextAsset(string text)
		{
			m_Text = text;
		}

		public string text {
			get { return m_Text; }
		}
	}

	public static class Resources
	{
		// Engine.ResourcesPath/<path>.json as a TextAsset; null when missing.
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) {
				return null;
			}
			// Only a .json file is looked for, while Unity also finds text assets stored as .txt,
			// .bytes and other text extensions.
			string file = Path.Combine(Engine.ResourcesPath, path + ".json");
			if (!File.Exists(file)) {
				return null;
			}
			TextAsset asset = new TextAsset(File.ReadAllText(file));
			asset.name = Path.GetFileName(path);
			return asset;
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Engine.Log(Text(message));
		}

		public static void LogError(object message)
		{
			Engine.Log("Error: " + Text(message));
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}
	}

	// Set by the host through Engine; the Down/Up flags last one frame.
	public static class Input
	{
		internal static Vector3 m_MousePosition;
		internal static bool mouseHeld;
		internal static bool mouseDown;
		internal static bool mouseUp;
		internal static readonly HashSet<KeyCode> keysPressed = new HashSet<KeyCode>();

		public static Vector3 mousePosition {
			get { return m_MousePosition; }
		}

		/// <summary>
		/// Only the left button (0) is tracked and any other button reads false, unlike Unity,
		/// which also reports the right and middle buttons.
		/// </summary>
		public static bool GetMouseButton(int button)
		{
			return button == 0 && mouseHeld;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && mouseDown;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && mouseUp;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return keysPressed.Contains(key);
		}

		internal static void EndFrame()
		{
			mouseDown = false;
			mouseUp = false;
			keysPressed.Clear();
		}

		internal static void Reset()
		{
			EndFrame();
			mouseHeld = false;
			m_MousePosition = Vector3.zero;
		}
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276
	}
}
