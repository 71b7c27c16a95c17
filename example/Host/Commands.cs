// The host's typed commands.
using Opsive.GraphDesigner.Runtime;
using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace Example.Host
{
    /// <summary>
    /// The typed commands.
    /// </summary>
    public partial class EditorHost
    {
        /// <summary>
        /// Registers each typed command with Add, giving it a name, a usage line, a help line and a
        /// handler that receives the words after the name. Handlers report problems by throwing
        /// HostException. Most handlers call Need first, so that too few words stop the command
        /// before anything changes.
        /// </summary>
        private void AddCommands()
        {
            Add("help", "help", "Lists the commands.", args => {
                foreach (var command in m_Commands.Values) {
                    // The usage is padded to 50 characters so that the help texts line up in one
                    // column. A usage longer than that pushes its help text further right.
                    m_Out.WriteLine("  " + command.Usage.PadRight(50) + " " + command.Help);
                }
                m_Out.WriteLine("  A <target> is an element's name, text or type name as 'tree' prints it (Name#2 = second match,");
                m_Out.WriteLine("  Name+dx,dy = off its centre) or a point x,y of the current window. Quote words with spaces.");
            });

            // Objects and assets.
            Add("new-object", "new-object <name>", "Makes a GameObject in the scene.", args => {
                Need(args, 1, "new-object <name>");
                // The object is filed in m_Objects under the typed name. A later new-object with
                // the same name replaces the entry, while the earlier GameObject stays in the
                // scene.
                m_Objects[args[0]] = new GameObject(args[0]);
                m_Out.WriteLine("Made GameObject " + args[0] + ".");
            });
            Add("add-graph", "add-graph <object> tree|free [graph name]", "Adds a graph component, saved.", args => {
                Need(args, 2, "add-graph <object> tree|free [graph name]");
                // FindObject resolves the first word. Anything that is not a GameObject, such as
                // an asset, stops the command with a HostException.
                var gameObject = FindObject(args[0]) as GameObject ?? throw new HostException(args[0] + " is not a GameObject.");
                var type = GraphKind(args[1], typeof(TreeGraph), typeof(FreeGraph));
                // The components of this type are counted before the new one is added, and that
                // count becomes the new one's index: the first graph gets 0 and a second gets 1.
                var index = gameObject.GetComponents(type).Length;
                var graph = gameObject.AddComponent(type) as GraphComponent;
                graph.Index = index;
                // Without a given name, the type name is spaced out and a number is added after
                // the first graph. For example, a second TreeGraph has index 1 and becomes "Tree
                // Graph 2".
                graph.Name = args.Length > 2 ? args[2] : ObjectNames.NicifyVariableName(type.Name) + (index > 0 ? " " + (index + 1) : string.Empty);
                // Serialize writes the graph's saved data, and SetDirty marks the component as
                // changed; these two steps are what the help text calls saved.
                graph.Serialize();
                EditorUtility.SetDirty(graph);
                m_Out.WriteLine("Added " + type.Name + " '" + graph.Name + "' to " + gameObject.name + ".");
            });
            Add("new-subgraph", "new-subgraph <Assets/path.asset> tree|free [name]", "Makes a subgraph asset, saved.", args => {
                Need(args, 2, "new-subgraph <Assets/path.asset> tree|free [name]");
                var type = GraphKind(args[1], typeof(TreeSubgraph), typeof(FreeSubgraph));
                var subgraph = ScriptableObject.CreateInstance(type) as Subgraph;
                // The asset's object name is the file name without its extension, so
                // Assets/AI/Patrol.asset gives Patrol. That name also becomes the graph name when
                // no third word is given.
                subgraph.name = Path.GetFileNameWithoutExtension(args[0]);
                subgraph.Name = args.Length > 2 ? args[2] : subgraph.name;
                subgraph.Serialize();
                // The folders on the path are made under the project root before the asset is
                // written.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(AssetDatabase.ProjectRoot, args[0])));
                AssetDatabase.CreateAsset(subgraph, args[0]);
                // The subgraph is filed in m_Objects under its asset name, the same table that
                // new-object fills.
                m_Objects[subgraph.name] = subgraph;
                m_Out.WriteLine("Made " + type.Name + " asset " + args[0] + ".");
            });
            Add("scene", "scene <name>", "Makes the named scene (opening a new one if needed) the active scene.", args => {
                Need(args, 1, "scene <name>");
                // Searches the loaded scenes by name. When none matches, FirstOrDefault yields a
                // default Scene, whose IsValid is false, so a new scene with that name is created
                // and made active.
                var scene = Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt).FirstOrDefault(s => s.name == args[0]);
                SceneManager.HostSetActiveScene(scene.IsValid() && scene.name == args[0] ? scene : SceneManager.HostCreateScene(args[0]));
                m_Out.WriteLine("Active scene: " + SceneManager.GetActiveScene().name + ".");
            });
            Add("new-prefab", "new-prefab <object> <Assets/path.prefab>", "Saves a GameObject as a prefab asset.", args => {
                Need(args, 2, "new-prefab <object> <Assets/path.prefab>");
                var gameObject = FindObject(args[0]) as GameObject ?? throw new HostException(args[0] + " is not a GameObject.");
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(AssetDatabase.ProjectRoot, args[1])));
                var prefab = PrefabUtility.SaveAsPrefabAsset(gameObject, args[1]);
                // The prefab is filed under its asset path rather than under the object's name, so
                // later commands refer to it by that path.
                m_Objects[args[1]] = prefab;
                m_Out.WriteLine("Saved prefab " + args[1] + ".");
            });
            Add("select", "select <object>|none", "Selects an object or asset.", args => {
                Need(args, 1, "select <object>|none");
                // The word none clears the selection. Any other word must resolve through
                // FindObject.
                Selection.activeObject = args[0] == "none" ? null : FindObject(args[0]);
                m_Out.WriteLine("Selected " + (Selection.activeObject != null ? Selection.activeObject.name : "nothing") + ".");
            });
            Add("hierarchy", "hierarchy", "Prints the scene's objects, their components and hierarchy icons.", args => {
                // row counts the printed objects, so each object gets the next 16-pixel slot when
                // the hierarchy callback is run for it.
                var row = 0;
                // Only the active scene's root objects are passed in, and PrintHierarchy prints
                // just the one object it is given.
                foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects()) {
                    PrintHierarchy(root, ref row);
                }
            });
            Add("inspect", "inspect <object>", "Shows an object's inspector in a window.", args => {
                Need(args, 1, "inspect <object>");
                var obj = FindObject(args[0]);
                var root = new VisualElement();
                // A GameObject is shown as all of its components, Transform included, each under
                // its own header. Any other object is shown alone.
                var targets = obj is GameObject gameObject ? gameObject.GetComponents<Component>().Cast<Object>().ToArray() : new Object[] { obj };
                foreach (var target in targets) {
                    root.Add(new Label(ObjectNames.NicifyVariableName(target.GetType().Name)) { name = "inspector-header" });
                    var editor = UnityEditor.Editor.CreateEditor(target);
                    var gui = editor != null ? editor.CreateInspectorGUI() : null;
                    // There is no editor, or CreateInspectorGUI returned null, as it does for
                    // editors that only draw with IMGUI. In that case a field list is generated
                    // instead.
                    if (gui == null) {
                        gui = new VisualElement();
                        // FieldInspectorView builds controls for the public members, and the
                        // callback runs after each edited value.
                        FieldInspectorView.AddFields(target, target, MemberVisibility.Public, gui, (value) => {
                            EditorUtility.SetDirty(target);
                            // As Unity's inspector does, the object is told that a value changed.
                            target.GetType().GetMethod("OnValidate", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
                        });
                    }
                    root.Add(gui);
                }
                ShowWindow("Inspector: " + obj.name, root);
            });
            Add("data", "data <object>", "Prints the saved data of the object's graphs.", args => {
                Need(args, 1, "data <object>");
                var obj = FindObject(args[0]);
                // A GameObject may carry several graphs. Any other object is taken as a single
                // graph, and that entry is null when the object is not a graph.
                var graphs = obj is GameObject gameObject ? gameObject.GetComponents<IGraph>() : new IGraph[] { obj as IGraph };
                // Both a GameObject with no graph components and an object that is not a graph end
                // here.
                if (graphs.Length == 0 || graphs[0] == null) {
                    throw new HostException(args[0] + " holds no graph.");
                }
                foreach (var graph in graphs) {
                    PrintGraph(graph);
                }
            });

            // The editor.
            Add("menu", "menu [path]", "Runs a menu item, or lists them.", args => {
                // With no path, every known menu item is listed. With a path, MenuItems.Run
                // returns false for an unknown one, which becomes a HostException.
                if (args.Length == 0) {
                    foreach (var path in MenuItems.Paths) {
                        m_Out.WriteLine("  " + path);
                    }
                } else if (!MenuItems.Run(args[0])) {
                    throw new HostException("No menu item '" + args[0] + "'.");
                }
            });
            Add("settings", "settings [path]", "Opens a settings page in a window, or lists the pages.", args => {
                if (args.Length == 0) {
                    foreach (var path in SettingsProviders.Paths) {
                        m_Out.WriteLine("  " + path);
                    }
                    return;
                }
                var root = new VisualElement();
                // Open fills root with the page and returns null for an unknown path, so no window
                // is made for a missing page.
                if (SettingsProviders.Open(args[0], root) == null) {
                    throw new HostException("No settings page '" + args[0] + "'.");
                }
                ShowWindow("Settings: " + args[0], root);
            });
            Add("pref", "pref <key> true|false", "Sets an editor preference.", args => {
                Need(args, 2, "pref <key> true|false");
                // Any value other than the exact word true stores false, so True or yes also store
                // false.
                EditorPrefs.SetBool(args[0], args[1] == "true");
            });
            Add("windows", "windows", "Lists the open windows.", args => {
                // The printed index is the position in Panels(), which is the list that 'panel
                // <index>' looks up.
                var index = 0;
                foreach (var (name, panel) in Panels()) {
                    m_Out.WriteLine("  " + (index++) + " " + name + (panel == m_Panel ? " (current)" : string.Empty));
                }
            });
            Add("panel", "panel <index|title>", "Makes a window the current one (input and 'tree' go to it).", args => {
                Need(args, 1, "panel <index|title>");
                var panels = Panels();
                // A number in range picks a window by position. Anything else, an out-of-range
                // number included, is matched against the titles; with three windows, panel 5
                // looks for a window titled 5.
                var found = int.TryParse(args[0], out var index) && index >= 0 && index < panels.Count ? panels[index] : panels.FirstOrDefault(p => p.name == args[0]);
                // When no title matches, FirstOrDefault gives a default tuple whose panel is null,
                // and that throws.
                m_Panel = found.panel ?? throw new HostException("No panel '" + args[0] + "'.");
                m_Out.WriteLine("Current panel: " + found.name);
            });
            Add("tree", "tree [target]", "Prints the current window's visual tree: type #name \"text\" (x,y wxh).", args => {
                // Without a target the whole visual tree of the current panel is printed. With
                // one, only the subtree of the element it resolves to is printed.
                Ui.Print(m_Out, args.Length > 0 ? Target(args[0]).element : Panel.visualTree);
            });
            Add("color", "color <target>", "Prints the background colour (RGBA) set on the element or the nearest element around it.", args => {
                Need(args, 1, "color <target>");
                var element = Target(args[0]).element;
                while (element.hierarchy.parent != null && element.style.backgroundColor.keyword != StyleKeyword.Undefined) {
                    element = element.hierarchy.parent;
                }
                var color = element.style.backgroundColor.value;
                // Each channel prints with up to two decimals and invariant culture, for example
                // 0.2 0.2 0.2 1.
                m_Out.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:0.##} {1:0.##} {2:0.##} {3:0.##}", color.r, color.g, color.b, color.a));
            });
            Add("drawn", "drawn", "Prints the lines and quads drawn since the last 'drawn': count, colour, first vertical lines' x.", args => {
                // The drawn primitives are grouped by mode and by the colour of their first
                // vertex. Color.clear is used for primitives that carry no colours.
                foreach (var group in GL.HostDrawn.GroupBy(p => (p.Mode, p.Colors.Count > 0 ? p.Colors[0] : Color.clear))) {
                    // Only two-vertex primitives whose ends share an x value count as vertical
                    // lines. At most three of their x values are printed, each with one decimal.
                    var xs = group.Where(p => p.Vertices.Count == 2 && p.Vertices[0].x == p.Vertices[1].x).Select(p => p.Vertices[0].x.ToString("0.#", CultureInfo.InvariantCulture)).Take(3);
                    m_Out.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0} {1} {2:0.###} {3:0.###} {4:0.###} {5:0.###}{6}", group.Count(), group.Key.Mode == GL.LINES ? "lines" : "quads",
                                                  group.Key.Item2.r, group.Key.Item2.g, group.Key.Item2.b, group.Key.Item2.a, xs.Any() ? " at x " + string.Join(", ", xs) : string.Empty));
                }
                // Clearing the record makes the next drawn report show only what was drawn after
                // this one.
                GL.HostDrawn.Clear();
            });

            // Input.
            Add("click", "click <target> [shift|ctrl|alt|cmd...]", "Clicks at the target.", args => {
                Need(args, 1, "click <target> [modifiers]");
                FocusWindow();
                // Target turns the word into the element and the point in the current window,
                // using the name, text, #n or +dx,dy forms that help describes.
                var (element, point) = Target(args[0]);
                var modifiers = Modifiers(args.Skip(1));
                // What lies under the point is printed before the press, so the output shows what
                // the click is about to hit.
                Under(point);
                // A press with click count 1 on button 0 and a release at the same point make a
                // plain left click.
                HostInput.MouseDown(Panel, point, 0, modifiers, 1);
                HostInput.MouseUp(Panel, point, 0, modifiers);
                // After the click, the clicked element or its nearest ancestor that offers
                // HostMenuItems becomes the menu that pick chooses from.
                NotePopup(element);
            });
            Add("dblclick", "dblclick <target> [modifiers]", "Double-clicks at the target.", args => {
                Need(args, 1, "dblclick <target> [modifiers]");
                FocusWindow();
                var point = Target(args[0]).point;
                var modifiers = Modifiers(args.Skip(1));
                HostInput.MouseDown(Panel, point, 0, modifiers, 1);
                HostInput.MouseUp(Panel, point, 0, modifiers);
                // The second press carries click count 2, which makes the pair a double click. The
                // first press and release form an ordinary click.
                HostInput.MouseDown(Panel, point, 0, modifiers, 2);
                HostInput.MouseUp(Panel, point, 0, modifiers);
            });
            Add("hover", "hover <target>", "Moves the mouse to the target.", args => {
                Need(args, 1, "hover <target>");
                var point = Target(args[0]).point;
                // The mouse moves without any button, and then the element under the new point is
                // printed.
                HostInput.MouseMove(Panel, point);
                Under(point);
            });
            Add("drag", "drag <target> <dx> <dy>|to <target> [middle] [modifiers]", "Drags with the left (or middle) button.", args => {
                Need(args, 3, "drag <target> <dx> <dy> [middle] [modifiers] | drag <target> to <target> [middle] [modifiers]");
                FocusWindow();
                var from = Target(args[0]).point;
                // With to, the end point is a second target. Otherwise the two numbers are an
                // offset: drag Node 10 -5 from (100,50) ends at (110,45).
                var to = args[1] == "to" ? Target(args[2]).point : from + new Vector2(Number(args[1]), Number(args[2]));
                // middle may appear anywhere and selects button 2. It is removed from the words
                // after the third before those words are read as modifiers.
                HostInput.Drag(Panel, from, to, args.Contains("middle") ? 2 : 0, Modifiers(args.Skip(3).Where(a => a != "middle")));
            });
            Add("press", "press <target> [middle] [modifiers]", "Presses and holds a mouse button ('hover' moves, 'tick' waits, 'release' lets go).", args => {
                Need(args, 1, "press <target> [middle] [modifiers]");
                FocusWindow();
                // Only the press is sent, so the button stays down until release. hover and tick
                // can move the mouse and let time pass in between.
                HostInput.MouseDown(Panel, Target(args[0]).point, args.Contains("middle") ? 2 : 0, Modifiers(args.Skip(1).Where(a => a != "middle")));
            });
            Add("release", "release <target> [middle]", "Releases the held mouse button.", args => {
                Need(args, 1, "release <target> [middle]");
                // The button must match the earlier press, which means giving middle again after a
                // middle press. No modifiers are read for the release.
                HostInput.MouseUp(Panel, Target(args[0]).point, args.Contains("middle") ? 2 : 0);
            });
            Add("wheel", "wheel <target> <dy> [modifiers]", "Turns the mouse wheel at the target.", args => {
                Need(args, 2, "wheel <target> <dy> [modifiers]");
                FocusWindow();
                // The wheel turns only vertically, by the number given as the second word.
                HostInput.Wheel(Panel, Target(args[0]).point, new Vector2(0, Number(args[1])), Modifiers(args.Skip(2)));
            });
            Add("key", "key [ctrl+|shift+|alt+|cmd+]<Key>", "Presses a key (Space, Delete, S, ...).", args => {
                Need(args, 1, "key [modifiers+]<Key>");
                FocusWindow();
                // The last part after splitting on + is the key, and the parts before it are
                // modifiers. For example, ctrl+s gives key S with Control.
                var parts = args[0].Split('+');
                var name = parts[parts.Length - 1];
                // A single character is upper-cased before parsing, and parsing ignores case, so
                // s, S and space all resolve to a KeyCode.
                if (!Enum.TryParse<KeyCode>(name.Length == 1 ? name.ToUpperInvariant() : name, true, out var keyCode)) {
                    throw new HostException("Unknown key '" + name + "'.");
                }
                var modifiers = Modifiers(parts.Take(parts.Length - 1));
                // A one-character key also sends that character, in upper case only with shift:
                // shift+a sends A and a sends a. Space sends a blank, and other named keys send
                // '\0'.
                var character = name.Length == 1 ? ((modifiers & EventModifiers.Shift) != 0 ? char.ToUpperInvariant(name[0]) : char.ToLowerInvariant(name[0])) : keyCode == KeyCode.Space ? ' ' : '\0';
                HostInput.KeyDown(Panel, keyCode, character, modifiers);
            });
            Add("command", "command <Copy|Paste|Cut|Duplicate|Delete|SelectAll|...>", "Sends an editor command.", args => {
                Need(args, 1, "command <name>");
                FocusWindow();
                // Command returns whether the current panel took the command, and the answer is
                // printed either way.
                m_Out.WriteLine(HostInput.Command(Panel, args[0]) ? args[0] + " done." : args[0] + " was not taken.");
            });
            Add("context", "context <target>", "Opens the contextual menu at the target and lists it.", args => {
                Need(args, 1, "context <target>");
                FocusWindow();
                var (element, point) = Target(args[0]);
                // LastShown is read before the right click, so that a GenericMenu opened by this
                // click can be told apart from one shown earlier.
                var shown = GenericMenu.LastShown;
                var menu = HostInput.ContextMenu(element, point);
                if (menu == null && GenericMenu.LastShown != shown) {
                    return; // A right click that shows a GenericMenu: it is listed after the command.
                }
                // The dropdown menu is remembered in m_Menu, so the next pick chooses from it.
                m_Menu = menu ?? throw new HostException("No contextual menu there.");
                m_Out.WriteLine("Menu:");
                foreach (var item in menu.MenuItems()) {
                    // Entries that are not actions print as --- separators. Actions print their
                    // name, followed by their status in parentheses when it is not Normal, for
                    // example Delete (Disabled).
                    if (item is DropdownMenuAction action) {
                        m_Out.WriteLine("  " + action.name + (action.status == DropdownMenuAction.Status.Normal ? string.Empty : " (" + action.status + ")"));
                    } else {
                        m_Out.WriteLine("  ---");
                    }
                }
            });
            Add("pick", "pick <item>", "Picks in the open filter window, else in the open menu or popup.", args => {
                Need(args, 1, "pick <item>");
                Pick(args[0]);
            });
            Add("close", "close", "Closes the open filter window, else the current window.", args => {
                // An open filter window is closed first, and the current window is left open in
                // that case.
                if (FilterWindow.Current != null) {
                    FilterWindow.Current.Close();
                    return;
                }
                // The current panel must belong to an open window, so a panel that is not a window
                // stops the command.
                var window = EditorWindow.OpenWindows.FirstOrDefault(w => w.hostPanel == Panel) ?? throw new HostException("The current panel is not a window.");
                window.Close();
                // m_Panel is cleared because it referred to the window that was just closed.
                m_Panel = null;
            });
            Add("type", "type <target> <text>", "Types into the field at the target (text, number, toggle or object name).", args => {
                Need(args, 2, "type <target> <text>");
                TypeInto(Target(args[0]).element, args[1]);
            });
            Add("answer", "answer yes|no|file <path>|file none", "Answers the next dialog or file panel.", args => {
                Need(args, 1, "answer yes|no|file <path>");
                // file queues a path for the next file panel. Every other first word answers a
                // yes/no dialog instead.
                if (args[0] == "file") {
                    Need(args, 2, "answer file <path>|none");
                    // none queues an empty path. Any other path is taken relative to the project
                    // root and made absolute.
                    var path = args[1] == "none" ? string.Empty : Path.GetFullPath(Path.Combine(AssetDatabase.ProjectRoot, args[1]));
                    if (path.Length > 0) {
                        // A file panel only offers folders that exist.
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                    }
                    // Answers are queued, so several can be given before the dialogs or panels
                    // that consume them.
                    EditorUtility.HostFilePanelAnswers.Enqueue(path);
                } else {
                    // yes and ok answer true. no, and any other word, answer false.
                    EditorUtility.HostDialogAnswers.Enqueue(args[0] == "yes" || args[0] == "ok");
                }
            });
            Add("pick-color", "pick-color <r> <g> <b>", "Picks a colour (0-1 each) in the open colour picker.", args => {
                Need(args, 3, "pick-color <r> <g> <b>");
                // Alpha is fixed at 1; only red, green and blue come from the words.
                UIElementsUtility.HostPickColor(new Color(Number(args[0]), Number(args[1]), Number(args[2]), 1));
            });

            // Play mode and undo.
            Add("play", "play", "Enters play mode.", args => EditorApplication.isPlaying = true);
            Add("stop", "stop", "Leaves play mode.", args => EditorApplication.isPlaying = false);
            Add("pause", "pause", "Pauses or resumes play mode.", args => EditorApplication.isPaused = !EditorApplication.isPaused);
            Add("step", "step", "Plays one frame while paused.", args => EditorApplication.Step());
            Add("undo", "undo", "Undoes the last change.", args => Undo.PerformUndo());
            Add("redo", "redo", "Redoes the last undone change.", args => Undo.PerformRedo());
            // tick takes milliseconds and uses 100 when none are given. The long cast drops any
            // fraction, so tick 2.9 passes 2 ms.
            Add("tick", "tick [ms]", "Lets time pass (one editor frame, 100 ms by default).", args => Tick(args.Length > 0 ? (long)Number(args[0]) : 100));
            // Only m_Quit is set here; the session ends wherever that flag is read.
            Add("quit", "quit", "Ends the session.", args => m_Quit = true);
        }

        /// <summary>
        /// Prints the element under the point.
        /// </summary>
        private void Under(Vector2 point)
        {
            // Panel.Pick returns the element at the point, or null when nothing is there.
            var element = Panel.Pick(point);
            // The output looks like Under (120,40): Button #save "Save". The name part is left out
            // when the name is empty, and the text part when Ui.Describe gives no string.
            m_Out.WriteLine(element == null ? "Nothing under " + Point(point) + "." : "Under " + Point(point) + ": " + element.GetType().Name +
                            (string.IsNullOrEmpty(element.name) ? string.Empty : " #" + element.name) + (Ui.Describe(element) is string text ? " \"" + text + "\"" : string.Empty));
        }

        /// <summary>
        /// Maps the kind word to one of the two given types, so graphs and subgraphs share one
        /// check. Any word other than tree or free throws.
        /// </summary>
        private static Type GraphKind(string kind, Type tree, Type free)
        {
            return kind == "tree" ? tree : kind == "free" ? free : throw new HostException("The kind is 'tree' or 'free'.");
        }

        /// <summary>
        /// One editor frame; in play mode the scene's behaviours update first.
        /// </summary>
        private void Tick(long milliseconds)
        {
            // A frame runs while playing and either unpaused or asked to step. A paused editor
            // without a step request only advances time.
            if (EditorApplication.isPlaying && (!EditorApplication.isPaused || EditorApplication.HostStepRequested)) {
                RunFrame();
            }
            // The step request is cleared on every tick, so one request runs at most one frame.
            EditorApplication.HostStepRequested = false;
            EditorApplication.HostTick(milliseconds);
        }

        /// <summary>
        /// Sends Update to the active behaviours of the scene.
        /// </summary>
        private static void RunFrame()
        {
            // Destroyed behaviours, and those that are inactive or disabled, are skipped.
            foreach (var behaviour in Resources.FindObjectsOfTypeAll<MonoBehaviour>()) {
                if (behaviour == null || !behaviour.isActiveAndEnabled) {
                    continue;
                }
                // The type chain is walked from the most derived class up to MonoBehaviour. With
                // DeclaredOnly, each class shows only its own parameterless Update, and the break
                // means only the most derived Update is called.
                for (var type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType) {
                    var update = type.GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (update != null) {
                        update.Invoke(behaviour, null);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Lists the open windows that have a panel, each titled by Title, in OpenWindows order.
        /// Windows without a panel are skipped, so the indexes count only windows that have one.
        /// </summary>
        private List<(string name, HostPanel panel)> Panels()
        {
            var panels = new List<(string, HostPanel)>();
            foreach (var window in EditorWindow.OpenWindows) {
                if (window.hostPanel != null) {
                    panels.Add((Title(window), window.hostPanel));
                }
            }
            return panels;
        }

        /// <summary>
        /// Shows an element in a window of its own (an inspector or settings page), which becomes the current panel.
        /// </summary>
        private void ShowWindow(string title, VisualElement root)
        {
            // Open page windows with the same title are gathered into a list and closed, so
            // showing the same page twice replaces its window instead of adding another.
            foreach (var open in EditorWindow.OpenWindows.Where(w => w is PageWindow && Title(w) == title).ToList()) {
                open.Close();
            }
            var window = ScriptableObject.CreateInstance<PageWindow>();
            window.titleContent = new GUIContent(title);
            window.rootVisualElement.Add(root);
            window.Show();
            window.Focus();
        }

        /// <summary>
        /// A popup that was clicked is the next thing picked from.
        /// </summary>
        private void NotePopup(VisualElement element)
        {
            // Walks from the clicked element up through its ancestors. The first one with a public
            // parameterless HostMenuItems becomes m_Menu, and its items are printed joined by |.
            // When none has the method, m_Menu keeps its earlier value.
            for (; element != null; element = element.hierarchy.parent) {
                var items = element.GetType().GetMethod("HostMenuItems", Type.EmptyTypes);
                if (items != null) {
                    m_Menu = element;
                    m_Out.WriteLine("Popup: " + string.Join(" | ", (IEnumerable<string>)items.Invoke(element, null)));
                    return;
                }
            }
        }

        private void Pick(string item)
        {
            // An open filter window takes the pick ahead of any remembered menu.
            if (FilterWindow.Current != null) {
                FilterWindow.Current.HostPick(item);
                return;
            }
            var menu = m_Menu;
            // The remembered menu is cleared before use, so each menu or popup is picked from only
            // once, even when the pick throws.
            m_Menu = null;
            if (menu is DropdownMenu dropdownMenu) {
                if (!HostInput.InvokeMenuItem(dropdownMenu, item)) {
                    throw new HostException("'" + item + "' is not an enabled item of the menu.");
                }
            } else if (menu is GenericMenu genericMenu) {
                // GenericMenu.Invoke returns false when no item has that text.
                if (!genericMenu.Invoke(item)) {
                    throw new HostException("'" + item + "' is not an item of the menu.");
                }
            } else if (menu is VisualElement popup) {
                // A popup with HostPick(string) takes the text directly. Otherwise the text is
                // looked up in HostMenuItems and its position is passed to HostPick(int), so B in
                // [A, B, C] picks 1.
                var pick = popup.GetType().GetMethod("HostPick", new Type[] { typeof(string) });
                if (pick != null) {
                    pick.Invoke(popup, new object[] { item });
                } else {
                    var items = (List<string>)popup.GetType().GetMethod("HostMenuItems", Type.EmptyTypes).Invoke(popup, null);
                    var index = items.IndexOf(item);
                    if (index < 0) {
                        throw new HostException("'" + item + "' is not a choice of the popup.");
                    }
                    popup.GetType().GetMethod("HostPick", new Type[] { typeof(int) }).Invoke(popup, new object[] { index });
                }
            } else {
                throw new HostException("No filter window, menu or popup is open.");
            }
        }

        /// <summary>
        /// Types into a text or number field; sets a toggle or an object field.
        /// </summary>
        private void TypeInto(VisualElement element, string text)
        {
            // A label names the field beside it, so the search also looks beside the target.
            foreach (var scope in new VisualElement[] { element, element.hierarchy.parent }) {
                // A target with no parent, such as a root element, is searched by itself only.
                if (scope == null) {
                    continue;
                }
                // A field found through Ui.FindMethod with a HostType(string) method takes the
                // text before any toggle or object field is considered.
                var (field, hostType) = Ui.FindMethod(scope, "HostType", typeof(string));
                if (field != null) {
                    hostType.Invoke(field, new object[] { text });
                    return;
                }
                // Q finds a Toggle among the scope's descendants when the scope itself is not one.
                // true, on and yes check it, and any other text unchecks it.
                var toggle = scope as Toggle ?? scope.Q<Toggle>();
                if (toggle != null) {
                    toggle.value = text == "true" || text == "on" || text == "yes";
                    return;
                }
                var objectField = scope as ObjectField ?? scope.Q<ObjectField>();
                if (objectField != null) {
                    try {
                        // none empties the field, and any other text must name an object. An
                        // ArgumentException from the pick is rethrown as a HostException, so it
                        // reports like other command errors.
                        objectField.HostPick(text == "none" ? null : FindObject(text));
                    } catch (ArgumentException e) {
                        throw new HostException(e.Message);
                    }
                    return;
                }
            }
            throw new HostException("No field to type into there.");
        }

        private void PrintHierarchy(GameObject gameObject, ref int row)
        {
            // The number of drawn textures is taken before the hierarchy callback runs. A higher
            // count afterwards means the callback drew an icon, and (icon) is printed.
            var drawn = GUI.HostDrawnTextures.Count;
            // Each row is a 300 by 16 rectangle at y = row × 16, so the third root object is drawn
            // at y 32.
            EditorApplication.hierarchyWindowItemOnGUI?.Invoke(gameObject.GetInstanceID(), new Rect(0, row * 16, 300, 16));
            // Transform is left out because every GameObject has one.
            var components = gameObject.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name);
            m_Out.WriteLine("  " + gameObject.name + (components.Any() ? " [" + string.Join(", ", components) + "]" : string.Empty) +
                            (GUI.HostDrawnTextures.Count > drawn ? " (icon)" : string.Empty) + (Selection.activeObject == gameObject ? " (selected)" : string.Empty));
            row++;
        }

        /// <summary>
        /// Prints a graph as it was last saved.
        /// </summary>
        private void PrintGraph(IGraph graph)
        {
            var component = graph as GraphComponent;
            var asset = graph as Subgraph;
            // The saved data comes from the component or from the subgraph asset. ownStore keeps
            // the graph's own data, because store may be swapped for a subgraph's data below.
            var store = component != null ? component.SavedData : asset?.SavedData;
            var ownStore = store;
            // The header shows the type, name, owner, the index for components, and whether the
            // object is marked changed.
            m_Out.WriteLine(graph.GetType().Name + " '" + graph.Name + "' on " + graph.Parent.name + (component != null ? " (index " + component.Index + ")" : string.Empty) +
                            (EditorUtility.IsDirty(graph as Object) ? " (marked changed)" : string.Empty));
            if (component != null && component.Subgraph != null) {
                m_Out.WriteLine("  uses subgraph " + (component.Subgraph as Object).name + "; its nodes:");
                // A component that uses a subgraph prints the subgraph's nodes, so store switches
                // to that asset's saved data.
                store = (component.Subgraph as Subgraph).SavedData;
            }
            if (store == null) {
                m_Out.WriteLine("  (not saved)");
                return;
            }
            // GraphModel.Load rebuilds the model from the saved data, so the listing shows what
            // was last saved rather than edits that have not been serialized.
            var model = GraphModel.Load(store);
            for (int i = 0; model.LogicNodes != null && i < model.LogicNodes.Length; ++i) {
                var node = model.LogicNodes[i];
                // The property arrays may be missing or shorter than the node array. A node
                // without properties prints no name, position, collapse state or comment.
                var properties = model.LogicNodeProperties != null && i < model.LogicNodeProperties.Length ? model.LogicNodeProperties[i] : null;
                var line = "  node " + i + " " + node.GetType().Name;
                if (properties != null) {
                    line += (string.IsNullOrEmpty(properties.DisplayName) ? string.Empty : " \"" + properties.DisplayName + "\"") + " at " + Point(properties.Position) +
                            (properties.Collapsed ? " collapsed" : string.Empty) + (string.IsNullOrEmpty(properties.Comment) ? string.Empty : " comment \"" + properties.Comment + "\"");
                }
                if (node is TreeTask task) {
                    // A ParentIndex of ushort.MaxValue marks the root task. Every other task
                    // prints its parent's index and its place among that parent's children.
                    line += task.ParentIndex == ushort.MaxValue ? " root" : " parent " + task.ParentIndex + " child " + task.SiblingIndex;
                } else if (node is FreeNode state && state.Connections.Length > 0) {
                    // A free node lists the indexes of the nodes its connections lead to, for
                    // example -> 2, 5.
                    line += " -> " + string.Join(", ", state.Connections.Select(c => c.TargetNodeIndex.ToString()));
                }
                // The first argument of IsNodeEnabled selects logic nodes when true and event
                // nodes when false.
                line += model.IsNodeEnabled(true, i) ? string.Empty : " disabled";
                // running is asked of the live graph rather than the loaded model, so it reflects
                // the current run.
                line += graph.IsNodeActive(true, i) ? " running" : string.Empty;
                m_Out.WriteLine(line + Fields(node));
            }
            for (int i = 0; model.EventNodes != null && i < model.EventNodes.Length; ++i) {
                var eventNode = model.EventNodes[i];
                var properties = model.EventNodeProperties != null && i < model.EventNodeProperties.Length ? model.EventNodeProperties[i] : null;
                // An event node prints its position when it has properties, then either
                // unconnected or the logic node it leads to.
                m_Out.WriteLine("  event " + i + " " + eventNode.GetType().Name + (properties != null ? " at " + Point(properties.Position) : string.Empty) +
                                (eventNode.ConnectedIndex == ushort.MaxValue ? " unconnected" : " -> node " + eventNode.ConnectedIndex) + (model.IsNodeEnabled(false, i) ? string.Empty : " disabled"));
            }
            foreach (var group in model.GroupProperties ?? new GroupProperties[0]) {
                // Each group prints its title, then the position and size of its rectangle.
                m_Out.WriteLine("  group \"" + group.Title + "\" " + Point(group.Rect.position) + " " + Point(group.Rect.size));
            }
            // The variables are the graph's own, also when its nodes come from a subgraph.
            if (ownStore != store) {
                model = GraphModel.Load(ownStore);
                m_Out.WriteLine("  its own variables:");
            }
            foreach (var variable in model.SharedVariables ?? new Opsive.GraphDesigner.Runtime.Variables.SharedVariable[0]) {
                // Each variable prints its name, element type and current value.
                m_Out.WriteLine("  variable " + variable.Name + " (" + variable.ElementType.Name + ") = " + variable.GetValue());
            }
            foreach (var group in model.SharedVariableGroups ?? new Opsive.GraphDesigner.Runtime.Variables.SharedVariableGroup[0]) {
                // A group without members prints an empty list.
                m_Out.WriteLine("  variable group " + group.Name + ": " + string.Join(", ", group.Members ?? new List<string>()));
            }
        }

        /// <summary>
        /// The node's own public fields that hold a value.
        /// </summary>
        private static string Fields(object node)
        {
            var fields = new List<string>();
            // Only public instance fields are read, inherited ones included.
            foreach (var field in node.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
                // Fields hidden from the inspector are skipped, as are fields declared on the
                // TreeTask or FreeNode base types, so only a node's own settings are shown.
                if (field.GetCustomAttribute<HideInInspector>() != null || field.DeclaringType == typeof(TreeTask) || field.DeclaringType == typeof(FreeNode)) {
                    continue;
                }
                var value = field.GetValue(node);
                // Null values, empty strings and empty collections are left out to keep the line
                // short.
                if (value == null || (value is string text && text.Length == 0) || (value is System.Collections.ICollection collection && collection.Count == 0)) {
                    continue;
                }
                var shown = Shown(value);
                // A value that prints as its own type name, as object.ToString does by default,
                // carries no information and is dropped.
                if (!string.IsNullOrEmpty(shown) && shown != value.GetType().ToString()) {
                    fields.Add(field.Name + "=" + shown);
                }
            }
            // The result is appended to the node's line, for example " {Duration=2,
            // Target=Player}", or is empty when no field qualifies.
            return fields.Count == 0 ? string.Empty : " {" + string.Join(", ", fields) + "}";
        }

        private static string Shown(object value)
        {
            // The type checks run in order: a node reference prints as node and its index, and an
            // unnamed shared variable prints its value. A named variable prints Scope/Name, a
            // Unity object its name, and an entity prefab its asset path. An override prints as
            // source->override, and a list prints as [a, b], with each item shown recursively.
            return value == null ? "null" : value is ILogicNode reference ? "node " + reference.Index : value is Opsive.GraphDesigner.Runtime.Variables.SharedVariable variable ?
                   (string.IsNullOrEmpty(variable.Name) ? Convert.ToString(variable.GetValue(), CultureInfo.InvariantCulture) : variable.Scope + "/" + variable.Name) :
                   value is Object unityObject ? unityObject.name :
                   value is Unity.Entities.Serialization.EntityPrefabReference prefab ? AssetDatabase.GUIDToAssetPath(prefab.AssetGUID.ToString()) :
                   value is Opsive.GraphDesigner.Runtime.Variables.SharedVariableOverride entry ? Shown(entry.Source) + "->" + Shown(entry.Override) :
                   value is System.Collections.IList list ? "[" + string.Join(", ", list.Cast<object>().Select(Shown)) + "]" :
                   Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string Point(Vector2 point)
        {
            // Each coordinate keeps at most one decimal with invariant culture, so (12.34, -5)
            // prints as (12.3,-5).
            return string.Format(CultureInfo.InvariantCulture, "({0:0.#},{1:0.#})", point.x, point.y);
        }
    }

    /// <summary>
    /// A window showing an inspector or a settings page.
    /// </summary>
    public class PageWindow : EditorWindow { }
}
