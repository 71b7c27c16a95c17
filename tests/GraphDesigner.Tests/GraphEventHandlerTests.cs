/*
 * Checks the editor event bus. A handler registered for NodeValueUpdated receives both arguments
 * passed to Invoke, and after UnregisterEvent a later Invoke leaves its captured state alone.
 */
using Opsive.GraphDesigner.Editor.Events;
using Xunit;

namespace Opsive.GraphDesigner.Tests
{
    /// <summary>
    /// J42: the editor event bus.
    /// </summary>
    public class GraphEventHandlerTests
    {
        [Fact]
        public void RegisteredHandlerReceivesArgumentsUntilUnregistered()
        {
            var received = 0;
            string text = null;
            System.Action<int, string> handler = (count, name) => { received += count; text = name; };
            GraphEventHandler.RegisterEvent(GraphEventType.NodeValueUpdated, handler);
            GraphEventHandler.Invoke(GraphEventType.NodeValueUpdated, 2, "node");
            Assert.Equal(2, received);
            Assert.Equal("node", text);

            // The same handler instance is passed back. received stays at 2 rather than 2 + 5 = 7,
            // which shows the second Invoke did not reach it.
            GraphEventHandler.UnregisterEvent(GraphEventType.NodeValueUpdated, handler);
            GraphEventHandler.Invoke(GraphEventType.NodeValueUpdated, 5, "other");
            Assert.Equal(2, received);
        }
    }
}
