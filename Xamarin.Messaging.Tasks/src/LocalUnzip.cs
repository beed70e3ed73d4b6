/*
 * MSBuild task that extracts a zip archive into a folder with DotNetZip, overwriting files already
 * there, and then stamps every file under that folder with the current time. Errors are logged
 * rather than thrown, and the task result follows whether any error was logged.
 */
using Ionic.Zip;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System;
using System.IO;
using Xamarin.MacDev.Tasks;

namespace Xamarin.Messaging.Tasks
{
    public class LocalUnzip
            : Task
    {
        [Required]
        public string ZipFilePath { get; set; }

        [Required]
        public string ExtractionPath { get; set; }

        public override bool Execute()
        {
            Log.LogTaskProperty
            (
                "ZipFilePath",
                ZipFilePath
            );

            Log.LogTaskProperty
            (
                "ExtractionPath",
                ExtractionPath
            );

            try
            {
                Log.LogMessage
                (
                    Properties.Resources.LocalUnzip_Unzipping,
                    ZipFilePath
                );

                // A plain file sitting at the extraction path is removed first so the folder can
                // be created there. An existing folder is left in place.
                if (File.Exists(ExtractionPath))
                    File.Delete(ExtractionPath);

                using (var zipFile = ZipFile.Read(ZipFilePath))
                {
                    // Files with the same names are replaced without prompting. Files in the
                    // folder that are not in the archive stay.
                    zipFile.ExtractAll
                    (
                        ExtractionPath,
                        ExtractExistingFileAction.OverwriteSilently
                    );
                }
               

                // Every file under the folder, including ones left from earlier runs, gets the
                // current time as its last-write time instead of the time stored in the archive,
                // so timestamp comparisons treat them as just written.
                foreach(var filePath in Directory.EnumerateFiles(ExtractionPath, "*.*", SearchOption.AllDirectories))
                        new FileInfo(filePath).LastWriteTime = DateTime.Now;

                Log.LogMessage
                (
                    Properties.Resources.LocalUnzip_Unzipped,
                    ZipFilePath
                );
            }
            catch (Exception e)
            {
                // A failure to read or extract is reported as an error with the archive path and
                // the exception message. The task then returns false through HasLoggedErrors.
                Log.LogError
                (
                    Properties.Resources.LocalUnzip_Error,
                    ZipFilePath,
                    e.Message
                );
            }


            return !Log.HasLoggedErrors;
        }
    }
}
