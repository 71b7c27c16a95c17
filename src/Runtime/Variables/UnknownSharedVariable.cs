using Opsive.Shared.Utility;
using System;

namespace Opsive.GraphDesigner.Runtime.Variables
{
    /// <summary>
    /// Stands in for a serialized variable whose type no longer exists. It keeps the serialized data so that saving the
    /// container again does not lose the variable.
    /// </summary>
    [Serializable, HideInFilterWindow]
    public class UnknownSharedVariable : SharedVariable
    {
        [NonSerialized] private Serialization m_Data;

        /// <summary>
        /// The serialized data of the variable.
        /// </summary>
        public Serialization Data { get => m_Data; set => m_Data = value; }

        /// <summary>
        /// The type of the value is unknown.
        /// </summary>
        public override Type ElementType => null;

        /// <summary>
        /// The value is unknown.
        /// </summary>
        /// <returns>Null.</returns>
        public override object GetValue()
        {
            return null;
        }

        /// <summary>
        /// The value cannot be set.
        /// </summary>
        /// <param name="value">Ignored.</param>
        public override void SetValue(object value)
        {
        }
    }
}
