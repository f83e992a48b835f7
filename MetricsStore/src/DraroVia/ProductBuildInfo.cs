/*
 * Holds compile-time build constants; Program copies AssemblyVersion into the platform
 * configuration's BuildVersion.
 */
namespace DraroVia
{
    internal class ProductBuildInfo
    {
        public const string Major = "2";
        public const string Minor = "8";
        public const string Revision = "0";
        public const string Build = "10";
        public const string Hash = "fbdc8fb9";
        /// <summary>
        /// Joins Major, Minor, Revision and Build in that order, so update it whenever any of those
        /// parts changes.
        /// </summary>
        public const string AssemblyVersion = "2.8.0.10";
        public const string AssemblyCompany = "MiveRel Software Inc.";
        public const string AssemblyCopyright = "© MiveRel Software Inc. All rights reserved.";
        public const string AssemblyFileVersion = "2.8.0.10";
        public const string AssemblyInformationalVersion = "2.8.0.10 (fbdc8fb9)";
        public const string AssemblyConfiguration = "Release";
    }
}
