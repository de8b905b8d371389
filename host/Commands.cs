// The host's commands, one a line: scene, add, press, set, key, wait, yes, print, show (see README.md).
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Host
{
    public class Commands
    {
        /// <summary>
        /// Loaded once, when the class is first used. GameType and the UIStuff lookups search this
        /// assembly by full type name before anything else.
        /// </summary>
        static readonly Assembly Game = Assembly.Load("Game");
        /// <summary>
        /// Every report, error and unknown-command message goes to this writer. The static helpers
        /// have no access to it, so only Run, Print and the Show family write text.
        /// </summary>
        readonly TextWriter output;

        public Commands(TextWriter output) { this.output = output; }

        /// <summary>
        /// One input line is one command. Whatever a handler throws is caught below and becomes a
        /// single "error:" line, so a bad command never ends Program's read loop.
        /// </summary>
        public void Run(string line)
        {
            // The line splits into at most two parts, so the rest keeps its inner spaces for the
            // handler. For example, "set Chat.field hello world" gives "set" and "Chat.field hello
            // world".
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # do nothing, so a command script can hold
            // comments.
            if (parts.Length == 0 || parts[0].StartsWith("#")) return;
            // A command with no argument gets an empty rest rather than null.
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                switch (parts[0])
                {
                    case "scene": LoadScene(rest); break;
                    case "add": Add(rest); break;
                    case "press": Press(rest); break;
                    case "set": Set(rest); break;
                    case "key": Key(rest); break;
                    // The number is parsed with the invariant culture, so "0.5" works whatever the
                    // machine's locale is.
                    case "wait": Engine.Run(Number(rest)); break;
                    case "yes": Yes(); break;
                    // Print takes a path written with spaces and turns it into dots. "print Player
                    // hp" becomes "Player.hp", so a name that contains a space cannot be printed.
                    case "print": Print(rest.Replace(' ', '.')); break;
                    case "show": Show(); break;
                    case "open": Open(rest, true); break;
                    case "close": Open(rest, false); break;
                    case "join": Peers.Join(rest); break;
                    case "leave": Peers.Leave(rest); break;
                    case "session": Peers.Session(rest); break;
                    case "fail": Peers.Fail(rest); break;
                    case "rpc": Peers.Rpc(rest); break;
                    default: output.WriteLine("unknown command: " + parts[0]); break;
                }
            }
            catch (Exception e)
            {
                // Methods run through MethodInfo.Invoke report their exceptions wrapped in
                // TargetInvocationException. Showing the inner message keeps the reason the game
                // code gave.
                output.WriteLine("error: " + (e is TargetInvocationException t ? t.InnerException : e).Message);
            }
        }

        /// <summary>
        /// Uses the invariant culture. Text that is not a number throws FormatException, which Run
        /// prints as an error.
        /// </summary>
        static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// Unity finishes a scene load on the following frame, so the Step afterwards is what makes
        /// the new scene's objects present for the next command.
        /// </summary>
        static void LoadScene(string name)
        {
            // A whole number is a build index ("scene 1"). Anything else is a scene name.
            if (int.TryParse(name, out var index)) SceneManager.LoadScene(index);
            else SceneManager.LoadScene(name);
            Engine.Step();
        }

        /// <summary>
        /// The Game assembly is tried first, which needs the namespace-qualified name. After that,
        /// any type in Engine's assembly whose simple name matches is used. If neither has the
        /// name, an ArgumentException is thrown.
        /// </summary>
        public static Type GameType(string name) =>
            Game.GetType(name) ?? typeof(Engine).Assembly.GetTypes().FirstOrDefault(t => t.Name == name)
            ?? throw new ArgumentException("no class " + name);

        /// <summary>
        /// Looks first among components on active objects, where a Behaviour must also be enabled
        /// and other components always qualify. Only then does it fall back to any instance,
        /// inactive ones included. Which match comes first depends on FindObjectsOfType's order.
        /// </summary>
        public static Component Find(Type type) =>
            (Component)Object.FindObjectsOfType<Component>(false).FirstOrDefault(c => type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled))
            ?? (Component)Object.FindObjectsOfType<Component>(true).FirstOrDefault(type.IsInstanceOfType)
            ?? throw new ArgumentException("no " + type.Name + " in the scene");

        /// <summary>Puts an object with those components in the scene, as a scene file would hold it (`add Animator AnimatorDebug`); one
        /// with a NetworkBehaviour gets a NetworkObject that the running session registers, as it registers a scene's network objects.</summary>
        public static Component Add(string spec)
        {
            // Words containing '=' set fields, and the rest are class names. For "add Animator
            // AnimatorDebug speed=2", the types are Animator and AnimatorDebug and the single
            // assignment is speed=2.
            var words = spec.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var types = words.Where(w => !w.Contains('=')).Select(GameType).ToArray();
            // The callback passed to Build fills this array, and it is read after Build returns.
            Component[] components = null;
            Engine.Build(() =>
            {
                // The object is named after the first class, and that class's component is the one
                // returned.
                var go = new GameObject(types[0].Name);
                components = types.Select(go.AddComponent).ToArray();
                // The NetworkObject is added only when at least one component is a
                // NetworkBehaviour, and only after all the listed components.
                if (components.Any(c => c is Fusion.NetworkBehaviour)) go.AddComponent<Fusion.NetworkObject>();
                foreach (var pair in words.Where(w => w.Contains('=')))
                {
                    var eq = pair.IndexOf('=');
                    // The value goes to the first component, in the order given, that has a field
                    // with that name. Convert gets the new object's transform, so any placeholder
                    // made for a reference is parented under it.
                    var (component, field) = components.Select(c => (c, Serialized.Field(c.GetType(), pair.Substring(0, eq)))).FirstOrDefault(x => x.Item2 != null);
                    if (field == null) throw new ArgumentException("no field " + pair.Substring(0, eq));
                    field.SetValue(component, Convert(pair.Substring(eq + 1), field.FieldType, go.transform));
                }
                // Runs after the explicit assignments, so only fields still left empty get arrays
                // or blank objects.
                foreach (var c in components) FillPlaceholders(c);
            });
            // All components share one GameObject, so the NetworkObject is taken from the first.
            // Without a runner the object stays unregistered.
            if (components.Any(c => c is Fusion.NetworkBehaviour) && CommonVars.netRunner != null) CommonVars.netRunner.Attach(components[0].GetComponent<Fusion.NetworkObject>());
            Engine.Step();
            return components[0];
        }

        /// <summary>
        /// Follows Unity's rule for serialized fields: an instance field that is not readonly and
        /// not [NonSerialized], and is either public or marked [SerializeField].
        /// </summary>
        static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)));

        /// <summary>Unity never leaves a serialized array null, and a reference the scene left unset here gets a blank object.</summary>
        public static void FillPlaceholders(Component component)
        {
            // Walks from the component's own class through its base classes. It stops at the first
            // type that belongs to Engine's assembly. DeclaredOnly makes each class report only
            // its own fields, so private fields of base classes are reached too and none are
            // visited twice.
            for (var t = component.GetType(); t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(IsSerialized))
                {
                    // A field is left alone when it holds a value. A destroyed or missing Unity
                    // object compares equal to null through Unity's overloaded ==, so such a field
                    // counts as unset and is refilled.
                    if (f.GetValue(component) != null && !(f.GetValue(component) is Object o && o == null)) continue;
                    // Arrays get an empty array of their element type. Unity object references get
                    // a placeholder. Fields of any other type stay null.
                    if (f.FieldType.IsArray) f.SetValue(component, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (typeof(Object).IsAssignableFrom(f.FieldType)) f.SetValue(component, Placeholder(f.FieldType, f.Name, component.transform));
                }
        }

        /// <summary>
        /// Returns null for abstract types, so the caller leaves the field unset.
        /// </summary>
        static Object Placeholder(Type type, string name, Transform parent)
        {
            // A GameObject or component gets a new child object named after the field. SetParent
            // with false keeps its local position at zero. A null parent leaves the object at the
            // scene root.
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                var go = new GameObject(name);
                go.transform.SetParent(parent, false);
                if (type == typeof(GameObject)) return go;
                // Every GameObject already has a Transform, so the new object's own transform is
                // returned instead of adding a second one.
                return type == typeof(Transform) ? go.transform : go.AddComponent(type);
            }
            // Other Unity objects, such as assets, are created only when they have a public
            // parameterless constructor. Otherwise the result is null.
            if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
            var asset = (Object)Activator.CreateInstance(type);
            asset.name = name;
            return asset;
        }

        /// <summary>
        /// The order of checks decides how text is read. A string is used as is, a bool goes
        /// through bool.Parse, and an enum name is matched case-insensitively. Anything not matched
        /// by a branch goes to ChangeType with the invariant culture.
        /// </summary>
        static object Convert(string text, Type type, Transform parent)
        {
            if (type == typeof(string)) return text;
            if (type == typeof(bool)) return bool.Parse(text);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(Vector3))
            {
                // Takes comma-separated numbers, so "1,2.5,0" gives (1, 2.5, 0). Values after the
                // third are ignored.
                var v = text.Split(',').Select(Number).ToArray();
                return new Vector3(v[0], v[1], v[2]);
            }
            if (type == typeof(Vector2))
            {
                var v = text.Split(',').Select(Number).ToArray();
                return new Vector2(v[0], v[1]);
            }
            if (type.IsArray)
            {
                var element = type.GetElementType();
                // For an array of Unity objects, the text is a count. "3" for a Sprite[] gives
                // placeholders named Sprite0, Sprite1 and Sprite2. Any other array takes
                // ';'-separated items, each converted in turn, so "1;2;3" fills an int[].
                var items = typeof(Object).IsAssignableFrom(element)
                    ? Enumerable.Range(0, int.Parse(text)).Select(i => (object)Placeholder(element, element.Name + i, parent)).ToArray()
                    : text.Split(';').Select(s => Convert(s, element, parent)).ToArray();
                var array = Array.CreateInstance(element, items.Length);
                for (int i = 0; i < items.Length; i++) array.SetValue(items[i], i);
                return array;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                // A reference is looked up by object name in the active scene. If nothing has that
                // name, a placeholder with that name is made. If the named object lacks the
                // component type, GetComponent returns null.
                var named = GameObject.Find(text);
                if (named == null) return Placeholder(type, text, parent);
                return type == typeof(GameObject) ? named : named.GetComponent(type);
            }
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A path is Class, then members, then a last member. The result is the object owning the
        /// last member, that member, and its declared type. Print and Set then read or write the
        /// member on that object.
        /// </summary>
        static (object target, MemberInfo member, Type type) Resolve(string path)
        {
            var names = path.Split('.');
            var type = GameType(names[0]);
            // A static class, or a first member that is a static field or property, needs no
            // instance. In that case the target is null. Otherwise the first matching component
            // found in the scene is used.
            object target = type.IsAbstract && type.IsSealed || Member(type, names[1]).Item1 is FieldInfo { IsStatic: true } or PropertyInfo { GetMethod.IsStatic: true } ? null : Find(type);
            for (int i = 1; i < names.Length - 1; i++)
            {
                // A number picks an element of an array or list (e.g. QuickChat.quickChatFields.2.text).
                if (target is IList list && int.TryParse(names[i], out var index))
                {
                    target = list[index];
                    // A null element keeps the previous type, so the next lookup still has a type
                    // to search.
                    type = target?.GetType() ?? type;
                    continue;
                }
                // A dictionary key is looked up only when it is present. Otherwise the name falls
                // through to an ordinary member lookup.
                if (target is IDictionary map && map.Contains(names[i])) { target = map[names[i]]; continue; }
                var (m, mt) = Member(target?.GetType() ?? type, names[i]);
                target = m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);
                // The runtime type is preferred, so members that only a subclass declares are
                // still found. The declared type is used only when the value is null.
                type = target?.GetType() ?? mt;
            }
            var (last, lastType) = Member(target?.GetType() ?? type, names[^1]);
            return (target, last, lastType);
        }

        /// <summary>
        /// A serialized field is tried first. After that comes a property of any visibility, static
        /// or instance, with inherited statics included. If neither exists, an ArgumentException
        /// names the member and the type.
        /// </summary>
        static (MemberInfo, Type) Member(Type type, string name)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            var f = Serialized.Field(type, name);
            if (f != null) return (f, f.FieldType);
            var p = type.GetProperty(name, all) ?? throw new ArgumentException("no member " + name + " on " + type.Name);
            return (p, p.PropertyType);
        }

        static object Get(object target, MemberInfo m) => m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);

        /// <summary>A button's click: the public method on the first active component of the class.</summary>
        static void Press(string spec) => Call(spec, Find, null);

        /// <summary>Runs Class.Method with the line's arguments on find(class); optional parameters left out take their defaults.
        /// With an RpcInfo (an RPC from another peer) only [Rpc] methods, private ones too, and their RpcInfo is that one.</summary>
        public static void Call(string spec, Func<Type, Component> find, Fusion.RpcInfo? info)
        {
            // Uses LastIndexOf, so the class part may contain dots of its own, as in
            // "Some.Namespace.Class.Method".
            var words = spec.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var dot = words[0].LastIndexOf('.');
            var type = GameType(words[0].Substring(0, dot));
            var name = words[0].Substring(dot + 1);
            // Arguments are split on spaces; one in double quotes may hold spaces ("Almond Water").
            var args = words.Length > 1 ? System.Text.RegularExpressions.Regex.Matches(words[1], "\"([^\"]*)\"|\\S+")
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray() : new string[0];
            // Non-public methods are searched only when an RpcInfo is given, and then only those
            // marked [Rpc].
            var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | (info == null ? 0 : BindingFlags.NonPublic))
                .Where(m => m.Name == name && (info == null || m.IsDefined(typeof(Fusion.RpcAttribute)))).ToList();
            // The method is chosen in this order: first an exact argument count; then a
            // single-string parameter that takes the whole raw argument text; then a method whose
            // required count is at most the given count and whose total count is at least it. For
            // "Shop.Buy Almond Water", when no two-parameter Buy exists, a Buy(string) receives
            // "Almond Water".
            var method = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length);
            // A method taking one text gets the whole rest of the line (e.g. a link's name with spaces).
            if (method == null && args.Length > 1 && (method = methods.FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(string))) != null)
                args = new[] { words[1] };
            method ??= methods.FirstOrDefault(m => m.GetParameters().Count(p => !p.IsOptional) <= args.Length && args.Length <= m.GetParameters().Length);
            if (method == null) throw new ArgumentException("no " + (info == null ? "public method " : "RPC ") + name + " with " + args.Length + " arguments");
            // A static method runs without a target, and find is not called.
            var target = method.IsStatic ? null : find(type);
            // Parameters past the given arguments are filled here. An RpcInfo parameter receives
            // the peer's info when there is one; any other gets its declared default. Converted
            // arguments have no parent, so placeholders go to the scene root.
            var values = method.GetParameters().Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType, null)
                : p.ParameterType == typeof(Fusion.RpcInfo) && info != null ? info.Value : p.DefaultValue).ToArray();
            var result = method.Invoke(target, values);
            // A method returning IEnumerator does nothing until it is iterated. It is therefore
            // started as a coroutine on its component, which is possible only when that component
            // is a MonoBehaviour.
            if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            Engine.Step();
        }

        /// <summary>Fills an input field's text, a toggle, a slider, a dropdown, or a plain field.</summary>
        static void Set(string spec)
        {
            // The first word is the path, and all the remaining text, spaces included, is the
            // value. With no value, the text is empty.
            var words = spec.Split(' ', 2);
            var text = words.Length > 1 ? words[1] : "";
            var (target, member, type) = Resolve(words[0]);
            var widget = Get(target, member);
            // Only a live Unity object is treated as a widget. A null value or a plain value
            // instead replaces the member itself.
            if (widget is Object o && o != null)
            {
                // isOn is tried before value and value before text. A toggle is therefore
                // switched, a slider or dropdown gets a number, and an input field gets its text.
                // Only public instance properties count.
                var p = new[] { "isOn", "value", "text" }.Select(n => widget.GetType().GetProperty(n)).FirstOrDefault(x => x != null && x.CanWrite);
                if (p == null) throw new ArgumentException(type.Name + " holds no text, value or isOn");
                p.SetValue(widget, Convert(text, p.PropertyType, null));
                // Typing into a field ends with leaving it, which ends its edit.
                if (widget is TMP_InputField field) field.onEndEdit.Invoke(field.text);
            }
            else if (member is FieldInfo f) f.SetValue(target, Convert(text, f.FieldType, null));
            else ((PropertyInfo)member).SetValue(target, Convert(text, type, null));
            // Advances one frame, so listeners and Update code react before the next command.
            Engine.Step();
        }

        /// <summary>Holds a key, an axis (name=value) or an InputManager flag for a number of frames.</summary>
        static void Key(string spec)
        {
            // When there is more than one word, the last word is the frame count. "key forward+run
            // 300" holds W and LeftShift for 300 frames. A lone word is held for one frame.
            var words = spec.Split(' ');
            int frames = words.Length > 1 ? int.Parse(words[^1]) : 1;
            // Surrounding double quotes are stripped from the key name.
            var name = (words.Length > 1 ? string.Join(" ", words.Take(words.Length - 1)) : words[0]).Trim('"');
            var keys = name.Split('+').Select(n => n.Trim()).ToArray();
            for (int i = 0; i < frames; i++)
            {
                // The keys are set down again on every frame, before each step.
                foreach (var k in keys) Hold(k, true);
                Engine.Step();
            }
            // Keys are released only after the last held frame. The extra step lets the game see
            // the release on a frame of its own.
            foreach (var k in keys) Hold(k, false);
            Engine.Step();
        }

        /// <summary>Presses or releases one key, axis (name=value) or flag; `key forward+run 300` holds several together.</summary>
        static void Hold(string name, bool down)
        {
            // A name such as "Horizontal=0.5" sets that axis to 0.5 while held and back to 0 on
            // release. A name with '=' at its start is treated as a key instead.
            var eq = name.IndexOf('=');
            if (eq > 0) Input.SetAxis(name.Substring(0, eq), down ? Number(name.Substring(eq + 1)) : 0);
            else Input.SetKey(KeyFor(name), down);
        }

        /// <summary>The keyboard key behind each InputManager flag (InputManager reads these keys).</summary>
        static readonly System.Collections.Generic.Dictionary<string, string> Flags = new System.Collections.Generic.Dictionary<string, string>
        {
            ["forward"] = "W", ["backward"] = "S", ["left"] = "A", ["right"] = "D", ["run"] = "LeftShift", ["jump"] = "Space",
            ["horn"] = "H", ["use"] = "E", ["pause"] = "P", ["inventory"] = "Tab", ["switchWeapons"] = "Q"
        };

        /// <summary>
        /// Flag names map to keys, so "jump" gives "Space". Any other name passes through as a key
        /// name, so "F" stays "F". The lookup is case-sensitive.
        /// </summary>
        static string KeyFor(string name) => Flags.TryGetValue(name, out var key) ? key : name;

        /// <summary>
        /// Looked up on every use. It is null when the Game assembly has no such type.
        /// </summary>
        static Type UIStuff => Game.GetType("UIStuff");

        /// <summary>
        /// Reads a public static field of UIStuff. It returns null when the type or the field is
        /// missing.
        /// </summary>
        static object Static(string name) => UIStuff?.GetField(name)?.GetValue(null);

        static void Yes()
        {
            var panel = Static("yesNoPanel") as GameObject;
            // Fails unless the panel exists and is active along with all its parents.
            if (panel == null || !panel.activeInHierarchy) { throw new InvalidOperationException("no yes/no panel is open"); }
            var setter = Game.GetType("UIStuffSetter");
            // The yes button closes its panel, then runs the action (which may open the next prompt).
            panel.SetActive(false);
            // YesAction is called on the setter's first found instance.
            setter.GetMethod("YesAction").Invoke(Find(setter), null);
            Engine.Step();
        }

        void Print(string path)
        {
            var (target, member, _) = Resolve(path);
            output.WriteLine(path + " = " + Format(Get(target, member)));
        }

        /// <summary>
        /// Null and destroyed Unity objects both print "null". A string is matched before
        /// IEnumerable because a string is also a sequence of characters. Collections print
        /// recursively, so an int[] of 1 and 2 prints "[1, 2]". Formattable values use the
        /// invariant culture, so 0.5f prints "0.5".
        /// </summary>
        static string Format(object value) => value switch
        {
            null => "null",
            Object o when o == null => "null",
            string s => s,
            IEnumerable e => "[" + string.Join(", ", e.Cast<object>().Select(Format)) + "]",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };

        /// <summary>
        /// Reads a public "text" property by reflection, so any widget type holding text works. It
        /// returns null when the field, the object or the property is missing.
        /// </summary>
        static string Text(string field) => Static(field)?.GetType().GetProperty("text")?.GetValue(Static(field)) as string;

        /// <summary>Shows (or hides) the n-th object of that name, as the button that opens a panel does: `open Report Panel 1`.</summary>
        static void Open(string spec, bool show)
        {
            var words = spec.Split(' ');
            // The number counts from zero among objects with exactly that name, inactive ones
            // included. "open Report Panel 1" picks the second "Report Panel". A lone number such
            // as "open 3" is taken as a name.
            bool numbered = words.Length > 1 && int.TryParse(words[^1], out _);
            int n = numbered ? int.Parse(words[^1]) : 0;
            var name = numbered ? string.Join(" ", words.Take(words.Length - 1)) : spec;
            var found = Object.FindObjectsOfType<Transform>(true).Where(t => t.name == name).Skip(n).FirstOrDefault()
                ?? throw new ArgumentException("no object " + name + (n > 0 ? " number " + n : ""));
            // Only that object is switched. Whether it actually shows still depends on its parents
            // being active.
            found.gameObject.SetActive(show);
            Engine.Step();
        }

        /// <summary>
        /// True only for a live GameObject that is active in the hierarchy, meaning its parents are
        /// active too.
        /// </summary>
        static bool Open(string field) => Static(field) is GameObject g && g != null && g.activeInHierarchy;

        /// <summary>Prints the screen: the scene, the loading text, the notification, the error and yes/no panels, the links opened and a quit.</summary>
        public void Show()
        {
            // Prints one line per visible item, in a fixed order. Panels that are hidden print
            // nothing.
            output.WriteLine("scene: " + SceneManager.GetActiveScene().name);
            if (Open("loadingPanel")) output.WriteLine("loading: " + Text("loadingState"));
            if (Static("notification") is Component n && n != null && n.gameObject.activeInHierarchy) output.WriteLine("notification: " + Text("notificationText"));
            if (Open("errorPanel")) output.WriteLine("error: " + Text("errorTitle") + " | " + Text("errorText"));
            if (Open("yesNoPanel")) output.WriteLine("prompt: " + Text("yesNoTitle") + " | " + Text("yesNoText"));
            foreach (var url in Application.openedUrls) output.WriteLine("opened: " + url);
            if (Application.quitCount > 0) output.WriteLine("quit: the game asked to quit");
            // Newlines in the ping text become " | ", so each item stays on one output line.
            if (!string.IsNullOrEmpty(Text("pingText")) && Static("pingText") is Behaviour p && p != null && p.isActiveAndEnabled) output.WriteLine("ping: " + Text("pingText").Replace("\n", " | "));
            // Each session entry's label is the Text on the first child of that entry.
            if (Static("sessionsListForModerators") is Transform list && list != null && list.gameObject.activeInHierarchy)
                output.WriteLine("sessions: [" + string.Join(", ", list.Cast<Transform>().Select(b => b.GetChild(0).GetComponent<UnityEngine.UI.Text>().text)) + "]");
            // Hud and Gameplay each return at once when their panels are absent, so outside a
            // level only the lines above appear.
            Hud();
            Gameplay();
        }

        /// <summary>In a level: the action text, the backpack's counters, the open panels, the payout, and the account as the game server holds it.</summary>
        void Gameplay()
        {
            // Returns unless the almond water counter exists and belongs to the active scene, so a
            // counter left behind in another loaded scene is not reported.
            if (!(Static("almondWaterAmountText") is Component counter) || counter == null || !counter.gameObject.scene.Equals(SceneManager.GetActiveScene())) return;
            // Prints a fill amount in the invariant culture, or "-" when the image is missing.
            string Fill(string field) => Static(field) is UnityEngine.UI.Image i && i != null ? Format(i.fillAmount) : "-";
            if (Static("actionText") is Behaviour a && a != null && a.isActiveAndEnabled && !string.IsNullOrEmpty(Text("actionText"))) output.WriteLine("action: " + Text("actionText").Replace("\n", " | "));
            output.WriteLine($"backpack: almond water {Text("almondWaterAmountText")} | marshmallows {Text("marshmallowAmountText")} | health kits {Text("healthKitAmountText")} | flashlight {Text("batteryPercentage")} | chips {Text("totalChipsText")} | filled {Fill("backpackCapacityBar")}");
            var caller = Object.FindObjectOfType<UICaller>();
            // The pause panel comes from UICaller's serialized field, while the others are UIStuff
            // statics. Only those active in the hierarchy are listed.
            var open = new[] { ("pause", caller != null ? Serialized.Get(caller, "pausePanel") : null), ("emotes", Static("emotePanel")), ("backpack", Static("backpackPanel")) }
                .Where(p => p.Item2 is GameObject g && g != null && g.activeInHierarchy).Select(p => p.Item1).ToArray();
            if (open.Length > 0) output.WriteLine("open: " + string.Join(", ", open));
            // The payout is the first RTLTextMeshPro under the win panel. Its text is read by
            // reflection, with newlines folded into " | ".
            if (Open("winPanel") && ((GameObject)Static("winPanel")).GetComponentInChildren<RTLTMPro.RTLTextMeshPro>() is Component payout && payout != null)
                output.WriteLine("payout: " + payout.GetType().GetProperty("text").GetValue(payout).ToString().Replace("\n", " | "));
            // A missing id or account prints no server line.
            var id = Game.GetType("AccountInfo")?.GetField("id")?.GetValue(null) as string;
            // Only when the game-server stand-in runs in this process (not when GAME_SERVER_URL points elsewhere).
            var account = GameServer.Server.Url != null ? GameServer.Server.Read(store => store.ById(id)) : null;
            if (account != null) output.WriteLine($"server: {account.Username} | inventory {account.Inventory} | chips {account.Chips} | rank {account.Rank} | level {account.Level}");
        }

        /// <summary>The level's HUD: bars, countdown, players count, lose/win panels and the leaderboard rows.</summary>
        void Hud()
        {
            // Returns unless the leaderboard is active, which limits this output to a level's HUD.
            if (!(Static("leaderboard") is Transform board) || board == null || !board.gameObject.activeInHierarchy) return;
            // Prints the percentage text followed by the bar's fill amount, for example "text
            // (0.75)". It prints "-" when the bar image is missing.
            string Bar(string bar, string percentage) =>
                Static(bar) is UnityEngine.UI.Image i && i != null ? $"{Text(percentage)} ({Format(i.fillAmount)})" : "-";
            output.WriteLine($"hud: health {Bar("healthBar", "healthPercentage")} | energy {Bar("energyBar", "energyPercentage")} | {Text("playersListText")}"
                + (Open("gameReadyText") ? " | get ready" : "") + (Open("losePanel") ? " | LOST" : "") + (Open("winPanel") ? " | WON" : ""));
            // Prints one line per leaderboard child, numbered by sibling index.
            foreach (Transform row in board)
            {
                string Of(string child) => row.Find(child)?.GetComponent<UnityEngine.UI.Text>()?.text;
                var colour = row.Find("Rank BG")?.GetComponent<UnityEngine.UI.Image>()?.color ?? Color.white;
                // The rank colour is taken from the "Rank BG" image and printed as hex, white
                // (#FFFFFF) when that image is missing. TrimEnd removes the trailing space when
                // the special rank is empty.
                output.WriteLine($"row {row.GetSiblingIndex()}: {Of("Username")} | rank {Of("Rank")} #{ColorUtility.ToHtmlStringRGB(colour)} {Of("Special Rank")}".TrimEnd());
            }
        }
    }
}
