using System.Reflection;

namespace DraroVia
{
    internal class ProductBuildInfo
    {
       public const string Major = "2";
        public const string Minor = "8";
        public const string Revision = "0";
        public const string Build = "10";
        public const string Hash = "fbdc8fb9";

        public const string AssemblyVersion = Major + "." + Minor + "." + Revision + "." + Build;
        public const string AssemblyCompany = "MiveRel Software Inc.";
        public const string AssemblyCopyright = "© MiveRel Software Inc. All rights reserved.";
        public const string AssemblyFileVersion = Major + "." + Minor + "." + Revision + "." + Build;
        public const string AssemblyInformationalVersion = AssemblyVersion + " (" + Hash + ")";
        public const string AssemblyConfiguration = "Release";
    }
}
