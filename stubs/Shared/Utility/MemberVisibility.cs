// Replacement for part of the maker's shared library: which fields inspectors and serialization consider.
namespace Opsive.Shared.Utility
{
    /// <summary>
    /// Which fields of an object are considered.
    /// </summary>
    public enum MemberVisibility
    {
        Public  // Public fields and non-public fields marked with SerializeField.
    }
}
