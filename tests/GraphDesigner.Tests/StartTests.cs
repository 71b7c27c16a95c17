using Xunit;

namespace Opsive.GraphDesigner.Tests
{
    /// <summary>
    /// The start: the example host lists its commands and opens a window on a graph made in the same session.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void WindowOpensOnSelectedObjectAndShowsItsSavedNodes()
        {
            using (var session = new HostSession()) {
                Assert.Contains("add-graph", session.Run("help"));
                session.Run(HostSession.OpenTree + "context GridBackground\npick \"Create Task\"\npick Sequence");
                Assert.Contains("Sequence", session.Run("data Agent"));

                session.Run("select none\nselect Agent");
                var tree = session.Run("tree contentViewContainer");
                Assert.Contains("LogicNode", tree);
                Assert.Contains("\"Sequence\"", tree);
            }
        }
    }
}
