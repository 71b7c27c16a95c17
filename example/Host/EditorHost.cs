// The host: keeps the objects, windows and panels and runs the typed commands on them.
using Opsive.Shared.Editor.UIElements;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace Example.Host
{
    /// <summary>
    /// Plays the editor's part: keeps the objects, windows and panels, runs the typed commands on them and prints
    /// what the user would see.
    /// </summary>
    public partial class EditorHost
    {
        /// <summary>
        /// One registered command: its usage and help text, and the action that receives the words
        /// after the command name.
        /// </summary>
        private class Command
        {
            public string Usage;
            public string Help;
            public Action<string[]> Run;
        }

        private readonly TextWriter m_Out;
        private readonly Dictionary<string, Command> m_Commands = new Dictionary<string, Command>();
        /// <summary>
        /// Objects made by commands, keyed by the name the user gave them. FindObject looks here
        /// first and passes over entries whose value compares equal to null.
        /// </summary>
        private readonly Dictionary<string, Object> m_Objects = new Dictionary<string, Object>();
        /// <summary>
        /// The panel that element targets are resolved against. Run replaces it when a window opens
        /// or takes the focus, and the Panel property falls back to the last open window once it
        /// goes away.
        /// </summary>
        private HostPanel m_Panel;
        private object m_Menu; // The menu or popup the next pick chooses from.
        private bool m_Quit;

        /// <summary>
        /// Counts every Fail call. Run keeps going after a failure, so this count is the only
        /// record that one happened.
        /// </summary>
        public int Failures { get; private set; }

        public EditorHost(TextWriter output)
        {
            m_Out = output;
            AddCommands();
        }

        /// <summary>
        /// Starts the editor on a project folder and runs the [InitializeOnLoad] classes.
        /// </summary>
        public void Start(string projectRoot)
        {
            // Creating Assets also creates the project folder. ProjectRoot is set before any class
            // constructor runs, so those constructors already see the project.
            Directory.CreateDirectory(Path.Combine(projectRoot, "Assets"));
            AssetDatabase.ProjectRoot = projectRoot;
            foreach (var type in EditorTypes()) {
                if (type.GetCustomAttribute<InitializeOnLoadAttribute>() != null) {
                    // RunClassConstructor runs a type's static constructor at most once; types
                    // whose constructor has already run are left alone.
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                }
            }
            m_Out.WriteLine("Editor started on project " + projectRoot + ". Type 'help' for the commands.");
        }

        private static IEnumerable<Type> EditorTypes()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                Type[] types;
                try {
                    types = assembly.GetTypes();
                } catch (ReflectionTypeLoadException e) {
                    // The exception's Types array holds null for each type that failed to load.
                    // Dropping those keeps one broken assembly from ending the whole scan.
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in types) {
                    yield return type;
                }
            }
        }

        /// <summary>
        /// Runs one typed line. Returns false when the host should stop.
        /// </summary>
        public bool Run(string line)
        {
            var words = Split(line);
            // An empty line, or one whose first word starts with //, is a comment. It is neither
            // run nor counted as a failure.
            if (words.Count == 0 || words[0].StartsWith("//")) {
                return true;
            }
            // The name is lower-cased for the lookup, so "Help" and "help" find the same command.
            if (!m_Commands.TryGetValue(words[0].ToLowerInvariant(), out var command)) {
                Fail("Unknown command '" + words[0] + "'. Type 'help' for the commands.");
                return true;
            }
            // These snapshots are compared after the command runs, so only what this one line
            // caused is reported. The two counts mark where new entries begin.
            var openWindows = new HashSet<EditorWindow>(EditorWindow.OpenWindows);
            var lastMenu = GenericMenu.LastShown;
            var lastFilterWindow = FilterWindow.Current;
            var lastFocused = EditorWindow.focusedWindow;
            var shown = EditorUtility.HostShown.Count;
            var opened = AssetDatabase.HostOpenedPaths.Count;
            try {
                command.Run(words.Skip(1).ToArray());
                // Every other command is followed by one Tick(16), so its effects are seen without
                // a separate tick command.
                if (words[0] != "tick" && words[0] != "help" && words[0] != "quit") {
                    Tick(16);
                }
            } catch (HostException e) {
                // A HostException is an expected refusal, so only its message is printed.
                Fail(e.Message);
            } catch (Exception e) {
                // Reflection wraps an exception thrown by the invoked code in a
                // TargetInvocationException. The inner exception is reported instead, with only
                // the first three lines of its stack trace.
                if (e is TargetInvocationException && e.InnerException != null) {
                    e = e.InnerException;
                }
                var trace = (e.StackTrace ?? string.Empty).Split('\n');
                Fail(e.GetType().Name + ": " + e.Message + "\n" + string.Join("\n", trace.Take(3)));
            }
            // Prints only the entries added during this command. For example, if shown was 2 and
            // the list now holds 4, entries 2 and 3 are printed.
            for (int i = shown; i < EditorUtility.HostShown.Count; ++i) {
                m_Out.WriteLine("shown: " + EditorUtility.HostShown[i]);
            }
            for (int i = opened; i < AssetDatabase.HostOpenedPaths.Count; ++i) {
                m_Out.WriteLine("opened: " + AssetDatabase.HostOpenedPaths[i]);
            }
            // A menu that just opened is the next thing picked from.
            if (GenericMenu.LastShown != null && GenericMenu.LastShown != lastMenu) {
                m_Menu = GenericMenu.LastShown;
                m_Out.WriteLine("Menu: " + string.Join(" | ", GenericMenu.LastShown.ItemPaths));
            }
            if (FilterWindow.Current != null && FilterWindow.Current != lastFilterWindow) {
                m_Out.WriteLine("Filter window '" + FilterWindow.Current.Title + "': " + string.Join(" | ", FilterWindow.Current.Entries));
            }
            // A window that just opened or took the focus becomes the current panel.
            var focused = EditorWindow.focusedWindow;
            // Only a window that was already open counts as focused here. Newly opened windows are
            // handled by the loop below, which runs later and so wins when both apply.
            if (focused != null && focused != lastFocused && focused.hostPanel != null && openWindows.Contains(focused)) {
                m_Panel = focused.hostPanel;
                m_Out.WriteLine("Window focused: " + Title(focused));
            }
            foreach (var window in EditorWindow.OpenWindows) {
                // When several windows open in one command, the last one in OpenWindows becomes
                // the current panel.
                if (!openWindows.Contains(window) && window.hostPanel != null) {
                    m_Panel = window.hostPanel;
                    m_Out.WriteLine("Window opened: " + Title(window));
                }
            }
            // Returns false once m_Quit has been set, which tells the caller to stop reading
            // lines.
            return !m_Quit;
        }

        private void Fail(string message)
        {
            Failures++;
            m_Out.WriteLine("error: " + message);
        }

        /// <summary>
        /// Splits a line into words; double quotes keep spaces inside a word.
        /// </summary>
        private static List<string> Split(string line)
        {
            // Example: select "My Node" x gives select, My Node and x. Quotes are dropped, an
            // unclosed quote runs to the end of the line, and "" alone gives one empty word.
            var words = new List<string>();
            var word = new System.Text.StringBuilder();
            bool quoted = false, any = false;
            foreach (var c in line) {
                if (c == '"') {
                    quoted = !quoted;
                    any = true;
                } else if (char.IsWhiteSpace(c) && !quoted) {
                    if (any) {
                        words.Add(word.ToString());
                    }
                    word.Clear();
                    any = false;
                } else {
                    word.Append(c);
                    any = true;
                }
            }
            if (any) {
                words.Add(word.ToString());
            }
            return words;
        }

        private void Add(string name, string usage, string help, Action<string[]> run)
        {
            // Registering a name a second time replaces the earlier command.
            m_Commands[name] = new Command() { Usage = usage, Help = help, Run = run };
        }

        // ---- Lookups. ----

        private static string Title(EditorWindow window)
        {
            var title = window.titleContent != null ? window.titleContent.text : null;
            // Falls back to the type name when there is no title content or its text is empty.
            return string.IsNullOrEmpty(title) ? window.GetType().Name : title;
        }

        /// <summary>
        /// An object made by a command, a live object of that name, or an asset at that path.
        /// </summary>
        private Object FindObject(string name)
        {
            // Lookup order: objects made by commands, then an asset path under Assets/, then the
            // first live object with that exact name. If none matches, the command fails.
            if (m_Objects.TryGetValue(name, out var obj) && obj != null) {
                return obj;
            }
            if (name.StartsWith("Assets/")) {
                obj = AssetDatabase.LoadAssetAtPath<Object>(name);
                if (obj != null) {
                    return obj;
                }
            }
            foreach (var live in Resources.FindObjectsOfTypeAll<Object>()) {
                if (live != null && live.name == name) {
                    return live;
                }
            }
            throw new HostException("No object or asset named '" + name + "'.");
        }

        private HostPanel Panel
        {
            get {
                // A panel that is no longer in HostPanel.Panels, such as one whose window has
                // closed, is dropped in favour of the last open window.
                if (m_Panel == null || !HostPanel.Panels.Contains(m_Panel)) {
                    m_Panel = EditorWindow.OpenWindows.Count > 0 ? EditorWindow.OpenWindows[EditorWindow.OpenWindows.Count - 1].hostPanel : null;
                }
                if (m_Panel == null) {
                    throw new HostException("No window is open. Use 'menu' to open one.");
                }
                return m_Panel;
            }
        }

        /// <summary>
        /// Input to a window gives that window the focus first, as the editor does.
        /// </summary>
        private void FocusWindow()
        {
            // Acting elsewhere closes an open filter window without a choice.
            FilterWindow.Current?.Close();
            // Reading Panel throws when no window is open. Focus is called only when the window is
            // not already focused.
            var window = EditorWindow.OpenWindows.FirstOrDefault(w => w.hostPanel == Panel);
            if (window != null && EditorWindow.focusedWindow != window) {
                window.Focus();
            }
        }

        private (VisualElement element, Vector2 point) Target(string target)
        {
            // The reason TryFind gives for finding nothing becomes the command's error message.
            if (!Ui.TryFind(Panel, target, out var element, out var point, out var error)) {
                throw new HostException(error);
            }
            return (element, point);
        }

        private static EventModifiers Modifiers(IEnumerable<string> words)
        {
            // Words are matched case-insensitively and combined. For example, shift ctrl gives
            // Shift | Control, no words give None, and any other word fails the command.
            var modifiers = EventModifiers.None;
            foreach (var word in words) {
                switch (word.ToLowerInvariant()) {
                    case "shift": modifiers |= EventModifiers.Shift; break;
                    case "ctrl": case "control": modifiers |= EventModifiers.Control; break;
                    case "alt": modifiers |= EventModifiers.Alt; break;
                    case "cmd": case "command": modifiers |= EventModifiers.Command; break;
                    default: throw new HostException("Unknown modifier '" + word + "' (shift, ctrl, alt, cmd).");
                }
            }
            return modifiers;
        }

        private static float Number(string text)
        {
            // The invariant culture makes 1.5 parse the same way in every locale, while 1,5 is
            // rejected.
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)) {
                throw new HostException("'" + text + "' is not a number.");
            }
            return value;
        }

        private static void Need(string[] args, int count, string usage)
        {
            // Checks only a minimum number of arguments; extra words are not rejected here.
            if (args.Length < count) {
                throw new HostException("Usage: " + usage);
            }
        }
    }

    /// <summary>
    /// A command that cannot be done; its message is printed.
    /// </summary>
    public class HostException : Exception
    {
        /// <summary>
        /// Run catches this type apart from other exceptions and prints only its message.
        /// </summary>
        public HostException(string message) : base(message) { }
    }
}
