/*
 * MSBuild task that copies the given items for the session through
 * TaskRunner.CopyRequiredInputFilesAsync. Any failure is logged as an error and fails the task.
 */
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System;
using Xamarin.VisualStudio.Build;

namespace Xamarin.Messaging.Tasks
{
    public class CopyFilesToBuildServer
        : Task, ICancelableTask
    {
        public ITaskItem[] Files { get; set; }

        public string SessionId { get; set; }

        public override bool Execute()
        {
            try
            {
                var runner = new TaskRunner
                (
                    SessionId,
                    BuildEngine4
                );

                // Each item's own path is the source and its TargetPath metadata is the
                // destination, with backslashes turned into forward slashes, so Resources\icon.png
                // becomes Resources/icon.png. An item without TargetPath gets an empty target.
                runner.CopyRequiredInputFilesAsync
                (
                    this,
                    Files,
                    item => item.ItemSpec, // Source item spec
                    item => item.GetMetadata("TargetPath").Replace("\\", "/")  // Target item spec
                ).Wait();


                return true;
            }
            catch (Exception e)
            {
                Log.LogErrorFromException(e);
                return false;
            }
        }

        public void Cancel()
        {
            BuildSession.Cancel(this);
        }
    }
}
