namespace Opsive.GraphDesigner.Runtime.Wrappers
{
    /// <summary>
    /// The GameObject variables component that the editor adds by type name.
    /// </summary>
    public class GameObjectSharedVariables : Variables.GameObjectSharedVariables { }

    /// <summary>
    /// The scene variables component that the editor adds by type name.
    /// </summary>
    public class SceneSharedVariables : Variables.SceneSharedVariables { }

    /// <summary>
    /// The project variables asset that the editor creates by type name.
    /// </summary>
    public class ProjectSharedVariables : Variables.ProjectSharedVariables { }
}
