/*
 * Drives node editing in the tree and free graph windows through HostSession commands, then
 * asserts on the graph data and the visual tree the host prints. Open starts a session with an
 * Agent holding a graph of the given kind and opens the matching window. Add builds the command
 * text that places a node of a type at an offset on the grid background. X reads a node's x
 * position out of the printed data so that spacing can be compared. Several tests run a tree
 * session and then a free session, each disposed before the next starts.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using Xunit;

namespace Opsive.GraphDesigner.Tests
{
    /// <summary>
    /// The node jobs (J20-J23, J25, J27, J28): add, connect, delete, copy and paste nodes, the node menu, watched fields and inline views.
    /// </summary>
    public class NodeJobTests
    {
        /// <summary>
        /// kind is passed to add-graph unchanged. Any value other than tree opens the Free Graph
        /// menu item.
        /// </summary>
        private static HostSession Open(string kind)
        {
            var session = new HostSession();
            session.Run("new-object Agent\nadd-graph Agent " + kind + "\nselect Agent\nmenu \"Tools/Example/" + (kind == "tree" ? "Tree" : "Free") + " Graph\"");
            return session;
        }

        private static string Add(int x, int y, string type)
        {
            // The click comes first so the node is placed at that point. The trailing newline lets
            // several Add results be concatenated.
            return "click GridBackground+" + x + "," + y + "\nkey Space\npick " + type + "\n";
        }

        private static int X(string data, string node)
        {
            // Takes the first "<node> at (" in the data and parses the integer after it, which may
            // be negative. With no match the group value is empty, so int.Parse throws and the
            // test fails.
            return int.Parse(Regex.Match(data, node + @" at \((-?\d+)").Groups[1].Value);
        }

        [Fact]
        public void AddNodeAtTheMouseWithInitialAndAutoAddedEvents()
        {
            using (var s = Open("tree")) {
                // Sequence is added at offset -200,-200 and Perform at 100,100, a difference of
                // 300 on x. The assertion checks that difference on the stored positions.
                s.Run(Add(-200, -200, "Sequence") + "context GridBackground+100,100\npick \"Create Task\"\npick Perform");
                var data = s.Run("data Agent");
                Assert.Equal(300, X(data, "node 1 Perform") - X(data, "node 0 Sequence"));
                // The first node added also has the Start event connected to it.
                Assert.Matches("event 0 Start at .* -> node 0", data);
                s.Run("key Space");
                // A pick with no matching entry fails and names the entry, so RunFailing is used.
                Assert.Contains("no entry \"Wrong\"", s.RunFailing("pick Wrong"));
            }
            using (var s = Open("free")) {
                // In the free graph, adding WaitForSignal also creates an On Signal event node,
                // stored as event 1 and pointing at node 1.
                s.Run(Add(-200, -200, "State") + Add(100, -100, "WaitForSignal"));
                Assert.Contains("\"On Signal\"", s.Run("tree contentViewContainer"));
                Assert.Matches("event 1 OnSignal at .* -> node 1", s.Run("data Agent"));
            }
        }

        [Fact]
        public void ScriptTemplateMakesPlaceholderReplacedOnceItsTypeExists()
        {
            // The random suffix keeps the script file and the emitted type from clashing with
            // those of other runs.
            var name = "Patrol" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var s = Open("tree")) {
                // Answering the file prompt with none adds no node.
                s.Run("click GridBackground\nanswer file none\nkey Space\npick TaskTemplate");
                Assert.DoesNotContain("node 0", s.Run("data Agent"));
                // With a path given, the script is written and a PlaceholderTask is added to the
                // graph.
                s.Run("answer file Assets/Scripts/" + name + ".cs\nkey Space\npick TaskTemplate");
                Assert.Contains("PlaceholderTask at (", s.Run("data Agent"));
                Assert.Contains("class " + name + " : TreeTask", File.ReadAllText(Path.Combine(UnityEditor.AssetDatabase.ProjectRoot, "Assets/Scripts/" + name + ".cs")));
                // The editor compiles the new script: its type now exists.
                AssemblyBuilder.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Run).DefineDynamicModule(name)
                    .DefineType(name, TypeAttributes.Public, typeof(Example.TreeTask)).CreateType();
                // Once the type exists, reselecting Agent makes the data show node 0 as that type
                // instead of the placeholder.
                s.Run("select none\nselect Agent");
                Assert.Contains("node 0 " + name + " at (", s.Run("data Agent"));
            }
        }

        [Fact]
        public void ConnectByDraggingFromSlotOrDroppingOnEmptySpace()
        {
            using (var s = Open("tree")) {
                // The nodes are created in order Sequence 0, Perform 1 and Invert 2.
                s.Run(Add(-200, -200, "Sequence") + Add(-300, 100, "Perform") + Add(0, 100, "Invert"));
                s.Run("drag horizontal-output-slot#2 to Perform");
                // A node with an event takes no parent.
                Assert.Contains("Filter window", s.Run("drag horizontal-output-slot#1 to Perform"));
                // Dropping Invert's slot on empty space opens the picker, and the picked Counter
                // becomes node 3, Invert's child.
                s.Run("drag horizontal-output-slot#1 to Invert\ndrag horizontal-output-slot#3 0 150\npick Counter");
                // Invert takes one child.
                s.Run("drag horizontal-output-slot#3 100 150\npick Sequence");
                // The Sequence dropped from the full Invert becomes node 4 with no parent and
                // prints as root.
                var data = s.Run("data Agent");
                Assert.Matches("node 1 Perform at [^\n]* root", data);
                Assert.Matches("node 2 Invert at [^\n]* parent 0 child 0", data);
                Assert.Matches("node 3 Counter at [^\n]* parent 2 child 0", data);
                Assert.Matches("node 4 Sequence at [^\n]* root", data);
                Assert.Matches("event 0 Start at .* -> node 1", data);
            }
            using (var s = Open("free")) {
                s.Run(Add(-200, -200, "State") + Add(100, -200, "AnyState") + Add(100, 100, "State"));
                // Dropping onto Any State prints the filter window, and no connection into it
                // appears in the data below.
                Assert.Contains("Filter window", s.Run("drag vertical-output-slot#1 to \"Any State\""));
                s.Run("drag vertical-output-slot#2 to State#1\ndrag vertical-output-slot#1 to State#2\ndrag vertical-output-slot#1 to State#2");
                var data = s.Run("data Agent");
                // The same drag runs twice, but State 0 still connects to node 2 only once.
                Assert.Matches("node 0 State at [^\n]* -> 2 \\{", data);
                Assert.Matches("node 1 AnyState at [^\n]* -> 0\n", data);
            }
        }

        [Fact]
        public void DeleteSelectedNodesConnectionsGroupsAndAttachedEvents()
        {
            using (var s = Open("tree")) {
                s.Run(Add(-200, -200, "Sequence") + "drag horizontal-output-slot#1 -100 120\npick Perform\ndrag horizontal-output-slot#1 100 120\npick Counter");
                // The group, Perform and Counter are gathered with shift-clicks and deleted by one
                // command.
                s.Run("context GridBackground+250,250\npick \"Create Group\"\nclick Perform\nclick Counter shift\nclick \"New Group\" shift\ncommand Delete");
                var data = s.Run("data Agent");
                Assert.DoesNotContain("node 1", data);
                Assert.DoesNotContain("group", data);
                s.Run("context Sequence\npick Delete");
                // Deleting the last node leaves the Start event in place but unconnected.
                Assert.Matches("event 0 Start at [^\n]* unconnected", s.Run("data Agent"));
            }
            using (var s = Open("free")) {
                // After the node set as start is deleted, neither the data nor the visual tree
                // holds any event.
                s.Run(Add(-200, -200, "State") + Add(100, -100, "WaitForSignal") + "context \"Wait For Signal\"\npick \"Set as Start\"\nclick \"Wait For Signal\"\ncommand Delete");
                Assert.DoesNotContain("event", s.Run("data Agent"));
                Assert.DoesNotContain("EventNode", s.Run("tree contentViewContainer"));
            }
        }

        [Fact]
        public void CopyPasteDuplicateAndCutKeepLinksGroupsAndDisabledState()
        {
            using (var s = Open("tree")) {
                // Paste with nothing copied must not fail, because Run asserts that no command
                // failed.
                s.Run("command Paste");
                s.Run(Add(-200, -200, "Sequence") + "drag horizontal-output-slot#1 -100 120\npick Perform\ncontext Perform\npick Disable");
                // SelectAll and Copy take Sequence, its disabled Perform child and the group. Two
                // pastes then make two more copies.
                s.Run("context GridBackground+250,250\npick \"Create Group\"\ncommand SelectAll\ncommand Copy\ncommand Paste\ncommand Paste");
                var data = s.Run("data Agent");
                // The first paste lands 10 to the right of the original Sequence.
                Assert.Equal(10, X(data, "node 2 Sequence") - X(data, "node 0 Sequence"));
                // Each pasted child points at its pasted parent: node 3 under node 2, node 5 under
                // node 4. The disabled flag is kept.
                Assert.Matches("node 3 Perform at [^\n]* parent 2 child 0 disabled", data);
                Assert.Matches("node 5 Perform at [^\n]* parent 4 child 0 disabled", data);
                Assert.Equal(3, Regex.Matches(data, "group \"New Group\"").Count);
                Assert.Matches("event 0 Start at .* -> node 0", data);
                // After pasting, exactly two LogicNodes are marked selected in the visual tree.
                Assert.Equal(2, Regex.Matches(s.Run("tree contentViewContainer"), "LogicNode [^\n]* selected").Count);
                // Duplicate followed by Cut leaves the node count unchanged: node 5 is still
                // present and there is no node 6.
                s.Run("click GridBackground\nclick Perform\ncommand Duplicate\ncommand Cut");
                data = s.Run("data Agent");
                Assert.Contains("node 5 Perform", data);
                Assert.DoesNotContain("node 6", data);
            }
            using (var s = Open("free")) {
                s.Run(Add(-200, -200, "State") + "drag vertical-output-slot#1 300 0\npick WaitForSignal\ncommand SelectAll\ncommand Copy\ncommand Paste");
                var data = s.Run("data Agent");
                Assert.Matches("node 2 State at [^\n]* -> 3 ", data);
                // The pasted WaitForSignal, node 3, gets its own OnSignal event as event 2.
                Assert.Matches("event 0 Start at .* -> node 0\n.*event 1 OnSignal at .* -> node 1\n.*event 2 OnSignal at .* -> node 3", data);
                // The pasted selection is copied again without the first nodes' events.
                data = s.Run("command Copy\ncommand Paste\ndata Agent");
                // The second paste adds exactly one event, for node 5, and it is the last line of
                // the data.
                Assert.Matches("event 3 OnSignal at .* -> node 5\n$", data);
            }
            using (var s = Open("tree")) {
                // A node reference past the nodes of the graph pasted into is left empty: Bot's graph has none, then one.
                s.Run("new-object Bot\nadd-graph Bot tree\n" + Add(-200, -200, "Perform") + Add(100, 100, "Counter") + "click Perform\nclick Target+168,0\nclick Counter");
                Assert.Contains("Target=node 1}", s.Run("data Agent"));
                s.Run("command Copy\nselect Bot\ncommand Paste\ncommand Paste");
                // In Bot's graph, the second paste's Perform is node 1, and its fields print
                // without any Target.
                Assert.Matches("node 1 Perform at [^\n]* root \\{Speed=1, Repeat=0, Distance=0\\}\n", s.Run("data Bot"));
            }
        }

        [Fact]
        public void NodeMenuCollapsesDisablesColoursAndConnectsEvents()
        {
            using (var s = Open("tree")) {
                // The nodes are Sequence 0, its child Perform 1 and Counter 2.
                s.Run(Add(-200, -200, "Sequence") + "drag horizontal-output-slot#1 0 120\npick Perform\n" + Add(100, -200, "Counter"));
                s.Run("context Sequence\npick Collapse");
                // Collapsing Sequence removes Perform from the visual tree until Expand is picked.
                Assert.DoesNotContain("Perform", s.Run("tree contentViewContainer"));
                s.Run("context Sequence\npick Expand\ncontext Sequence\npick Disable");
                Assert.Contains("disabled", s.Run("data Agent"));
                s.Run("context Counter\npick \"Set Color\"\npick-color 1 0 0");
                // Picking colour 1 0 0 is expected to print back as 1 0 0 0.9.
                Assert.Equal("1 0 0 0.9", s.Run("color node-container#4").Trim());
                // The project holds the node's script.
                Directory.CreateDirectory(Path.Combine(UnityEditor.AssetDatabase.ProjectRoot, "Assets/Scripts"));
                File.WriteAllText(Path.Combine(UnityEditor.AssetDatabase.ProjectRoot, "Assets/Scripts/Counter.cs"), "namespace Example\n{\n    public class Counter : TreeTask { }\n}\n");
                UnityEditor.AssetDatabase.Refresh();
                // Edit Script prints the path it opened, and Locate Script selects an object named
                // Counter.
                Assert.Contains("opened: Assets/Scripts/Counter.cs", s.Run("context Counter\npick \"Edit Script\""));
                s.Run("context Counter\npick \"Locate Script\"");
                Assert.Equal("Counter", UnityEditor.Selection.activeObject.name);
                // Locate Script changed the selection, so Agent is selected again.
                s.Run("select Agent");
                // An event of the same type is moved, not added again.
                s.Run("context Counter\npick \"Connect To/OnMessage\"\ncontext Counter\npick \"Connect To/OnMessage\"");
                // A child connected to an event leaves its parent.
                s.Run("context Perform\npick \"Connect To/OnMessage\"");
                // An event of another type is replaced.
                s.Run("context Sequence\npick \"Connect To/OnMessage\"\nselect none\nselect Agent");
                // The colour set earlier is still there after the graph is reselected.
                Assert.Equal("1 0 0 0.9", s.Run("color Counter").Trim());
                var data = s.Run("data Agent");
                // Perform, once it has its own event, is printed as root.
                Assert.Matches("node 1 Perform at [^\n]* root", data);
                // Counter's second connect moved its event rather than adding one, so it keeps
                // event 0, pointing at node 2. Perform has event 1, and Sequence's Start was
                // replaced by event 2.
                Assert.Matches("event 0 OnMessage at .* -> node 2\n.*event 1 OnMessage at .* -> node 1\n.*event 2 OnMessage at .* -> node 0\n", data);
            }
            using (var s = Open("free")) {
                s.Run(Add(-200, -200, "State") + Add(100, -200, "State") + "context State#2\npick \"Set as Start\"");
                // After State#2 is made the start, its own menu shows Set as Start as disabled.
                Assert.Contains("Set as Start (Disabled)", s.Run("context State#2"));
                Assert.Matches("event 0 Start at .* -> node 1", s.Run("data Agent"));
            }
        }

        [Fact]
        public void WatchedFieldIsShownAndEditedOnTheNode()
        {
            using (var s = Open("free")) {
                s.Run(Add(-200, -200, "State") + "click State\nclick no-background-button#2");
                var node = s.Run("tree LogicNode");
                Assert.Contains("\"Duration\"", node);
                // The FloatField's printed coordinates are captured, and type is then given that
                // position instead of a name.
                var field = Regex.Match(node, "FloatField \"1\" \\((\\d+),(\\d+)");
                s.Run("type " + field.Groups[1].Value + "," + field.Groups[2].Value + " 2.5");
                Assert.Contains("Duration=2.5", s.Run("data Agent"));
                s.Run("click no-background-button#2");
                // A second click on the same button hides Duration again.
                Assert.DoesNotContain("Duration", s.Run("tree LogicNode"));
                // An interface has no base type: the search ends at the default control.
                Assert.IsType<Editor.Controls.WatchedFields.DefaultWatchedFieldControl>(Editor.Controls.WatchedFields.WatchedFieldUtility.FindWatchedFieldControl(typeof(Runtime.ILogicNode), true));
            }
        }

        [Fact]
        public void CustomNodeViewDrawsAndEditsItsNode()
        {
            using (var s = Open("tree")) {
                // Counter 0's button is clicked twice. Counter 1 is disabled before its button is
                // clicked, so its Count stays 0.
                s.Run(Add(-200, -200, "Counter") + Add(100, -200, "Counter") + "click counter-button#1\nclick counter-button#1\ncontext Counter#2\npick Disable\nclick counter-button#2");
                Assert.Contains("\"Count: 2\"", s.Run("tree counter-label#1"));
                Assert.Contains("disabled", s.Run("tree counter-button#2"));
                var data = s.Run("data Agent");
                Assert.Matches("node 0 Counter at [^\n]* root \\{Count=2\\}", data);
                Assert.Matches("node 1 Counter at [^\n]* disabled \\{Count=0\\}", data);
            }
        }
    }
}
