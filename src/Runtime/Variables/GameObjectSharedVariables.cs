namespace Opsive.GraphDesigner.Runtime.Variables
{
    /// <summary>
    /// The variables of a GameObject: a component of that object.
    /// </summary>
    public abstract class GameObjectSharedVariables : SharedVariablesComponent
    {
        public override SharedVariable.SharingScope VariableScope => SharedVariable.SharingScope.GameObject;
    }
}
