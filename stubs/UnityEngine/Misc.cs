// Stand-in for the Unity engine: Time, Application, PlayerPrefs (a JSON file), Resources (JSON text files), Debug,
// Input (set by the host through Engine) and their enums (a plain engine so the game's scripts run; no renderer).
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

		static readonly Dictionary<string, SystemLanguage> languages = new Dictionary<string, SystemLanguage> {
			{ "af", SystemLanguage.Afrikaans }, { "ar", SystemLanguage.Arabic }, { "eu", SystemLanguage.Basque },
			{ "be", SystemLanguage.Belarusian }, { "bg", SystemLanguage.Bulgarian }, { "ca", SystemLanguage.Catalan },
			{ "zh", SystemLanguage.Chinese }, { "cs", SystemLanguage.Czech }, { "da", SystemLanguage.Danish },
			{ "nl", SystemLanguage.Dutch }, { "en", SystemLanguage.English }, { "et", SystemLanguage.Estonian },
			{ "fo", SystemLanguage.Faroese }, { "fi", SystemLanguage.Finnish }, { "fr", SystemLanguage.French },
			{ "de", SystemLanguage.German }, { "el", SystemLanguage.Greek }, { "he", SystemLanguage.Hebrew },
			{ "hu", SystemLanguage.Hungarian }, { "is", SystemLanguage.Icelandic }, { "id", SystemLanguage.Indonesian },
			{ "it", SystemLanguage.Italian }, { "ja", SystemLanguage.Japanese }, { "ko", SystemLanguage.Korean },
			{ "lv", SystemLanguage.Latvian }, { "lt", SystemLanguage.Lithuanian }, { "nb", SystemLanguage.Norwegian },
			{ "nn", SystemLanguage.Norwegian }, { "no", SystemLanguage.Norwegian }, { "pl", SystemLanguage.Polish },
			{ "pt", SystemLanguage.Portuguese }, { "ro", SystemLanguage.Romanian }, { "ru", SystemLanguage.Russian },
			{ "sr", SystemLanguage.SerboCroatian }, { "hr", SystemLanguage.SerboCroatian }, { "sk", SystemLanguage.Slovak },
			{ "sl", SystemLanguage.Slovenian }, { "es", SystemLanguage.Spanish }, { "sv", SystemLanguage.Swedish },
			{ "th", SystemLanguage.Thai }, { "tr", SystemLanguage.Turkish }, { "uk", SystemLanguage.Ukrainian },
			{ "vi", SystemLanguage.Vietnamese },
		};
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish,
		Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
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
						int i;
						if (p.Value.ValueKind == JsonValueKind.String) {
							loaded[p.Name] = p.Value.GetString();
						} else if (p.Value.ValueKind == JsonValueKind.Number) {
							string raw = p.Value.GetRawText();
							if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && p.Value.TryGetInt32(out i)) {
								loaded[p.Name] = i;
							} else {
								loaded[p.Name] = p.Value.GetSingle();
							}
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

		public static void DeleteAll()
		{
			Prefs.Clear();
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

		public static void SetInt(string key, int value)
		{
			Prefs[key] = value;
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			object value;
			return Prefs.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
		}

		public static void SetFloat(string key, float value)
		{
			Prefs[key] = value;
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		// A whole float comes back from the file as an int; it is still read here.
		public static float GetFloat(string key, float defaultValue)
		{
			object value;
			if (!Prefs.TryGetValue(key, out value)) {
				return defaultValue;
			}
			if (value is float) {
				return (float)value;
			}
			if (value is int) {
				return (int)value;
			}
			return defaultValue;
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

		public static void LogWarning(object message)
		{
			Engine.Log("Warning: " + Text(message));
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

		// A key pressed through Engine.PressKey is down, held and up during one frame.
		public static bool GetKey(KeyCode key)
		{
			return keysPressed.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return keysPressed.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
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
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Menu = 319,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}
}
