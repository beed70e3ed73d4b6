/*
 * Constant build metadata for the assembly: version strings, source-control details and project
 * settings, grouped in nested classes. SayHello passes Version and InformationalVersion to
 * MessagingContext.SetVersion before it connects. The other constants are plain values available
 * to any code in the assembly.
 */
namespace Xamarin
{
    internal class ThisAssembly
    {
        public const string SimpleVersion = "16.4.000";
        public const string Version = "16.4.000.311";
        /// <summary>
        /// InformationalVersion is built as Version, then a dash and Git.Branch, then a plus and
        /// Git.Commit.
        /// </summary>
        public const string InformationalVersion = "16.4.000.311-d16-4+ddfd842";

        /// <summary>
        /// Source-control details recorded at build time. Commits holds the same count that appears
        /// as the last part of Version and as SemVer.Patch.
        /// </summary>
        public class Git
        {
            public const bool IsDirty = true;
            public const string Branch = "d16-4";
            public const string Commit = "ddfd842";
            public const string Sha = "ddfd8428de91edb420df0e7da61a15b2b4cc231f";
            public const string Commits = "311";
            public const string Tag = "";
            public const string BaseTag = "";

            public class BaseVersion
            {
                public const string Major = "16";
                public const string Minor = "4";
                public const string Patch = "000";
            }

            public class SemVer
            {
                public const string Major = "16";
                public const string Minor = "4";
                public const string Patch = "311";
                public const string Label = "";
                public const string DashLabel = "";
                public const string Source = "File";
            }
        }

        /// <summary>
        /// Project settings: the assembly targets .NET Framework 4.7.2 on Windows.
        /// </summary>
        public static class Project
        {
            public const string RootNamespace = "Xamarin.Messaging.Tasks";
            public const string AssemblyName = "Xamarin.Messaging.Tasks";
            public const string ProjectGuid = "{45CD77C2-0270-41F6-A84B-B8E95133A3F8}";
            public const string RootSuffix = "";
            public const string TargetFrameworkVersion = "v4.7.2";
            public const string TargetFrameworkIdentifier = ".NETFramework";
            public const string TargetFrameworkMoniker = ".NETFramework,Version=v4.7.2";
            public const string TargetPlatformVersion = "7.0";
            public const string TargetPlatformIdentifier = "Windows";
            public const string TargetPlatformMoniker = "Windows,Version=7.0";
        }
    }
}
