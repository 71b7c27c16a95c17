/*
 * Drives a scripted editor host and checks the text it returns, covering the graph window's
 * toolbar, history, lock, save timing, undo, panels, component menu, export, status bar, error
 * window, settings page, find, and locking across windows. Each test opens a HostSession, passes
 * newline-separated commands to Run, and asserts on substrings, regex matches or exact equality of
 * the output. The two script constants are reused as building blocks. Tests that change the shared
 * settings singleton or editor preferences restore them in finally blocks, so later tests start
 * from the defaults.
 */
using Example;
using Opsive.GraphDesigner.Editor;
using UnityEditor;
using Xunit;

namespace Opsive.GraphDesigner.Tests
{
    /// <summary>
    /// The window jobs (J3-J16): toolbar, save, undo, panels, graph component, export, status bar, error window, settings, hierarchy icon, find.
    /// </summary>
    public class WindowJobTests
    {
        /// <summary>
        /// Creates Agent with an unnamed tree graph, which the window labels "Tree Graph", and a
        /// second one named Patrol. It then selects Agent and opens the window, so "Agent - Tree
        /// Graph" is the graph loaded first.
        /// </summary>
        private const string c_Open = "new-object Agent\nadd-graph Agent tree\nadd-graph Agent tree Patrol\nselect Agent\nmenu \"Tools/Example/Tree Graph\"\n";
        /// <summary>
        /// Places a Sequence and a Counter 200 units below it without linking them, so the loaded
        /// graph has exactly the two errors asserted later: a parent with no children and a child
        /// with no parent.
        /// </summary>
        private const string c_Two = "context GridBackground\npick \"Create Task\"\npick Sequence\ncontext GridBackground+0,200\npick \"Create Task\"\npick Counter\n";

        /// <summary>
        /// The exact string the color command reports for a highlighted node. Found and
        /// error-selected nodes are compared against it verbatim, so any change to the highlight
        /// color must be matched here.
        /// </summary>
        private const string c_Orange = "0.74 0.41 0 0.9";

        /// <summary>
        /// The status label shows "Owner - Graph" for whichever graph is loaded, and most
        /// assertions read it to learn what is shown.
        /// </summary>
        private static string Shown(HostSession s) { return s.Run("tree status-label"); }
        /// <summary>
        /// Trimmed so equality with c_Orange is not broken by trailing whitespace in the command
        /// output.
        /// </summary>
        private static string Color(HostSession s, string node) { return s.Run("color " + node).Trim(); }

        [Fact]
        public void ToolbarChoosesAGraphAndJumpsToItsOwner()
        {
            using (var s = new HostSession()) {
                s.Run("new-object Warden\nadd-graph Warden tree Watch\n" + c_Open);
                // The graph dropdown lists only the selected owner's graphs as "Menu: item |
                // item".
                Assert.Contains("Menu: Patrol | Tree Graph", s.Run("click \"Tree Graph\""));
                s.Run("pick Patrol");
                Assert.Contains("Agent - Patrol", Shown(s));
                // The owner button offers every other object that has a graph, which here includes
                // Warden.
                Assert.Contains("| Warden", s.Run("click Agent"));
                s.Run("pick Warden");
                Assert.Contains("Warden - Watch", Shown(s));
            }
        }

        [Fact]
        public void HistoryGoesBackAndForward()
        {
            using (var s = new HostSession()) {
                // Going back right after opening stays on the first history entry, the Tree Graph
                // loaded by c_Open.
                s.Run("new-object Guard\nadd-graph Guard tree Watch\n" + c_Open + "click LightPreviousIcon");
                Assert.Contains("Agent - Tree Graph", Shown(s));
                // Selecting Guard loads Watch, so history is Tree Graph, Patrol, Watch. Two back
                // steps then reach the start, where the previous button must be disabled.
                s.Run("click \"Tree Graph\"\npick Patrol\nselect Guard\nclick LightPreviousIcon");
                Assert.Contains("Agent - Patrol", Shown(s));
                s.Run("click LightPreviousIcon");
                Assert.Contains("Agent - Tree Graph", Shown(s));
                Assert.Matches("LightPreviousIcon\" \\([^)]*\\) disabled", s.Run("tree ToolbarView"));
                // Two forward steps walk Patrol and then Watch.
                s.Run("click LightNextIcon\nclick LightNextIcon");
                Assert.Contains("Guard - Watch", Shown(s));
                // A removed graph is not loaded again.
                s.Run("select Agent\nclick \"Tree Graph\"\npick Patrol\nanswer yes\ncontext GridBackground\npick \"Remove Tree Graph\"\nselect Guard\nclick LightPreviousIcon\nclick LightPreviousIcon");
                Assert.DoesNotContain("Patrol", Shown(s));
                s.Run("click LightPreviousIcon\nclick LightNextIcon");
                // A further back and forward step also skips the removed graph.
                Assert.DoesNotContain("Patrol", Shown(s));
            }
        }

        [Fact]
        public void LockKeepsTheObjectAndTheIconTellsIt()
        {
            using (var s = new HostSession()) {
                // Rock has no graph, and the queued yes is consumed by the window opening.
                s.Run("new-object Agent\nadd-graph Agent tree\nnew-object Rock\nmenu \"Tools/Example/Tree Graph\"\nanswer yes");
                // Locking while the selection holds no graph only shows a message and does not
                // lock.
                Assert.Contains("shown: Unable to Lock Object", s.Run("click lock-button"));
                s.Run("select Agent\nclick lock-button");
                Assert.Contains("LightLockIcon", s.Run("tree lock-button"));
                // While locked, selecting Rock does not replace the shown graph.
                s.Run("select Rock\ninspect Agent\npanel \"Tree Graph\"\nclick GridBackground");
                Assert.Contains("Agent - Tree Graph", Shown(s));
                // Toggling twice leaves the lock on, and re-inspecting through the panel keeps it.
                s.Run("click lock-button\nclick lock-button\ninspect Agent\npanel \"Tree Graph\"\nclick GridBackground");
                Assert.Contains("LightLockIcon", s.Run("tree lock-button"));
                s.Run("click lock-button");
                Assert.Contains("LightUnlockIcon", s.Run("tree lock-button"));
            }
        }

        [Fact]
        public void WithoutAutoSaveEditsWaitForASavePoint()
        {
            using (var s = new HostSession()) {
                try {
                    // Three separate prefabs give each save path an untouched asset to check.
                    s.Run("new-object Agent\nadd-graph Agent tree\nnew-prefab Agent Assets/A.prefab\nnew-prefab Agent Assets/B.prefab\nnew-prefab Agent Assets/C.prefab\nselect Assets/A.prefab\nmenu \"Tools/Example/Tree Graph\"\n" + c_Two);
                    // Ctrl+Shift+S must not save, while cmd+S does.
                    s.Run("key ctrl+shift+S");
                    Assert.DoesNotContain("marked changed", s.Run("data Assets/A.prefab"));
                    s.Run("key cmd+S");
                    Assert.Contains("marked changed", s.Run("data Assets/A.prefab"));
                    s.Run("select Assets/B.prefab\n" + c_Two);
                    Assert.DoesNotContain("marked changed", s.Run("data Assets/B.prefab"));
                    // Moving the selection away from prefab B commits its pending edits.
                    s.Run("select Agent");
                    Assert.Contains("marked changed", s.Run("data Assets/B.prefab"));
                    // With Auto Save Prefab on, edits to C are marked at once, without any save
                    // point.
                    s.Run("settings \"Preferences/Tree Graph\"\ntype \"Auto Save Prefab\" on\npanel \"Tree Graph\"\nselect Assets/C.prefab\n" + c_Two);
                    Assert.Contains("marked changed", s.Run("data Assets/C.prefab"));
                } finally {
                    // The setting lives on a shared singleton and would otherwise leak into later
                    // tests.
                    TreeGraphSettings.Instance.AutoSavePrefab = false;
                }
            }
        }

        [Fact]
        public void UndoAndRedoReloadTheGraph()
        {
            using (var s = new HostSession()) {
                // Undo drops the last created node, Counter, and reloads the graph.
                s.Run(c_Open + c_Two + "undo");
                Assert.DoesNotContain("Counter", s.Run("tree contentViewContainer"));
                s.Run("redo\nredo");
                // The quoted name proves a Counter node is shown again, not just the word in other
                // text.
                Assert.Contains("\"Counter\"", s.Run("tree contentViewContainer"));
            }
        }

        [Fact]
        public void PanelsArrangeAndResizeAndArePersisted()
        {
            using (var s = new HostSession()) {
                try {
                    s.Run(c_Open + "click LightPanelVerticalSwitchIcon\ndrag \"Element Inspector\" 0 -100");
                    var stacked = s.Run("tree panel");
                    // Vertical arrangement stacks Shared Variables above Element Inspector within
                    // the same panel.
                    Assert.True(stacked.IndexOf("Shared Variables") < stacked.IndexOf("Element Inspector"));
                    s.Run("close\nmenu \"Tools/Example/Tree Graph\"");
                    // Reopening reproduces the identical panel tree, so both arrangement and sizes
                    // came from the stored preferences.
                    Assert.Equal(stacked, s.Run("tree panel"));
                    s.Run("click LightPanelHorizontalSwitchIcon\nclose\nmenu \"Tools/Example/Tree Graph\"");
                    // Horizontal arrangement moves Shared Variables into a second panel container.
                    Assert.DoesNotContain("Shared Variables", s.Run("tree panel"));
                    Assert.Contains("Shared Variables", s.Run("tree panel#2"));
                } finally {
                    // Deletes every preference the panel test may have written, each stored under
                    // the "Opsive.GraphDesigner." prefix.
                    foreach (var key in new[] { "PanelArrangement", "PanelSize.Left", "PanelSize.Right", "PanelSize.LeftInspector0", "PanelSize.LeftInspector1" }) {
                        EditorPrefs.DeleteKey("Opsive.GraphDesigner." + key);
                    }
                }
            }
        }

        [Fact]
        public void ContextMenuAddsAndRemovesTheComponent()
        {
            using (var s = new HostSession()) {
                s.Run("new-object Agent\nselect Agent\nmenu \"Tools/Example/Tree Graph\"");
                // With no component present, removal is offered but disabled.
                Assert.Contains("Remove Tree Graph (Disabled)", s.Run("context GridBackground"));
                // Adds the component twice, then declines the removal prompt, so two components
                // remain.
                s.Run("pick \"Add Tree Graph\"\ncontext GridBackground\npick \"Add Tree Graph\"\nanswer no\ncontext GridBackground\npick \"Remove Tree Graph\"");
                Assert.Contains("[TreeGraph, TreeGraph]", s.Run("hierarchy"));
                // Confirming removes exactly one of the two.
                s.Run("answer yes\ncontext GridBackground\npick \"Remove Tree Graph\"");
                Assert.Contains("Agent [TreeGraph] ", s.Run("hierarchy"));
            }
        }

        [Fact]
        public void ExportMakesASubgraphAndAPrefabWithTheNodes()
        {
            using (var s = new HostSession()) {
                // A file path under Assets exports a subgraph whose first node is the Sequence.
                s.Run(c_Open + c_Two + "answer file Assets/AI/Agent.asset\nclick Export");
                // Carriage returns are stripped so the multi-line match holds on any platform's
                // line endings.
                Assert.Contains("TreeSubgraph 'Tree Graph' on Agent\n  node 0 Sequence", s.Run("data Assets/AI/Agent.asset").Replace("\r", ""));
                s.Run("answer file Assets/AI/AgentPrefab.prefab\nclick Export");
                Assert.Contains("node 1 Counter", s.Run("data Assets/AI/AgentPrefab.prefab"));
                s.Run("answer file Exports/Agent.asset\nclick Export");
                // GetFiles does not recurse, so the earlier exports in Assets/AI do not count. The
                // export outside Assets must leave the Assets root with no files.
                Assert.Empty(System.IO.Directory.GetFiles(System.IO.Path.Combine(AssetDatabase.ProjectRoot, "Assets")));
            }
        }

        [Fact]
        public void StatusBarPlaysStepsAndCountsTheShownGraphsErrors()
        {
            using (var s = new HostSession()) {
                s.Run(c_Open + c_Two);
                // The error count belongs to the shown graph only. The empty Patrol graph shows
                // none.
                Assert.Contains("\"2 Errors\"", s.Run("tree StatusView"));
                s.Run("click \"Tree Graph\"\npick Patrol");
                // The icon's name is removed first so it cannot satisfy the check by itself.
                Assert.DoesNotContain("Error", s.Run("tree StatusView").Replace("ErrorIcon", ""));
                // Linking the slot to Counter clears both errors. Play then pause plus one tick
                // starts the tree at the root.
                s.Run("click Patrol\npick \"Tree Graph\"\ndrag horizontal-output-slot to Counter\nclick PlayLightIcon\nclick PauseLightIcon\ntick");
                Assert.Contains("Sequence at (420,380) root running", s.Run("data Agent"));
                s.Run("click StepLightIcon");
                // One step moves execution from the Sequence to its child Counter.
                Assert.Contains("Counter at (420,570) parent 0 child 0 running", s.Run("data Agent"));
                s.Run("click StopLightIcon\nclick PauseLightIcon");
                // After stop, the pause button gives way to play again.
                Assert.Contains("\"PlayLightIcon\"", s.Run("tree StatusView"));
            }
        }

        [Fact]
        public void ErrorWindowListsTheErrorsAndIdentifiesTheNode()
        {
            using (var s = new HostSession()) {
                s.Run(c_Open + c_Two);
                var list = s.Run("click \"2 Errors\"\ntree");
                Assert.Contains("\"Sequence has no children.\"", list);
                Assert.Contains("\"Counter has no parent.\"", list);
                s.Run("click \"Counter has no parent.\"\npanel \"Tree Graph\"");
                // Selecting an error entry highlights its node in the graph window.
                Assert.Equal(c_Orange, Color(s, "Counter"));
                // After 1100 and then 100 more ticks the highlight has begun to fade. After 300
                // more it has settled on the plain node color.
                s.Run("tick 1100\ntick 100");
                Assert.NotEqual(c_Orange, Color(s, "Counter"));
                s.Run("tick 300");
                Assert.Equal("0.74 0.74 0.74 0.9", Color(s, "Counter"));
                s.Run("click \"Tree Graph\"\npick Patrol\npanel \"Error Window\"");
                Assert.Contains("does not contain any errors", s.Run("tree"));
                // With no graph window open, the error window only prompts to open one.
                Assert.Contains("Open a graph to evaluate the errors.", s.Run("panel \"Tree Graph\"\nclose\npanel \"Error Window\"\ntree"));
                // The error window follows a graph window opened again or still open, and lets go of graph windows once closed.
                Assert.Contains("\"Sequence has no children.\"", s.Run("select Agent\nmenu \"Tools/Example/Tree Graph\"\npanel \"Error Window\"\ntree"));
                s.Run("new-object Guard\nadd-graph Guard free\nselect Guard\nmenu \"Tools/Example/Free Graph\"\npanel \"Tree Graph\"\nclose");
                // After a second graph window closes, the error window reports from a remaining
                // window, here Agent's error-free Patrol graph.
                Assert.Contains("does not contain any errors", s.Run("panel \"Error Window\"\ntree"));
                s.Run("close\nselect Agent\nmenu \"Tools/Example/Tree Graph\"");
                // Once closed, the error window must no longer be subscribed to graph changes.
                Assert.DoesNotContain(GraphWindow.Instance.OnGraphChange.GetInvocationList(), d => d.Target is ErrorWindow);
            }
        }

        [Fact]
        public void SettingsPageChangesWhatItGoverns()
        {
            using (var s = new HostSession()) {
                try {
                    s.Run(c_Open + c_Two + "new-object Rock\ndrawn\nsettings \"Preferences/Tree Graph\"");
                    s.Run("type \"Grid Line Spacing\" 20\ntype \"Grid Line Transparency\" 0.5\ntype \"Check For Errors\" off\ntype \"Show Node Icon\" off\ntype \"Show Hierarchy Icon\" off");
                    Assert.DoesNotContain("(icon)", s.Run("hierarchy"));
                    s.Run("panel \"Tree Graph\"");
                    // A spacing of 20 puts grid lines at 0, 20, 40, drawn with the reduced alpha.
                    Assert.Contains("lines 0 0 0 0.06 at x 0, 20, 40", s.Run("drawn"));
                    s.Run("panel \"Settings: Preferences/Tree Graph\"\ntype \"Grid Line Transparency\" 7");
                    // An out-of-range transparency of 7 is not shown back in the field.
                    Assert.DoesNotContain("\"7\"", s.Run("tree"));
                    s.Run("panel \"Tree Graph\"");
                    Assert.DoesNotContain("Errors", s.Run("tree StatusView"));
                    Assert.DoesNotContain("#icon", s.Run("tree contentViewContainer"));
                } finally {
                    var settings = TreeGraphSettings.Instance;
                    // Restores the defaults the other tests expect.
                    settings.GridLineSpacing = 10;
                    settings.GridLineTransparency = 1;
                    settings.CheckForErrors = settings.ShowNodeIcon = settings.ShowHierarchyIcon = true;
                }
            }
        }

        [Fact]
        public void FindHighlightsByNameAndVariable()
        {
            using (var s = new HostSession()) {
                // Renames c_Two's Counter to Perform, adds a separate Counter, and binds Perform
                // to the shared Speed variable. The text "er" then matches both task names but not
                // Sequence.
                s.Run(c_Open + "type DefaultTextField Speed\nclick \"Add Variable\"\npick Single\n" + c_Two.Replace("Counter", "Perform") +
                      "context GridBackground+200,200\npick \"Create Task\"\npick Counter\nclick Perform\nclick toggle-shared\nclick \"(none)\"\npick Speed\nclick GridBackground\nclick Find\ntype TreeTask er");
                Assert.Equal(c_Orange, Color(s, "Perform"));
                Assert.Equal(c_Orange, Color(s, "Counter"));
                Assert.NotEqual(c_Orange, Color(s, "Sequence"));
                // The variable filter offers none, each shared variable, and dynamic.
                Assert.Matches(@"Popup: \(none\) \|.* Speed \|.* \(dynamic\)", s.Run("click \"(none)\""));
                s.Run("pick Speed");
                Assert.Equal(c_Orange, Color(s, "Perform"));
                // Filtering by Speed keeps only Perform, the one node bound to it.
                Assert.NotEqual(c_Orange, Color(s, "Counter"));
                s.Run("context Speed\npick Rename\ntype LabelTextFieldControl Span");
                // A renamed variable appears under its new name in the popup.
                Assert.Contains("PopupField`1 \"Span\"", s.Run("tree"));
                s.Run("type TreeTask xyz");
                Assert.NotEqual(c_Orange, Color(s, "Perform"));
                // The dynamic option matches by typed variable name, so "Span" finds Perform
                // again.
                s.Run("click Find\nclick Find\nclick \"(none)\"\npick \"(dynamic)\"\ntype Variable Span");
                Assert.Equal(c_Orange, Color(s, "Perform"));
                // A found node that is deleted leaves the results.
                s.Run("click X\ntype TreeTask er\nclick Counter\ncommand Delete\ntype TreeTask e");
                Assert.Equal(c_Orange, Color(s, "Sequence"));
                s.Run("click \"Tree Graph\"\npick Patrol");
                // Shared variables are per graph, so Patrol's popup has no Span.
                Assert.DoesNotContain(" Span ", s.Run("click \"(none)\""));
            }
        }

        [Fact]
        public void AnotherWindowsSaveLeavesTheLockedGraph()
        {
            using (var s = new HostSession()) {
                // Locks Patrol, then opens a second window on Guard's free graph.
                s.Run("new-object Guard\nadd-graph Guard free\n" + c_Open + "click \"Tree Graph\"\npick Patrol\nclick lock-button\nselect Guard\nmenu \"Tools/Example/Free Graph\"");
                s.Run("context GridBackground\npick \"Create State\"\npick State\npanel \"Tree Graph\"\nclick GridBackground");
                // Saving in the other window must not swap out the locked graph.
                Assert.Contains("Agent - Patrol", Shown(s));
            }
        }
    }
}
