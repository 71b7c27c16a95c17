using System;

namespace Opsive.GraphDesigner.Runtime.Utility
{
    /// <summary>
    /// The field holds a node instance that is edited in place, rather than a reference to another node of the graph.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class InspectNodeAttribute : Attribute { }
}
