/*
 * Drives the node and connection inspectors end to end. Each test opens a fresh HostSession, feeds
 * it newline-separated host commands, and asserts on the text the host prints for data and tree
 * queries. Run fails the test as soon as any command fails, so the setup strings also act as
 * checks; RunFailing is used where exactly one failure is expected. c_Perform extends
 * HostSession.OpenTree with one Perform task, and most tests start from it. One test drives
 * selection through GraphView calls and then reads the result back through the host.
 */
using Xunit;
using Opsive.GraphDesigner.Editor;

namespace Opsive.GraphDesigner.Tests
{
    /// <summary>
    /// The node inspector and its field controls (J29-J34), driven through the example host.
    /// </summary>
    public class InspectorJobTests
    {
        /// <summary>
        /// Opens the grid background's context menu and creates a Perform task. No offset is given,
        /// and the tests below expect the task at (420,380).
        /// </summary>
        private const string c_Perform = HostSession.OpenTree + "context GridBackground\npick \"Create Task\"\npick Perform\n";


        /// <summary>
        /// Edits the selected node's name, comment and Speed field. It then checks that clearing
        /// the name puts the type name back on the title label, that Reset from the gear menu drops
        /// the name and comment and sets Speed back to 1, and that the debug foldout shows indices
        /// once ShowNodeInfo is on.
        /// </summary>
        [Fact]
        public void NodeInspectorEditsNameCommentFieldsResetsAndShowsDebugInfo()
        {
            using (var session = new HostSession()) {
                // The data asserted next shows that TextField#2 is the comment field. A value with
                // a space is quoted so it arrives as one argument.
                session.Run(c_Perform + "click LogicNode\ntype Name Mover\ntype TextField#2 \"Moves it\"\ntype Speed 3.5");
                Assert.Contains("node 0 Perform \"Mover\" at (420,380) comment \"Moves it\" root {Speed=3.5,", session.Run("data Agent"));
                // An empty quoted string clears the name, so the title label falls back to
                // Perform.
                session.Run("type Name \"\"");
                Assert.Contains("Label #title-label \"Perform\"", session.Run("tree LogicNode"));
                Assert.Contains("Menu: Edit Script | Locate Script | Reset", session.Run("click LightGearIcon"));
                session.Run("pick Reset");
                // After Reset, the data has neither name nor comment and Speed prints as 1. The
                // inspector's FloatField shows the same 1.
                Assert.Contains("node 0 Perform at (420,380) root {Speed=1,", session.Run("data Agent"));
                Assert.Contains("FloatField \"1\"", session.Run("tree ElementInspector"));

                // The preference is set directly and also through the settings window's toggle.
                // Clicking Start and then LogicNode reselects the node so its inspector is shown
                // again with the debug foldout.
                session.Run("pref Opsive.GraphDesigner.ShowNodeInfo true\nsettings \"Preferences/Tree Graph\"\ntype \"Show Node Debug Info\" true\nclose\nclick Start\nclick LogicNode");
                var info = session.Run("tree Foldout");
                Assert.Contains("Index: 0", info);
                // For this root task the parent index is matched as the literal 65535.
                Assert.Contains("Parent Index: 65535", info);
                // Selecting the Start event shows its own foldout, which reports connected index
                // 0, the Perform task.
                Assert.Contains("Connected Index: 0", session.Run("click Start\ntree Foldout"));
                // With Start selected, a shift-click on the task makes two selected elements. The
                // inspector then shows a prompt instead of fields.
                Assert.Contains("Select a single node to display its properties.", session.Run("click LogicNode shift\ntree ElementInspector"));
                // HostSession does not reset preferences, so both switches are turned off again
                // before the session ends.
                session.Run("settings \"Preferences/Tree Graph\"\ntype \"Show Node Debug Info\" false\nclose\npref Opsive.GraphDesigner.ShowNodeInfo false");
            }
        }

        /// <summary>
        /// Builds a free graph with two connected states and selects the connection with a drag. It
        /// then checks that the connection's Delay and text field keep their values after the owner
        /// is reselected, and that the inspector follows the one connection left selected.
        /// </summary>
        [Fact]
        public void ConnectionInspectorEditsTheTransitionsFields()
        {
            using (var session = new HostSession()) {
                session.Run("new-object Bot\nadd-graph Bot free\nselect Bot\nmenu \"Tools/Example/Free Graph\"\ncontext GridBackground\npick \"Create State\"\npick State\n" +
                            "context 500,650\npick \"Create State\"\npick State\ndrag vertical-output-slot to LogicNode#2\ndrag Connection+-117,-70 200 160");
                Assert.Contains("Label \"Delay\"", session.Run("tree ElementInspector"));
                // Deselecting and reselecting Bot before inspecting the connection again shows
                // that the values outlive the inspector that set them.
                session.Run("type Delay 0.5\ntype TextField Go\nselect none\nselect Bot\ndrag Connection+-117,-70 200 160");
                var fields = session.Run("tree ElementInspector");
                Assert.Contains("FloatField \"0.5\"", fields);
                Assert.Contains("TextField \"Go\"", fields);

                // With two connections selected, leaving one shows the other one.
                session.Run("context 1100,750\npick \"Create State\"\npick State\ndrag vertical-output-slot to LogicNode#3+-30,-20");
                // Both connections are added to the selection and the second is removed again. The
                // inspector must then show the first one, whose text field holds Go.
                var view = GraphWindow.Instance.GraphView;
                view.ClearSelection();
                view.AddToSelection(view.Connections[0]);
                view.AddToSelection(view.Connections[1]);
                view.RemoveFromSelection(view.Connections[1]);
                Assert.Contains("TextField \"Go\"", session.Run("tree ElementInspector"));
            }
        }

        /// <summary>
        /// Fills node-reference fields by clicking a field and then a node. Target holds one node,
        /// while Targets and Picks are lists. The indices follow creation order: Perform 0, the two
        /// Sequences 1 and 2, Counter 3. So Target=node 3, and Targets gets Sequence then Counter,
        /// giving [node 1, node 3].
        /// </summary>
        [Fact]
        public void NodeReferenceFieldsTakeClickedNodesOfTheirTypeAndRemoveThem()
        {
            using (var session = new HostSession()) {
                session.Run(c_Perform + "context 500,600\npick \"Create Task\"\npick Sequence\ncontext 700,700\npick \"Create Task\"\npick Sequence\ncontext 900,600\npick \"Create Task\"\npick Counter\n" +
                            "click Perform\nclick Target+168,0\nclick Counter\nclick Targets+168,0\nclick Sequence\nclick Targets+168,0\nclick Counter");
                // A Counter is no IInspectorSelectableNode and the node's own field cannot take the node itself: both end the pick unchanged.
                session.Run("click Picks+168,0\nclick Counter\nclick Picks+168,0\nclick Perform#2\nclick Picks+168,0\nclick Sequence\nclick Picks+168,0\nclick Sequence#2");
                Assert.Contains("Target=node 3, Targets=[node 1, node 3], Picks=[node 1, node 2]}", session.Run("data Agent"));
                Assert.Contains("Button \"Select\"", session.Run("tree NodeElement#3"));

                // The identify icon is clicked and the host ticks 1500 before the fourth remove
                // icon is used. The next assertion shows node 1 gone from Picks.
                session.Run("click LightIdentifyIcon\ntick 1500\nclick LightRemoveIcon#4");
                Assert.Contains("Target=node 3, Targets=[node 1, node 3], Picks=[node 2]}", session.Run("data Agent"));
                // After these two removals the printed data has neither Target nor Picks, so
                // Distance is followed directly by Targets.
                session.Run("click LightRemoveIcon#4\nclick LightRemoveIcon");
                Assert.Contains("Distance=0, Targets=[node 1, node 3]}", session.Run("data Agent"));

                // A null entry is dropped when the field is shown; the entries after it get one row each.
                var perform = (Example.Perform)UnityEngine.Object.FindFirstObjectByType<Example.TreeGraph>().LogicNodes[0];
                // The array is replaced in code with a null in front. Reselecting Perform shows
                // the field again, and exactly one Sequence match in NodeElement#2 is expected.
                perform.Targets = new Runtime.ILogicNode[] { null, perform.Targets[0], perform.Targets[1] };
                var rows = session.Run("click Start\nclick Perform\ntree NodeElement#2");
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(rows, "Sequence"));
                // The stored data matches what it was before the null was inserted.
                Assert.Contains("Distance=0, Targets=[node 1, node 3]}", session.Run("data Agent"));
            }
        }

        /// <summary>
        /// Picks the embedded condition's type through the filter window popup and edits its
        /// fields. It then checks that the choice and values persist, and that switching the type
        /// changes both the fields and the stored condition.
        /// </summary>
        [Fact]
        public void InspectNodeFieldPicksTheEmbeddedTypeAndEditsItsFields()
        {
            using (var session = new HostSession()) {
                // The popup is opened and closed once before the pick that counts.
                session.Run(c_Perform + "click LogicNode\nclick FilterWindowPopupField");
                session.Run("close\nclick FilterWindowPopupField\npick CompareNumber\ntype Limit 5\ntype Value 2.5");
                // The data names the condition by the spaced form Compare Number.
                Assert.Contains("Condition=Compare Number}", session.Run("data Agent"));
                var fields = session.Run("select none\nselect Agent\nclick LogicNode\ntree InspectNodeElement");
                Assert.Contains("FloatField \"5\"", fields);
                Assert.Contains("FloatField \"2.5\"", fields);

                // After switching to IsTrue, the tree shows a True toggle and the data names Is
                // True.
                session.Run("click FilterWindowPopupField\npick IsTrue");
                Assert.Contains("Toggle \"True\"", session.Run("tree InspectNodeElement"));
                Assert.Contains("Condition=Is True}", session.Run("data Agent"));
            }
        }

        /// <summary>
        /// Binds Perform's Distance field to shared variables. The binding follows a rename of the
        /// variable, and removing the variable resets the field to a plain value of 0.
        /// </summary>
        [Fact]
        public void SharedVariableFieldBindsToVariablesOfEachScopeAndFollowsThem()
        {
            using (var session = new HostSession()) {
                // Range, Label and Far are added with the Graph view active, and Height after
                // clicking GameObject. Label is a String, so it is missing from the popup asserted
                // below, which lists only (none), Range, Far, GameObject/Height and (dynamic).
                session.Run(HostSession.OpenTree + HostSession.AddVariable("Range", "Single") + HostSession.AddVariable("Label", "String") +
                            HostSession.AddVariable("Far", "Single") + "click GameObject\n" + HostSession.AddVariable("Height", "Single") + "click Graph\ncontext GridBackground\npick \"Create Task\"\npick Perform\nclick LogicNode");
                Assert.Contains("Popup: (none) | Range | Far | GameObject/Height | (dynamic)", session.Run("click toggle-shared\nclick \"(none)\""));
                session.Run("pick GameObject/Height");
                Assert.Contains("Distance=GameObject/Height}", session.Run("data Agent"));
                // The popup, now showing Height, is switched to (dynamic), and the name Speedy is
                // typed. This is stored as Dynamic/Speedy.
                session.Run("click Height\npick \"(dynamic)\"\ntype DynamicVariableTextField Speedy");
                Assert.Contains("Distance=Dynamic/Speedy}", session.Run("data Agent"));
                // With shared toggled off, the field takes a plain value again, stored as
                // Distance=4.5.
                session.Run("click toggle-shared\ntype Distance 4.5");
                Assert.Contains("Distance=4.5}", session.Run("data Agent"));

                // Range#2 is the entry in the variables list. Renaming it to Reach updates both
                // the stored binding, Graph/Reach, and the popup text.
                session.Run("click toggle-shared\nclick \"(none)\"\npick Range\ncontext Range#2\npick Rename\ntype LabelTextFieldControl Reach");
                Assert.Contains("Distance=Graph/Reach}", session.Run("data Agent"));
                Assert.Contains("PopupField`1 \"Reach\"", session.Run("tree ElementInspector"));
                // Removing the bound variable sets the popup back to (none) and the stored field
                // back to Distance=0.
                session.Run("context Reach#2\npick Remove");
                Assert.Contains("PopupField`1 \"(none)\"", session.Run("tree ElementInspector"));
                Assert.Contains("root {Speed=1, Repeat=0, Distance=0}", session.Run("data Agent"));
            }
        }

        /// <summary>
        /// Changing a variable's type resets only the fields bound to that variable. A popup that
        /// was built on a variable and then set to (none) must not keep that variable's index.
        /// </summary>
        [Fact]
        public void RetypingAVariableResetsOnlyTheFieldsBoundToIt()
        {
            using (var session = new HostSession()) {
                session.Run(HostSession.OpenTree + HostSession.AddVariable("Range", "Single") + HostSession.AddVariable("Far", "Single") +
                            "context GridBackground\npick \"Create Task\"\npick Perform\nclick LogicNode\nclick toggle-shared\nclick \"(none)\"\npick Range\nclick Start\nclick LogicNode");
                // The control was built on Range; a pick of (none) must not leave Range's index behind.
                session.Run("click Range\npick \"(none)\"\ncontext Far\npick \"Change Type\"\npick Int32");
                // Far is now Int32, so Range is the only Single variable the popup offers.
                Assert.Contains("Popup: (none) | Range | (dynamic)", session.Run("click \"(none)\""));
                // Binding to Range and then retyping Far back to Single leaves the Range binding
                // in place.
                session.Run("pick Range\ncontext Far\npick \"Change Type\"\npick Single");
                Assert.Contains("PopupField`1 \"Range\"", session.Run("tree ElementInspector"));
                // Retyping Range itself, the bound variable, resets the field to (none).
                session.Run("context Range#2\npick \"Change Type\"\npick Int32");
                Assert.Contains("PopupField`1 \"(none)\"", session.Run("tree ElementInspector"));
            }
        }

        /// <summary>
        /// Sets Perform's Subgraph field to Sub, whose variables are Power and Title. Each variable
        /// gets an override row. A row can point at an Agent variable of the same type or, with
        /// shared toggled off, hold its own value.
        /// </summary>
        [Fact]
        public void OverridesListSetsAVariableOrOwnValueForEachSubgraphVariable()
        {
            using (var session = new HostSession()) {
                session.Run("new-subgraph Assets/Sub.asset tree\nselect Sub\nmenu \"Tools/Example/Tree Graph\"\n" + HostSession.AddVariable("Power", "Single") + HostSession.AddVariable("Title", "String") +
                            "new-object Agent\nadd-graph Agent tree\nselect Agent\n" + HostSession.AddVariable("Motto", "String") + HostSession.AddVariable("Boost", "Single") + "context GridBackground\npick \"Create Task\"\npick Perform\nclick LogicNode\ntype Subgraph Sub");
                // Both overrides start unset and print as ->null.
                Assert.Contains("Overrides=[Graph/Power->null, Graph/Title->null]", session.Run("data Agent"));
                // Each row names the subgraph variable it overrides: the source is neither a popup nor a toggle.
                var rows = session.Run("tree SharedVariableOverrideElement");
                Assert.Contains("Label \"Power\"", rows);
                Assert.Contains("Label \"Title\"", rows);
                // An unset override has no toggle either: there is no value to make local. Only Distance's is left.
                Assert.Contains("Only 1 elements match", session.RunFailing("click toggle-shared#2"));
                // The override offers only variables of the source's type.
                Assert.Contains("Popup: (none) | Boost", session.Run("click PopupField`1#1"));
                session.Run("pick Boost");
                Assert.Contains("Overrides=[Graph/Power->Graph/Boost, Graph/Title->null]", session.Run("data Agent"));
                // Once Power's override is set, a second shared toggle exists. Toggling it off and
                // typing 2.5 replaces the Boost binding with that value.
                session.Run("click toggle-shared#2\ntype Override 2.5");
                Assert.Contains("Overrides=[Graph/Power->2.5, Graph/Title->null]", session.Run("data Agent"));
            }
        }

        /// <summary>
        /// A prefab path typed into the Prefab field stores that asset, and a second path replaces
        /// the first. The test checks that Rock is stored and shown after reselecting, and that
        /// typing a scene object's name removes Prefab from the data.
        /// </summary>
        [Fact]
        public void PrefabReferenceFieldKeepsThePickedPrefab()
        {
            using (var session = new HostSession()) {
                session.Run("new-object Bullet\nnew-object Rock\nnew-prefab Bullet Assets/Prefabs/Bullet.prefab\nnew-prefab Rock Assets/Prefabs/Rock.prefab\n" + c_Perform +
                            "click LogicNode\ntype Prefab Assets/Prefabs/Bullet.prefab\ntype Prefab Assets/Prefabs/Rock.prefab");
                Assert.Contains("Prefab=Assets/Prefabs/Rock.prefab}", session.Run("data Agent"));
                // Reselecting Agent shows the inspector again, and its ObjectField now names Rock.
                Assert.Contains("ObjectField \"Rock (", session.Run("select none\nselect Agent\nclick LogicNode\ntree ElementInspector"));
                // A scene object is no prefab asset: the reference is cleared.
                session.Run("type Prefab Agent");
                Assert.DoesNotContain("Prefab=", session.Run("data Agent"));
            }
        }
    }
}
