/*
 * Tests the graph view through the host's scripted commands: opening tree and free graphs,
 * following the selection and the scene, panning, zooming, selecting, moving, groups and the
 * description banner. Positions are read from the "tree" dump. Box takes the first rect on a line
 * that holds the given text, At turns a rect into its centre plus an offset, Node joins the two on
 * the live content container, View reads the container's own rect, and Selected counts the
 * selected nodes. c_Tree is the common start: it opens the tree window and adds a Sequence task
 * and, 150 to the left and 150 below, an Invert task.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Opsive.GraphDesigner.Tests
{
    /// <summary>
    /// The graph view's jobs: open and follow a graph, pan and zoom, select, move, groups and the description banner.
    /// </summary>
    public class ViewJobTests
    {
        /// <summary>
        /// The "+-150,150" suffix offsets the context click from the grid background point.
        /// </summary>
        private const string c_Tree = HostSession.OpenTree + "context GridBackground\npick \"Create Task\"\npick Sequence\n" +
                                      "context GridBackground+-150,150\npick \"Create Task\"\npick Invert";

        /// <summary>The rect (x, y, w, h) on the first line of the tree that contains the text.</summary>
        private static float[] Box(string tree, string text)
        {
            // First throws when no line contains the text, so a missing element fails the test
            // here.
            var line = tree.Split('\n').First(l => l.Contains(text));
            // Matches a rect written as "(x,y wxh)", for example "(300,450 300x200)", and also
            // allows minus signs and decimals.
            var m = Regex.Match(line, @"\((-?[\d.]+),(-?[\d.]+) (-?[\d.]+)x(-?[\d.]+)\)");
            // Parsing with the invariant culture keeps "." as the decimal mark whatever the
            // machine's locale.
            return Enumerable.Range(1, 4).Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
        }

        private static string At(float[] box, float dx = 0, float dy = 0)
        {
            // For box {300, 450, 300, 200} with dx -120, the centre (450, 550) becomes "330,550",
            // a point the host commands accept.
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", box[0] + box[2] / 2 + dx, box[1] + box[3] / 2 + dy);
        }

        /// <summary>A point off the centre of the element as shown now.</summary>
        private static string Node(HostSession session, string text, float dx = 0, float dy = 0)
        {
            return At(Box(session.Run("tree contentViewContainer"), text), dx, dy);
        }

        /// <summary>The content container's rect after the commands.</summary>
        private static float[] View(HostSession session, string commands = "")
        {
            return Box(session.Run(commands + "tree contentViewContainer"), "contentViewContainer");
        }

        private static int Selected(string tree)
        {
            // Counts node lines of either kind that end in "selected".
            return Regex.Matches(tree, @"(Logic|Event)Node \([^)]*\) selected").Count;
        }

        [Fact]
        public void OpensTreeAndFreeGraphsCentredWithTheirElements()
        {
            using (var session = new HostSession()) {
                // Links Sequence's output to Invert, and the test later expects two connections.
                session.Run(c_Tree + "\ndrag horizontal-output-slot to Invert");
                // A group is created 120 to the left of and 136 above the first logic node's
                // centre, and then the window is closed and reopened on Agent.
                session.Run("context " + Node(session, "LogicNode", -120, -136) + "\npick \"Create Group\"\nclose\nselect none\nselect Agent\nmenu \"Tools/Example/Tree Graph\"");
                var tree = session.Run("tree GraphView");
                Assert.Equal(2, Regex.Matches(tree, "Connection ").Count);
                Assert.Contains("Label \"New Group\"", tree);
                // The view waits for its layout, then centres the start node.
                Assert.Equal(Box(tree, "GraphView")[0] + Box(tree, "GraphView")[2] / 2, Box(tree, "EventNode")[0] + Box(tree, "EventNode")[2]);
                // Invert was placed 150 lower, so its y must stay greater than Sequence's.
                Assert.True(Box(tree, "\"Invert\"")[1] > Box(tree, "\"Sequence\"")[1]);

                session.Run("new-object Door\nadd-graph Door free\nselect Door\nmenu \"Tools/Example/Free Graph\"\ncontext GridBackground\npick \"Create State\"\npick State\nclose\nselect none\nselect Door\nmenu \"Tools/Example/Free Graph\"");
                tree = session.Run("tree contentViewContainer");
                // In the free graph the event node is drawn 32 above the logic node, and the same
                // gap is checked again after a move.
                Assert.Equal(Box(tree, "LogicNode")[1] - 32, Box(tree, "EventNode")[1]);
            }
        }

        [Fact]
        public void FollowsTheSelectionSceneAndPlayMode()
        {
            using (var session = new HostSession()) {
                // Bot is selected and gets its own graph, so the view no longer shows Agent's
                // Sequence.
                session.Run(c_Tree + "\nnew-object Bot\nadd-graph Bot tree\nselect Bot\ncontext GridBackground\npick \"Create Task\"\npick Log");
                Assert.DoesNotContain("\"Sequence\"", session.Run("tree GraphView"));
                Assert.Contains("\"Sequence\"", session.Run("select Agent\ntree GraphView"));
                var tree = session.Run("select none\ntree GraphView");
                Assert.DoesNotContain("LogicNode", tree);
                Assert.Contains("\"Select a GameObject\"", tree);
                // RunFailing returns the error output of a command that fails.
                Assert.Contains("No object or asset named 'Nobody'", session.RunFailing("select Nobody"));
                Assert.Contains("\"Sequence\"", session.Run("select Agent\nscene Other\ntree GraphView"));
                Assert.Contains("\"Sequence\"", session.Run("play\ntree GraphView"));
                Assert.Contains("\"Sequence\"", session.Run("stop\ntree GraphView"));
            }
        }

        [Fact]
        public void PansZoomsAndScrollsAtTheEdge()
        {
            using (var session = new HostSession()) {
                session.Run(c_Tree);
                var start = View(session);
                // The alt drag (100, 50) and the middle drag (-40, -20) add up to a pan of (+60,
                // +30).
                var moved = View(session, "drag GridBackground 100 50 alt\ndrag GridBackground -40 -20 middle\n");
                Assert.Equal(new float[] { start[0] + 60, start[1] + 30 }, moved.Take(2));
                // One click on the scroller's high button moves the content up by 500.
                Assert.Equal(moved[1] - 500, View(session, "click unity-high-button\n")[1]);

                // After 15 wheel steps up, the Sequence node's width is 440, compared to one
                // decimal place.
                Assert.Equal(440, Box(session.Run(string.Concat(Enumerable.Repeat("wheel GridBackground -1\n", 15)) + "tree contentViewContainer"), "LogicNode")[2], 1);
                var tree = session.Run(string.Concat(Enumerable.Repeat("wheel GridBackground 1\n", 40)) + "tree contentViewContainer");
                // 40 steps the other way bring the node's width down to 11.
                Assert.Equal(11, Box(tree, "LogicNode")[2], 1);
                // The view is kept in the editor data when the graph is shown again.
                Assert.Equal(Box(tree, "contentViewContainer"), View(session, "select none\nselect Agent\n"));

                // Dragging a node to the edge scrolls the view until the button is released.
                var before = View(session, "press \"Sequence\"\nhover 1180,300\n");
                Assert.True(View(session, "tick\ntick\n")[0] < before[0]);
                var after = View(session, "release 1180,300\n");
                // Once the node is released, further ticks leave the view where it is.
                Assert.Equal(after, View(session, "tick\ntick\n"));
            }
        }

        [Fact]
        public void SelectsByClickShiftRectangleAndSelectAll()
        {
            using (var session = new HostSession()) {
                session.Run(c_Tree);
                session.Run("click " + Node(session, "\"Sequence\""));
                // With alt held, the shift click leaves one node selected; a plain shift click
                // then brings the count to two.
                Assert.Equal(1, Selected(session.Run("click " + Node(session, "\"Invert\"") + " shift alt\ntree contentViewContainer")));
                Assert.Equal(2, Selected(session.Run("click " + Node(session, "\"Sequence\"") + " shift\ntree contentViewContainer")));
                Assert.Equal(0, Selected(session.Run("click GridBackground+300,300\ntree contentViewContainer")));
                // A rectangle over both logic nodes, then Ctrl with one of them toggles it and keeps the other.
                Assert.Equal(2, Selected(session.Run("drag " + Node(session, "\"Invert\"", -60, -60) + " 300 100\ntree contentViewContainer")));
                // The small ctrl rectangle toggles one node off; the banner then shows Sequence's
                // text, so Sequence is the one left.
                Assert.Equal(1, Selected(session.Run("drag " + Node(session, "\"Invert\"", -65, 40) + " 20 10 ctrl\ntree contentViewContainer")));
                Assert.Contains("\"Runs its children", session.Run("tree GraphView"));
                Assert.Equal(2, Selected(session.Run("drag " + Node(session, "\"Invert\"", 65, 40) + " -20 10 ctrl\ntree contentViewContainer")));
                Assert.Contains("SelectAll done.", session.Run("command SelectAll"));
                // Three counts the event node as well as both tasks.
                Assert.Equal(3, Selected(session.Run("tree contentViewContainer")));
            }
        }

        [Fact]
        public void MovesTheSelectionWithChildrenSnappingAndSaves()
        {
            using (var session = new HostSession()) {
                session.Run(c_Tree + "\ndrag horizontal-output-slot to Invert");
                session.Run("drag " + Node(session, "\"Sequence\"") + " 33 47");
                var data = session.Run("data Agent");
                Assert.Contains("node 0 Sequence at (453,427)", data);
                Assert.Contains("node 1 Invert at (300,560) parent 0", data);
                session.Run("settings \"Preferences/Tree Graph\"\ntype \"Snap To Grid\" false\npanel \"Tree Graph\"");
                // With snapping off, a drag of (3, 4) moves Sequence exactly from (453,427) to
                // (456,431).
                session.Run("drag " + Node(session, "\"Sequence\"") + " 3 4");
                Assert.Contains("node 0 Sequence at (456,431)", session.Run("data Agent"));
                // Snapping is turned back on before the free-graph part.
                session.Run("settings \"Preferences/Tree Graph\"\ntype \"Snap To Grid\" true");

                session.Run("new-object Door\nadd-graph Door free\nselect Door\nmenu \"Tools/Example/Free Graph\"\ncontext GridBackground\npick \"Create State\"\npick State");
                var tree = session.Run("drag " + Node(session, "\"State\"") + " 33 47\ntree contentViewContainer");
                Assert.Contains("node 0 State at (403,427)", session.Run("data Door"));
                // After the move, the event node still sits 32 above the state.
                Assert.Equal(Box(tree, "LogicNode")[1] - 32, Box(tree, "EventNode")[1]);
            }
        }

        [Fact]
        public void GroupsAreRenamedColouredResizedAndCarryTheirNodes()
        {
            using (var session = new HostSession()) {
                session.Run(c_Tree);
                // A group is created left of the node, renamed Patrol, given the description
                // "Walks around" and set to red.
                session.Run("context " + Node(session, "LogicNode", -120, 14) + "\npick \"Create Group\"\ndblclick \"New Group\"\ntype title Patrol\nclick GridBackground+300,300\n" +
                            "dblclick description+120,0\ntype description \"Walks around\"\nclick GridBackground+300,300\ncontext Patrol\npick \"Set Color\"\npick-color 1 0 0");
                Assert.Contains("\"Walks around\"", session.Run("tree NodeGroup"));
                Assert.Contains("1 0 0 1", session.Run("color group-container"));
                Assert.Contains("group \"Patrol\" (300,450) (300,200)", session.Run("data Agent"));
                // Dragging the right edge 100 to the right widens the group from 300 to 400.
                Assert.Contains("(300,450) (400,200)", session.Run("drag right-resize+140,0 100 0\ndata Agent"));
                // Dragging 400 back ends at a width of 100, not 0.
                Assert.Contains("(300,450) (100,200)", session.Run("drag right-resize+140,0 -400 0\ndata Agent"));
                // Nodes partly inside the group move with it.
                var data = session.Run("drag Patrol 50 50\ndata Agent");
                // Moving the group by (50, 50) moves every node it covers by the same amount, so
                // the group goes from (300,450) to (350,500).
                Assert.Contains("group \"Patrol\" (350,500)", data);
                Assert.Contains("node 0 Sequence at (470,430)", data);
                Assert.Contains("node 1 Invert at (320,570)", data);
                Assert.Contains("event 0 Start at (420,310)", data);
                // A resize that loses the mouse to another window ends there; the next drag resizes again.
                session.Run("press right-resize\nhover right-resize+100,0\nsettings \"Preferences/Tree Graph\"\npress unity-dragger\nrelease unity-dragger\n" +
                            "panel \"Tree Graph\"\nrelease right-resize+100,0");
                // A width of 300 is the 100 left by the shrink, plus 100 from the hover before the
                // mouse was lost, plus this drag's 100.
                Assert.Contains("(350,500) (300,200)", session.Run("drag right-resize 100 0\ndata Agent"));
            }
        }

        [Fact]
        public void DescriptionBannerShowsForOneSelectedNode()
        {
            using (var session = new HostSession()) {
                // A Log task is added, and its element is later found by the text "Task Stack".
                session.Run(c_Tree + "\ncontext GridBackground+150,150\npick \"Create Task\"\npick Log");
                Assert.Contains("\"Runs its children one after another, left to right.\"", session.Run("click " + Node(session, "\"Sequence\"") + "\ntree GraphView"));
                // With two nodes selected, no banner is shown.
                Assert.DoesNotContain("node-description", session.Run("click " + Node(session, "\"Invert\"") + " shift\ntree GraphView"));
                session.Run("click GridBackground+300,300");
                // Selecting Invert alone shows no banner either.
                Assert.DoesNotContain("node-description", session.Run("click " + Node(session, "\"Invert\"") + "\ntree GraphView"));
                Assert.Contains("\"Logs its text.\"", session.Run("click " + Node(session, "\"Task Stack\"") + "\ntree GraphView"));
                // With Show Node Description off, no banner appears even for a single node; the
                // setting is turned back on afterwards.
                session.Run("settings \"Preferences/Tree Graph\"\ntype \"Show Node Description\" false\npanel \"Tree Graph\"");
                Assert.DoesNotContain("node-description", session.Run("click " + Node(session, "\"Sequence\"") + "\ntree GraphView"));
                session.Run("settings \"Preferences/Tree Graph\"\ntype \"Show Node Description\" true");
            }
        }

        [Fact]
        public void SelectionRestoredAfterUndoDropsEveryMissingNode()
        {
            using (var session = new HostSession()) {
                // Select all, duplicate, then undo removes the copies while the selection saved
                // before the undo still names them.
                session.Run(c_Tree + "\ncommand SelectAll\ncommand Duplicate\nundo");
                // A click on Sequence alone brings up the banner, so the selection holds exactly
                // one node.
                Assert.Contains("\"Runs its children", session.Run("click " + Node(session, "\"Sequence\"") + "\ntree GraphView"));
                Assert.Equal(0, Selected(session.Run("click GridBackground+300,300\ntree contentViewContainer")));
            }
        }
    }
}
