namespace Opsive.GraphDesigner.Runtime.Variables
{
    /// <summary>
    /// The variables of a scene: a component of an object within the scene.
    /// </summary>
    public abstract class SceneSharedVariables : SharedVariablesComponent
    {
        public override SharedVariable.SharingScope VariableScope => SharedVariable.SharingScope.Scene;
    }
}
