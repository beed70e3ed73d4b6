/*
 * MSBuild task that fetches one file for the given session through a TaskRunner built from
 * SessionId and the build engine. Cancel hands the task to BuildSession.Cancel.
 */
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System;
using Xamarin.VisualStudio.Build;

namespace Xamarin.Messaging.Tasks
{
    public class CopyFileFromMac : Task, ICancelableTask
    {
        public string SessionId
        {
            get;
            set;
        }

        public ITaskItem File
        {
            get;
            set;
        }

        public ITaskItem TargetFile
        {
            get;
            set;
        }
        
        public override bool Execute()
        {
            var runner = new TaskRunner
            (
                SessionId,
                BuildEngine4
            );

            var source = File.ItemSpec;
            // With no TargetFile, or an empty one, the file is written to the same path as its
            // source, so obj/app.plist comes back to obj/app.plist.
            var target = string.IsNullOrEmpty(TargetFile?.ItemSpec)
                ? source
                : TargetFile.ItemSpec;

            try
            {
                // Wait blocks until the copy ends. A failure surfaces as an AggregateException,
                // which is logged as an error and fails the task.
                runner.GetFileAsync
                (
                    this,
                    source,
                    target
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
