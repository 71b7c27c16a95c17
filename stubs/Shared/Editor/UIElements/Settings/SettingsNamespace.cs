// Replacement for part of the maker's shared library: anchor of the settings namespace (imported by the product, no type of it is used).
namespace Opsive.Shared.Editor.UIElements.Settings
{
    /// <summary>
    /// Gives the namespace a type so that it exists for the importing files.
    /// </summary>
    public static class SettingsNamespace { }
}
