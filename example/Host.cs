// The host: does the engine's part for the game's scripts. It builds the scenes from the real classes,
// runs the frames, feeds the input a person would give (one command a line) and shows what a player sees.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Static fields are shared by every Host; the newest Host receives the log lines.
/// </summary>
public class Host
{
	// The views of each scene, one GameObject each, activated in this order.
	static readonly Dictionary<string, Type[]> Scenes = new Dictionary<string, Type[]> {
		{ "Menu", new[] { typeof(MenuViewController), typeof(LocalGameViewController), typeof(SettingsViewController), typeof(QuitGameViewController),
			typeof(LoginMethodViewController), typeof(LoginEmailViewController), typeof(RegisterEmailViewController), typeof(ForgotPasswordController),
			typeof(ConnectOnlineViewController), typeof(AlertViewController) } },
		{ "Layout", new[] { typeof(LayoutViewController), typeof(SearchingGameViewController), typeof(NotificationViewController), typeof(AlertViewController) } },
		{ "Game", new[] { typeof(GameViewController), typeof(FireTool), typeof(EndTurnTool), typeof(ActionFactory), typeof(SettingsViewController), typeof(AlertViewController) } },
		{ "Profile", new[] { typeof(ProfileViewController), typeof(ShopViewController), typeof(LeaderboardViewController), typeof(AlertViewController) } },
	};
	// A field of one of these types gets a child object holding that component.
	static readonly Type[] Parts = { typeof(Text), typeof(Button), typeof(InputField), typeof(Slider), typeof(Toggle), typeof(Image), typeof(Renderer),
		typeof(Canvas), typeof(RectTransform), typeof(LockableScrollRect), typeof(Grid), typeof(Transform) };
	/// <summary>
	/// Asset types made through a constructor that takes one string, passed the field name.
	/// </summary>
	static readonly Type[] Placeholders = { typeof(AudioClip), typeof(Material), typeof(Sprite) };
	/// <summary>
	/// Only fields declared in this assembly are filled by Fill or listed by Show.
	/// </summary>
	static readonly Assembly Game = typeof(Boat).Assembly;
	/// <summary>
	/// Every number is parsed and printed with the invariant culture, so "0.5" means one half
	/// whatever the machine's locale.
	/// </summary>
	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

	/// <summary>
	/// Set by Configure; when not null, the Menu scene also gets a SocketPolicyTester holding this
	/// host.
	/// </summary>
	static string policyHost;
	static Host current;
	/// <summary>
	/// Makes sure Engine.Logged is subscribed only once across Hosts; a second handler would print
	/// each line twice.
	/// </summary>
	static bool logging;

	readonly TextWriter output;
	/// <summary>
	/// The current scene's view components, in Scenes order. BuildScene clears this list, MakeOne
	/// links view-typed fields to it, and a bare show lists it.
	/// </summary>
	readonly List<MonoBehaviour> views = new List<MonoBehaviour>();
	/// <summary>
	/// Set by BuildScene; Execute clears it while running the new scene's extra frames.
	/// </summary>
	bool sceneBuilt;

	/// <summary>Options: [--prefs FILE] [--server HOST:PORT] [--account ID:NAME] [--policy HOST]; the ones not given are cleared.</summary>
	public static void Configure(string[] args)
	{
		// Everything is cleared first, so an option left out of a later Configure does not keep an
		// earlier value.
		Engine.PrefsPath = Online.ServerIP = Engine.AccountId = Engine.AccountName = policyHost = null;
		// Options come in pairs; for example, ["--prefs", "a", "--server"] reaches i = 2 with
		// nothing after it and throws.
		for (int i = 0; i < args.Length; i += 2) {
			if (i + 1 == args.Length) {
				throw new ArgumentException("no value after " + args[i]);
			}
			string value = args[i + 1];
			switch (args[i]) {
			case "--prefs": Engine.PrefsPath = value; break;
			case "--server": Online.ServerIP = value; break;
			case "--policy": policyHost = value; break;
			case "--account":
				// Split at the first colon: "12:a:b" gives id "12" and name "a:b".
				int colon = value.IndexOf(':');
				if (colon < 0) {
					throw new ArgumentException("--account takes ID:NAME");
				}
				Engine.AccountId = value.Substring(0, colon);
				Engine.AccountName = value.Substring(colon + 1);
				break;
			default: throw new ArgumentException("unknown option " + args[i]);
			}
		}
	}

	/// <summary>Starts the game afresh (Engine.Reset), in the Menu scene, one frame run; prints to output.</summary>
	public Host(TextWriter output)
	{
		this.output = output;
		current = this;
		if (!logging) {
			logging = true;
			// The handler goes through current rather than this, so after a new Host is made the
			// lines reach its output.
			Engine.Logged += line => current.OnLogged(line);
		}
		Engine.Reset();
		// Scene loads asked of the engine from here on go through BuildScene.
		Engine.SceneLoader = BuildScene;
		BuildScene("Menu");
		Frame(1f / 30f);
		// The constructor already ran Menu's first frame, so the first Execute must not add extra
		// frames for it.
		sceneBuilt = false;
	}

	public void Run(TextReader input)
	{
		string line;
		// Stops at the end of input or once Execute reports a quit.
		while ((line = input.ReadLine()) != null && Execute(line)) {
		}
	}

	/// <summary>Runs one command line, then one frame; false once the program should end.</summary>
	public bool Execute(string line)
	{
		int hash = line.IndexOf('#');
		// '#' starts a comment: "click A.b # go" becomes "click A.b"; a blank line runs no frame.
		line = (hash >= 0 ? line.Substring(0, hash) : line).Trim();
		if (line.Length == 0 || Engine.QuitRequested) {
			return !Engine.QuitRequested;
		}
		// A null separator array splits on any whitespace.
		string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		// Echoes show the command and its target only; for example, "call A.m 1 2" is echoed as
		// "call A.m".
		string what = w[0] + (w.Length > 1 ? " " + w[1] : "");
		// One frame follows each command; frames sets another count and sleep runs its own frames.
		int frames = 1;
		try {
			switch (w[0]) {
			case "call":
				Print("> " + what + ": " + Call(w[1], w.Skip(2).ToArray()));
				break;
			case "type":
				InputField input = Field<InputField>(w[1]);
				// Takes everything after the field name, inner spaces included: "type A.f two
				// words" types "two words"; no text types an empty string.
				string typed = w.Length > 2 ? line.Substring(line.IndexOf(w[1]) + w[1].Length).Trim() : "";
				InputKeyboardOpener opener = input.GetComponent<InputKeyboardOpener>();
				if (opener != null) {
					// On the field's on-screen keyboard: the opener's coroutine puts the text in during the frame below.
					opener.OpenKeyboard();
					Engine.TypeIntoKeyboard(typed);
				} else {
					input.text = typed;
				}
				Print("> " + line);
				break;
			case "click":
				Button button = Field<Button>(w[1]);
				// A button that isn't interactable is not invoked, as a person couldn't press it.
				if (button.interactable) {
					button.onClick.Invoke();
				}
				Print("> " + what + (button.interactable ? ": ok" : ": not interactable"));
				break;
			case "scroll":
				ScrollRect scroll = Field<ScrollRect>(w[1]);
				// A vertical drag by the given delta, sent as begin, drag and end, the way a real
				// drag arrives.
				PointerEventData drag = new PointerEventData(EventSystem.current) { delta = new Vector2(0f, Number(w[2])) };
				scroll.OnBeginDrag(drag);
				scroll.OnDrag(drag);
				scroll.OnEndDrag(drag);
				Print("> " + line + ": content at y " + scroll.content.anchoredPosition.y.ToString(Inv));
				break;
			case "mouse":
				// The position is set before the button, so a press or release happens at the new
				// point.
				Engine.SetMousePosition(Number(w[2]), Number(w[3]));
				if (w[1] != "move") {
					// Only "down" and "up" change the button; anything else throws
					// ArgumentException, whose message is printed bare.
					Engine.SetMouseButton(w[1] == "down" ? true : w[1] == "up" ? false : throw new ArgumentException("down, move or up"));
				}
				Print("> " + line);
				break;
			case "key":
				// Key names are case-insensitive: "key escape" presses KeyCode.Escape.
				Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
				Print("> " + line);
				break;
			case "frames":
				// "frames 0" runs no frame after this command.
				frames = int.Parse(w[1], Inv);
				Print("> " + line);
				break;
			case "sleep":
				Print("> " + line);
				Stopwatch clock = Stopwatch.StartNew();
				double last = 0;
				// Real time: about every 20 ms one frame runs with the seconds since the last one,
				// so "sleep 100" gives roughly five frames of about 0.02 s.
				while (clock.ElapsedMilliseconds < int.Parse(w[1], Inv) && !Engine.QuitRequested) {
					Thread.Sleep(20);
					double now = clock.Elapsed.TotalSeconds;
					Frame((float)(now - last));
					last = now;
				}
				// sleep already ran its frames in the loop.
				frames = 0;
				break;
			case "show":
				Show(w.Length > 1 ? w[1] : null);
				break;
			default:
				Print("> " + w[0] + ": unknown command (call, type, click, scroll, mouse, key, frames, sleep, show)");
				break;
			}
		} catch (Exception e) {
			// A failing command is reported and its frames still run.
			Print("> " + what + ": error: " + Message(e));
		}
		for (int i = 0; i < frames && !Engine.QuitRequested; i++) {
			Frame(1f / 30f);
		}
		// A scene loaded at the end of that frame gets its first frame too (Start), as a person sees it.
		for (int i = 0; i < 3 && sceneBuilt && !Engine.QuitRequested; i++) {
			sceneBuilt = false;
			Frame(1f / 30f);
		}
		if (Engine.QuitRequested) {
			Print("quit");
		}
		return !Engine.QuitRequested;
	}

	void Frame(float deltaTime)
	{
		try {
			Engine.Frame(deltaTime);
		} catch (Exception e) {
			// A frame that throws is printed and the run goes on.
			Print("error in frame: " + Message(e));
		}
	}

	void OnLogged(string line)
	{
		// Engine.Log writes to Console.Out itself.
		if (output != Console.Out) {
			Print(line);
		}
	}

	void Print(string line)
	{
		// Locking on the writer keeps a log line and a command line from interleaving if they are
		// written from more than one thread.
		lock (output) {
			output.WriteLine(line);
		}
	}

	static string Message(Exception e)
	{
		// Unwraps the reflection wrapper from MethodInfo.Invoke, so the script's own exception is
		// shown.
		while (e is TargetInvocationException && e.InnerException != null) {
			e = e.InnerException;
		}
		// Plain Exception and any ArgumentException print just the message; others get their type
		// name first, as in "NullReferenceException: ...".
		return e.GetType() == typeof(Exception) || e is ArgumentException ? e.Message : e.GetType().Name + ": " + e.Message;
	}

	static float Number(string s)
	{
		return float.Parse(s, Inv);
	}

	// The live component whose type (or a base type) has that name.
	static IEnumerable<MonoBehaviour> Find(string typeName)
	{
		// Matches the type or any base type by name, so a base class name finds all its
		// subclasses; FindOne takes whichever comes first.
		return Object.FindObjectsOfType<MonoBehaviour>().Where(c => {
			for (Type t = c.GetType(); t != null; t = t.BaseType) {
				if (t.Name == typeName) {
					return true;
				}
			}
			return false;
		});
	}

	static MonoBehaviour FindOne(string typeName)
	{
		return Find(typeName).FirstOrDefault() ?? throw new Exception("no " + typeName + " in the scene");
	}

	// TYPE.FIELD of the scene's TYPE component.
	static T Field<T>(string typeDotField) where T : class
	{
		// Only the first and the last part are used: "A.B.c" reads field c of the A component.
		string[] parts = typeDotField.Split('.');
		MonoBehaviour c = FindOne(parts[0]);
		FieldInfo f = c.GetType().GetField(parts[parts.Length - 1]) ?? throw new Exception("no field " + typeDotField);
		// A null field and a field of another type both end in the "is not a" error.
		return f.GetValue(c) as T ?? throw new Exception(typeDotField + " is not a " + typeof(T).Name);
	}

	static string Call(string typeDotMethod, string[] args)
	{
		string[] parts = typeDotMethod.Split('.');
		MonoBehaviour c = FindOne(parts[0]);
		string name = parts[parts.Length - 1];
		// Public instance methods of that name, inherited ones included, tried in reflection
		// order.
		MethodInfo[] methods = c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == name).ToArray();
		if (methods.Length == 0) {
			throw new Exception("no method " + typeDotMethod);
		}
		foreach (MethodInfo m in methods) {
			ParameterInfo[] ps = m.GetParameters();
			// An overload fits when the argument count lies between its required and total
			// parameter counts.
			if (args.Length > ps.Length || args.Length < ps.Count(p => !p.IsOptional)) {
				continue;
			}
			object[] values;
			try {
				// Missing trailing arguments take the parameter's default value.
				values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
			} catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException) {
				continue;
			}
			object result = m.Invoke(c, values);
			// void prints "ok", a null result "null", others in the invariant culture, such as
			// 0.5f as "0.5".
			return m.ReturnType == typeof(void) ? "ok" : result == null ? "null" : System.Convert.ToString(result, Inv);
		}
		throw new Exception("no " + typeDotMethod + " taking (" + string.Join(", ", args) + ")");
	}

	static object Convert(string s, Type t)
	{
		// The word null passes a null reference; a value-type parameter tries to parse it instead.
		if (s == "null" && !t.IsValueType) {
			return null;
		}
		if (t == typeof(string)) {
			return s;
		}
		if (t.IsEnum) {
			// Enum names are case-insensitive.
			return Enum.Parse(t, s, true);
		}
		try {
			// Covers the primitive types, as "3" for int or "true" for bool.
			return System.Convert.ChangeType(s, t, Inv);
		} catch (InvalidCastException) {
			// A type with no conversion becomes a FormatException, so Call tries the next
			// overload.
			throw new FormatException();
		}
	}

	//
	// Scenes
	//

	void BuildScene(string name)
	{
		views.Clear();
		// A copy, so adding the tester does not change the Scenes table.
		List<Type> types = Scenes[name].ToList();
		if (name == "Menu" && policyHost != null) {
			types.Add(typeof(SocketPolicyTester));
		}
		// Inactive while they are built, so Awake and OnEnable find their fields set.
		foreach (Type t in types) {
			GameObject go = new GameObject(t.Name);
			go.SetActive(false);
			views.Add((MonoBehaviour)go.AddComponent(t));
		}
		// Every view is filled before any is activated, so each reference already exists when the
		// first Awake runs.
		foreach (MonoBehaviour view in views) {
			Fill(view);
			if (view is LocalPlayerTool) {
				// Tools start off; GameViewController switches the fire and end-turn tools on for
				// a local turn.
				view.enabled = false;
			}
			if (view is SocketPolicyTester tester) {
				tester.policyHost = policyHost;
			}
			if (view is LeaderboardViewController leaderboard) {
				// The list sizes itself, becomes the scroll content and sits in a 400-high
				// viewport, so the scroll command has something to move.
				leaderboard.leaderboardList.gameObject.AddComponent<ContentSizeFitter>();
				leaderboard.scrollRect.content = leaderboard.leaderboardList;
				leaderboard.scrollRect.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 400f);
			}
		}
		foreach (MonoBehaviour view in views) {
			// Activation follows Scenes order, which sets the order of Awake and OnEnable.
			view.gameObject.SetActive(true);
		}
		Print("scene " + name);
		sceneBuilt = true;
	}

	// Sets the public fields of a game script as its scene or prefab would (value fields first: prefabs may need them).
	void Fill(Component c)
	{
		// A stable sort puts value fields first; for example, LeaderboardViewController.cellHeight
		// is 40 before its cell prefab reads it.
		IEnumerable<FieldInfo> fields = c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
			.Where(f => f.DeclaringType.Assembly == Game).OrderBy(f => f.FieldType.IsValueType ? 0 : 1);
		foreach (FieldInfo f in fields) {
			object value = Make(c, f);
			// Null means there is nothing to make, and the field keeps its own initial value.
			if (value != null) {
				f.SetValue(c, value);
			}
		}
	}

	object Make(Component owner, FieldInfo f)
	{
		Type t = f.FieldType;
		// Special cases keyed by "Type.field" come before the general rules.
		switch (owner.GetType().Name + "." + f.Name) {
		case "LeaderboardViewController.cellHeight": return 40f;
		case "Grid.pirateBoats": return false;
		case "GameViewController.playerBGrid":
			Component grid = Part(owner.transform, f.Name, t);
			// The second grid sits 20 units along x; a grid spans local 0 to 9, so the two boards
			// don't overlap.
			grid.transform.localPosition = new Vector3(20f, 0f, 0f);
			return grid;
		case "ActionFactory.fireActionPrefab": return Prefab("FireAction", typeof(FireAction), false);
		case "ShopViewController.shopCellPrefab": return Prefab("ShopCell", typeof(ShopCell), true);
		case "LeaderboardViewController.leaderboardCellPrefab":
			RectTransform cell = (RectTransform)Prefab("LeaderboardCell", typeof(LeaderboardCell), true);
			cell.sizeDelta = new Vector2(0f, ((LeaderboardViewController)owner).cellHeight);
			return cell;
		// One boat prefab per type, 0 to 4.
		case "Grid.boatPrefabs": return Enumerable.Range(0, 5).Select(BoatPrefab).ToArray();
		}
		if (t.IsArray) {
			// Arrays get five elements named by field and index, such as "x0" to "x4"; if the
			// first can't be made, the field is left alone.
			Array array = Array.CreateInstance(t.GetElementType(), 5);
			for (int i = 0; i < array.Length; i++) {
				array.SetValue(MakeOne(owner, t.GetElementType(), f.Name + i), i);
			}
			return array.GetValue(0) == null ? null : array;
		}
		return MakeOne(owner, t, f.Name);
	}

	object MakeOne(Component owner, Type t, string name)
	{
		if (t == typeof(GameObject)) {
			GameObject go = Child(owner.transform, name);
			// Objects named ...Panel, spinner, aimMarker or processingLayout start hidden; any
			// other is shown. For example, gameOverPanel is hidden until the game ends.
			go.SetActive(!(name.EndsWith("Panel") || name == "spinner" || name == "aimMarker" || name == "processingLayout"));
			if (name == "spinner") {
				go.AddComponent<Spinner>();
			}
			return go;
		}
		if (Parts.Contains(t)) {
			return Part(owner.transform, name, t);
		}
		if (Placeholders.Contains(t)) {
			return Activator.CreateInstance(t, name);
		}
		// Another view of the scene, or nothing.
		return typeof(MonoBehaviour).IsAssignableFrom(t) ? views.FirstOrDefault(t.IsInstanceOfType) : null;
	}

	static GameObject Child(Transform parent, string name)
	{
		GameObject go = new GameObject(name);
		// worldPositionStays false keeps the child's local position at the parent's origin.
		go.transform.SetParent(parent, false);
		return go;
	}

	// A child object holding a component of type t (a RectTransform one for UI); game scripts get their fields too.
	Component Part(Transform parent, string name, Type t)
	{
		GameObject go = Child(parent, name);
		// UI parts get a RectTransform; Renderer, Grid and Transform parts keep a plain Transform.
		if (t != typeof(Renderer) && t != typeof(Grid) && t != typeof(Transform)) {
			go.AddComponent<RectTransform>();
		}
		// A Transform or RectTransform field gets the child's own transform, which is the
		// RectTransform just added in the second case.
		Component c = t == typeof(Transform) || t == typeof(RectTransform) ? go.transform : go.AddComponent(t);
		if (c is Button) {
			go.AddComponent<ButtonSound>().clip = new AudioClip("click");
		}
		if (c is InputField) {
			// type looks for this opener to go through the on-screen keyboard.
			go.AddComponent<InputKeyboardOpener>();
		}
		if (c is Renderer renderer) {
			renderer.sharedMaterial = new Material(name);
		}
		if (t.Assembly == Game) {
			// A game script part such as Grid has its own fields filled too, so it gets boat
			// prefabs and an aim marker.
			Fill(c);
		}
		return c;
	}

	Transform Prefab(string name, Type t, bool ui)
	{
		GameObject go = Engine.NewPrefab(name);
		if (ui) {
			// UI prefabs need a RectTransform; the leaderboard cell is cast to one.
			go.AddComponent<RectTransform>();
		}
		Fill(go.AddComponent(t));
		return go.transform;
	}

	// Boat of type t: its length's collider, child 0 the floating hull with body and sail, two cannons, two hidden fires.
	Transform BoatPrefab(int type)
	{
		// Lengths by type: 2, 3, 3, 4, 5.
		int length = new[] { 2, 3, 3, 4, 5 }[type];
		GameObject go = Engine.NewPrefab("Boat" + type);
		Boat boat = go.AddComponent<Boat>();
		boat.type = type;
		boat.length = length;
		BoxCollider box = go.AddComponent<BoxCollider>();
		// The boat runs along local z; length 4 gives centre z 1.5 and size 4, covering z from
		// -0.5 to 3.5.
		box.center = new Vector3(0f, 0f, (length - 1) / 2f);
		box.size = new Vector3(1f, 1f, length);
		Transform hull = Child(go.transform, "hull").transform;
		boat.classicMaterial = new Material("classicMaterial");
		boat.pirateMaterial = new Material("pirateMaterial");
		boat.bodyRenderer = Child(hull, "body").AddComponent<Renderer>();
		boat.sailRenderer = Child(hull, "sail").AddComponent<Renderer>();
		boat.bodyRenderer.sharedMaterial = boat.sailRenderer.sharedMaterial = boat.classicMaterial;
		boat.canonPos = new Transform[2];
		boat.fires = new GameObject[2];
		for (int i = 0; i < 2; i++) {
			boat.canonPos[i] = Child(go.transform, "canonPos" + i).transform;
			// The cannons sit over the first and last cells: z 0 and z length-1.
			boat.canonPos[i].localPosition = new Vector3(0f, 0.5f, i * (length - 1));
			boat.fires[i] = Child(go.transform, "fire" + i);
			boat.fires[i].SetActive(false);
		}
		boat.canonExplosionPrefab = Engine.NewPrefab("canonExplosion").transform;
		// On the hull, so it does not undo the sinking of the boat itself.
		hull.gameObject.AddComponent<Floating>();
		return go.transform;
	}

	//
	// show
	//

	void Show(string typeName)
	{
		// With no name, the scene's views that are not destroyed; with a name, every live match.
		List<MonoBehaviour> shown = typeName == null ? views.Where(v => v != null).ToList() : Find(typeName).ToList();
		if (shown.Count == 0) {
			Print("> show " + typeName + ": none in the scene");
		}
		foreach (MonoBehaviour c in shown) {
			Print(c.GetType().Name + (c.enabled ? "" : " (disabled)"));
			// A component that is itself a Grid draws its board before its fields.
			if (c is Grid own) {
				DrawGrid(own);
			}
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.DeclaringType.Assembly == Game)) {
				object v = f.GetValue(c);
				string seen = Describe(v);
				if (seen != null) {
					Print("  " + f.Name + ": " + seen);
				}
				// Grid fields are drawn below their name; a destroyed grid compares equal to null
				// and is skipped.
				if (v is Grid grid && grid != null) {
					Print("  " + f.Name + ":");
					DrawGrid(grid);
				}
			}
		}
	}

	static string Describe(object v)
	{
		Component c = v as Component;
		// activeSelf shows the component's own object only; a hidden parent is not reported.
		string hidden = c != null && !c.gameObject.activeSelf ? " (hidden)" : "";
		switch (v) {
		case GameObject go: return go.activeSelf ? "shown" : "hidden";
		case Text text: return "\"" + text.text + "\"" + hidden;
		case InputField input: return "\"" + input.text + "\"" + hidden;
		case Button button: return (button.interactable ? "interactable" : "not interactable") + hidden;
		case Slider slider: return slider.value.ToString("0.###", Inv) + hidden;
		case Toggle toggle: return (toggle.isOn ? "on" : "off") + hidden;
		case Canvas canvas: return canvas.gameObject.activeSelf ? "shown" : "hidden";
		// Other values return null and aren't printed.
		default: return null;
		}
	}

	// Row 9 on top: '.' water, 'B' boat ('R' tinted red), 'o' miss, 'X' hit, '#' sunk boat, '+' aimed cell.
	void DrawGrid(Grid grid)
	{
		char[,] cells = new char[10, 10];
		for (int i = 0; i < 100; i++) {
			cells[i % 10, i / 10] = '.';
		}
		for (int i = 0; i < grid.transform.childCount; i++) {
			Boat boat = grid.transform.GetChild(i).GetComponent<Boat>();
			if (boat == null) {
				continue;
			}
			// Sunk comes first, then the red tint; tint is read from the body's material colour.
			char mark = boat.destroyed ? '#' : boat.bodyRenderer.material.color == Color.red ? 'R' : 'B';
			int dc = boat.rotation == 90 ? 1 : boat.rotation == 270 ? -1 : 0;
			// The same directions as Grid's cell rules: a length-3 boat at (2, 3) with rotation 90
			// covers (2, 3), (3, 3) and (4, 3).
			int dr = boat.rotation == 0 ? 1 : boat.rotation == 180 ? -1 : 0;
			for (int k = 0; k < boat.length; k++) {
				// Parts off the board are clipped by Mark.
				Mark(cells, boat.col + k * dc, boat.row + k * dr, mark);
			}
		}
		CellState[,] state = grid.GridState;
		for (int i = 0; state != null && i < 100; i++) {
			CellState s = state[i % 10, i / 10];
			if (s == CellState.WATER_SHOT) {
				cells[i % 10, i / 10] = 'o';
			} else if (s > CellState.WATER_SHOT && cells[i % 10, i / 10] != '#') {
				cells[i % 10, i / 10] = 'X';
			}
		}
		if (grid.aimMarker != null && grid.aimMarker.activeSelf) {
			Vector3 p = grid.transform.InverseTransformPoint(grid.aimMarker.transform.position);
			// Grid.Aim puts cell (c, r) at local (c, 0, r), so rounding the marker's local x and z
			// gives the cell back.
			Mark(cells, Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.z), '+');
		}
		// Row 9 is printed first, so row 0 ends up at the bottom.
		for (int row = 9; row >= 0; row--) {
			char[] line = new char[10];
			for (int col = 0; col < 10; col++) {
				line[col] = cells[col, row];
			}
			Print("    " + row + " " + new string(line));
		}
		Print("      0123456789  (col; row 9 on top)");
	}

	static void Mark(char[,] cells, int col, int row, char mark)
	{
		// Anything outside 0..9 on either axis is dropped.
		if (col >= 0 && col < 10 && row >= 0 && row < 10) {
			cells[col, row] = mark;
		}
	}
}
