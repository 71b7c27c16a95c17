namespace Opsive.GraphDesigner.Editor
{
    /// <summary>
    /// Exposes version information on the package.
    /// </summary>
    public static class PackageInfo
    {
        /// <summary>
        /// The version of the package.
        /// </summary>
        public static string Version { get { return "2.1.3"; } }
    }
}
