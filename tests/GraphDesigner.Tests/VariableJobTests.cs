/*
 * Drives the example editor host with newline-separated command scripts to test the
 * shared-variables panel and the container inspectors. Each test opens a HostSession, builds a
 * script from HostSession.OpenTree, HostSession.AddVariable and the local Group helper, and then
 * reads back either a visual-tree dump or the "data" dump of an object. Rows turns the list's tree
 * dump into one comma-separated string, so a single Assert.Equal checks both which rows are
 * present and their order. The tests cover variables in each scope, refused names, edits to
 * variables and groups, property binding, syncing a graph with its subgraph, and editing
 * containers through their own inspectors.
 */
using Opsive.GraphDesigner.Runtime.Variables;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Opsive.GraphDesigner.Tests
{
    /// <summary>
    /// The shared-variables panel and the container inspectors (J35-J41).
    /// </summary>
    public class VariableJobTests
    {
        /// <summary>
        /// Opens the split button's dropdown, picks Group, types the name and adds it. It ends with
        /// a newline so it can be joined to further commands, as in Group("G1") followed by "drag B
        /// 0 25".
        /// </summary>
        private static string Group(string name) { return "click split-dropdown-button\npick Group\ntype DefaultTextField " + name + "\nclick \"Add Group\"\n"; }

        /// <summary>The names shown in the panel's list, top to bottom.</summary>
        private static string Rows(HostSession s)
        {
            // Captures the quoted text after each "Label" that has two spaces before it, in tree
            // order. Rows A and B give "A,B", and an empty list gives "", which the subgraph test
            // checks.
            return string.Join(",", Regex.Matches(s.Run("tree DynamicReorderableList"), "  Label \"([^\"]+)\"").Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void ScopeTabsShowTheirContainerAndDisableWhatTheSelectionCannotHave()
        {
            using (var s = new HostSession()) {
                // Sets up a subgraph asset, a Guard object with a graph and a prefab made from it,
                // then adds Speed under the Graph tab and Level under the Scene tab.
                s.Run(HostSession.OpenTree + "new-subgraph Assets/Sub.asset tree\nnew-object Guard\nadd-graph Guard tree\nnew-prefab Guard Assets/Guard.prefab\n" +
                      HostSession.AddVariable("Speed", "Single") + "click Scene\n" + HostSession.AddVariable("Level", "String"));
                // With the Scene tab active the list holds only Level, so each tab lists only its
                // own container's variables.
                Assert.Equal("Level", Rows(s));
                s.Run("click Graph");
                Assert.Equal("Speed", Rows(s));
                // An asset has no game object or scene: the Scene tab falls back to Graph and cannot be clicked.
                var tabs = s.Run("click Scene\nselect Sub\ntree TabToolbar");
                // The pattern needs "disabled" on the same line as the tab's label, so each tab's
                // state is checked on its own line.
                Assert.Matches("\"GameObject\"[^\n]*disabled", tabs);
                Assert.Matches("\"Scene\"[^\n]*disabled", tabs);
                // On the asset, the Scene tab falls back to Graph, so Depth is stored in Sub's own
                // data.
                Assert.Contains("variable Depth", s.Run("click Scene\n" + HostSession.AddVariable("Depth", "Int32") + "data Sub"));
                // A prefab has a game object but no scene, so only the Scene tab stays disabled.
                tabs = s.Run("select Assets/Guard.prefab\ntree TabToolbar");
                Assert.DoesNotMatch("\"GameObject\"[^\n]*disabled", tabs);
                Assert.Matches("\"Scene\"[^\n]*disabled", tabs);
            }
        }

        [Fact]
        public void VariablesAreMadeInEachScopeWithTheContainerMadeWhenMissing()
        {
            using (var s = new HostSession()) {
                // The test only checks that this text does not appear in the output after a Single
                // variable is added.
                Assert.DoesNotContain("UnknownSharedVariable", s.Run(HostSession.OpenTree + HostSession.AddVariable("Speed", "Single")));
                // The Project container may not exist yet. When ProjectSharedVariables.Instance is
                // null, the script answers yes to the prompt, so the test runs either way.
                s.Run("click GameObject\n" + HostSession.AddVariable("Health", "Int32") + "click Scene\n" + HostSession.AddVariable("Level", "String") +
                      "click Project\ntype DefaultTextField Gravity\nclick \"Add Variable\"" + (ProjectSharedVariables.Instance == null ? "\nanswer yes" : string.Empty) + "\npick Vector3");
                Assert.Contains("Gravity", Rows(s));
                Assert.Contains("variable Speed (Single)", s.Run("data Agent"));
                var hierarchy = s.Run("hierarchy");
                // A GameObject-scope variable puts a GameObjectSharedVariables component on Agent,
                // and a Scene-scope variable makes a "Shared Variables" object that holds
                // SceneSharedVariables.
                Assert.Contains("Agent [TreeGraph, GameObjectSharedVariables]", hierarchy);
                Assert.Contains("Shared Variables [SceneSharedVariables]", hierarchy);
            }
        }

        [Fact]
        public void EmptyReservedAndTakenNamesAreRefusedAndNoSelectionTakesNoVariable()
        {
            using (var s = new HostSession()) {
                s.Run(HostSession.OpenTree + HostSession.AddVariable("Speed", "Single"));
                // The empty name, the "(none)" name and the taken name "Speed" must each leave the
                // button disabled.
                foreach (var name in new[] { "\"\"", "\"(none)\"", "Speed" }) {
                    Assert.Matches("\"Add Variable\"[^\n]*disabled", s.Run("type DefaultTextField " + name + "\ntree SplitButton"));
                }
                Assert.DoesNotMatch("\"Add Variable\"[^\n]*disabled", s.Run("type DefaultTextField Pace\ntree SplitButton"));
                // Enter adds as the button does, and only for a name that the button takes.
                Assert.Contains("variable p (Int32)", s.Run("click DefaultTextField\nkey p\nkey Return\npick Int32\ndata Agent"));
                // "p" is now taken, so Return must not open the filter window.
                Assert.DoesNotContain("Filter window", s.Run("click DefaultTextField\nkey p\nkey Return"));
                // With nothing selected, the add does nothing, and Agent's data gains no "Other".
                Assert.DoesNotContain("Other", s.Run("select none\n" + HostSession.AddVariable("Other", "Single") + "data Agent"));
            }
        }

        [Fact]
        public void VariablesAreRenamedDuplicatedRetypedEditedAndRemoved()
        {
            using (var s = new HostSession()) {
                // Dist is duplicated into "Dist (1)", the first FloatField (Dist's) is set to 2.5,
                // Range is retyped to String and the copy is removed.
                s.Run(HostSession.OpenTree + HostSession.AddVariable("Dist", "Single") + HostSession.AddVariable("Range", "Int32") + "context Dist\npick Duplicate\ntype FloatField 2.5\n" +
                      "context Range\npick \"Change Type\"\npick String\ncontext \"Dist (1)\"\npick Remove");
                Assert.Equal("Dist,Range", Rows(s));
                var data = s.Run("data Agent");
                Assert.Contains("variable Dist (Single) = 2.5", data);
                Assert.Contains("variable Range (String)", data);
                // A node field bound to the variable follows its rename; a taken name is refused.
                s.Run("context GridBackground\npick \"Create Task\"\npick Perform\nclick Perform\nclick toggle-shared\nclick \"(none)\"\npick Dist\n" +
                      "dblclick Dist#2\ntype LabelTextFieldControl Gap\nclick Range\ndblclick Gap#2\ntype LabelTextFieldControl Range\nclick Range");
                data = s.Run("data Agent");
                Assert.Contains("Distance=Graph/Gap", data);
                // Gap keeps its name and Single type because renaming it to Range is refused.
                Assert.Contains("variable Gap (Single)", data);
            }
        }

        [Fact]
        public void GroupsAreMadeJoinedRenamedDuplicatedLeftAndRemoved()
        {
            using (var s = new HostSession()) {
                // Dragging B down 25 drops it under G1's header, which makes it a member.
                s.Run(HostSession.OpenTree + HostSession.AddVariable("A", "Single") + HostSession.AddVariable("B", "Int32") + Group("G1") + "drag B 0 25");
                Assert.Contains("variable group G1: B\n", s.Run("data Agent"));
                // G1 is renamed to Moves and then duplicated. The copy "Moves (1)" lands at the
                // end and takes no members.
                s.Run("dblclick G1\ntype LabelTextFieldControl#2 Moves\nclick A\ncontext Moves\npick Duplicate");
                Assert.Equal("A,Moves,B,Moves (1)", Rows(s));
                // Dragging B up 40 moves it above A and out of the group, which leaves Moves
                // empty.
                s.Run("drag B 0 -40\ncontext \"Moves (1)\"\npick Remove");
                Assert.Equal("B,A,Moves", Rows(s));
                Assert.Contains("variable group Moves: \n", s.Run("data Agent"));
            }
        }

        [Fact]
        public void GroupRowsStayUnderTheirGroupWhenRowsAboveAreDuplicatedOrRemoved()
        {
            using (var s = new HostSession()) {
                // The duplicate "A (1)" is inserted right after A, and B still sits under G1.
                s.Run(HostSession.OpenTree + HostSession.AddVariable("A", "Single") + HostSession.AddVariable("B", "Int32") + Group("G1") + "drag B 0 25\ncontext A\npick Duplicate");
                Assert.Equal("A,A (1),G1,B", Rows(s));
                s.Run("context A\npick Remove\ncontext \"A (1)\"\npick Remove");
                Assert.Equal("G1,B", Rows(s));
                // A removed member leaves its group.
                Assert.Contains("variable group G1: \n", s.Run("context B\npick Remove\ndata Agent"));
            }
        }

        [Fact]
        public void PropertyBindingVariableTakesTheBoundPropertysValue()
        {
            using (var s = new HostSession()) {
                // Property binding is switched on for Title before any object is set.
                s.Run(HostSession.OpenTree + HostSession.AddVariable("Title", "String") + "context Title\npick \"Enable Property Binding\"");
                // With no object set, the popup offers no GameObject/name, and "close" dismisses
                // it.
                Assert.DoesNotContain("GameObject/name", s.Run("click FilterWindowPopupField\nclose"));
                s.Run("type Object Agent\nclick FilterWindowPopupField\npick GameObject/name");
                // The bound value reads Agent's name.
                Assert.Contains("variable Title (String) = Agent", s.Run("data Agent"));
                // After Agent is selected again, the popup still shows the bound property "name".
                Assert.Contains("FilterWindowPopupField \"name\"", s.Run("select none\nselect Agent\ntree DynamicReorderableList"));
            }
        }

        [Fact]
        public void GraphKeepsItsVariablesInStepWithItsSubgraph()
        {
            using (var s = new HostSession()) {
                // The empty group once stopped the graph from taking the subgraph's groups.
                s.Run("new-object Agent\nadd-graph Agent tree\nnew-subgraph Assets/Sub.asset tree\nselect Sub\nmenu \"Tools/Example/Tree Graph\"\n" +
                      HostSession.AddVariable("Dist", "Single") + HostSession.AddVariable("Range", "Int32") + Group("Motion") + "inspect Agent\ntype Subgraph Sub\npanel \"Tree Graph\"\nselect Agent");
                // Agent's panel shows Sub's rows, group included.
                Assert.Equal("Dist,Range,Motion", Rows(s));
                // The graph's own value stays its own when its rows are moved.
                var data = s.Run("type FloatField 3\ndrag Dist 0 45\ndata Sub");
                Assert.Contains("variable Dist (Single) = 0", data);
                Assert.Contains("variable group Motion: Dist\n", data);
                // A variable added from Agent's panel lands in Sub.
                s.Run("click split-dropdown-button\npick Variable\n" + HostSession.AddVariable("Pace", "Single"));
                Assert.Contains("variable Pace", s.Run("data Sub"));
                s.Run("select Sub\ncontext Range\npick Remove\nselect Agent");
                // Removing Range on Sub changes Agent's list to match.
                Assert.Equal("Motion,Dist,Pace", Rows(s));
                Assert.Contains("FloatField \"3\"", s.Run("tree DynamicReorderableList"));
                // Agent's own value of 3 for Dist survives the remove.
                Assert.Contains("its own variables:\n  variable Dist (Single) = 3", s.Run("data Agent"));
                // Without a subgraph the graph keeps none of its variables.
                s.Run("panel \"Inspector: Agent\"\ntype Subgraph none\npanel \"Tree Graph\"");
                // Rows gives an empty string when the list has no labels.
                Assert.Equal("", Rows(s));
                Assert.DoesNotContain("variable", s.Run("data Agent"));
            }
        }

        [Fact]
        public void ContainerInspectorsEditTheContainerTheyWereOpenedOn()
        {
            using (var s = new HostSession()) {
                // Guard gets a GameObject-scope Alert, and Agent gets a graph-scope Health and a
                // scene-scope Level.
                s.Run("new-object Agent\nadd-graph Agent tree\nnew-object Guard\nadd-graph Guard tree\nselect Guard\nmenu \"Tools/Example/Tree Graph\"\nclick GameObject\n" +
                      HostSession.AddVariable("Alert", "Boolean") + "select Agent\n" + HostSession.AddVariable("Health", "Int32") + "click Scene\n" + HostSession.AddVariable("Level", "String"));
                // The inspector opened on Guard adds Alarm and retypes it.
                s.Run("inspect Guard\n" + HostSession.AddVariable("Alarm", "Int32") + "context Alarm\npick \"Change Type\"\npick Single");
                // The list shows Guard's GameObject variables, not Agent's Health.
                Assert.Equal("Alert,Alarm", Rows(s));
                // The scene container's inspector adds Score with the value 7, then the script
                // returns to the graph window, where the Scene tab is still active.
                s.Run("inspect \"Shared Variables\"\n" + HostSession.AddVariable("Score", "Int32") + "type IntegerField 7\npanel \"Tree Graph\"");
                Assert.Equal("Level,Score", Rows(s));
                Assert.Contains("IntegerField \"7\"", s.Run("tree DynamicReorderableList"));
            }
        }
    }
}
