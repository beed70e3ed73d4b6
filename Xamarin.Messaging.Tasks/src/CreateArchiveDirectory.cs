/*
 * MSBuild task that makes a folder named after today's local date under ArchiveBasePath and
 * returns its path as ArchiveRootDir.
 */
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System;
using System.IO;

namespace Xamarin.Messaging.Tasks
{
    public class CreateArchiveDirectory : Task
    {
        [Required]
        public string ArchiveBasePath { get; set; }

        [Output]
        public string ArchiveRootDir { get; set; }

        public override bool Execute()
        {
            var basePath = Environment.ExpandEnvironmentVariables(ArchiveBasePath);

            // Environment variables in the base path are expanded first, so
            // %LOCALAPPDATA%\Archives becomes a full path. The folder is then named yyyy-MM-dd
            // from the local date.
            ArchiveRootDir = Path.Combine(basePath, DateTime.Now.ToString("yyyy-MM-dd"));

            // make sure Directory exists
            if (!Directory.Exists(ArchiveRootDir))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(ArchiveRootDir);
            }

            return true;
        }
    }
}
