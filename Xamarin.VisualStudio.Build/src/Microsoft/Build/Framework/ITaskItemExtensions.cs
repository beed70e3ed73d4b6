/*
 * Counts an MSBuild item as a framework item when its FrameworkFile metadata parses as true, or
 * when ResolvedFrom names the target framework directory or design-time facades.
 */
namespace Microsoft.Build.Framework
{
    public static class ITaskItemExtensions
    {
        const string FrameworkFileMetadataKey = "FrameworkFile";

        public static bool IsFrameworkItem(this ITaskItem item)
        {
            return (bool.TryParse(item.GetMetadata(FrameworkFileMetadataKey), out var value) && value) ||
                   item.GetMetadata("ResolvedFrom") == "{TargetFrameworkDirectory}" ||
                   item.GetMetadata("ResolvedFrom") == "ImplicitlyExpandDesignTimeFacades";
        }
    }
}
