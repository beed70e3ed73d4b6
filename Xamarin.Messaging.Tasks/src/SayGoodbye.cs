/*
 * MSBuild task run at the end of a remote build that records a signature of the remote output, so
 * VerifyBuildSignature can later tell whether it still matches. On the host it computes a checksum
 * of the app bundle folder or of the device-specific output folder. It writes that checksum to
 * SignatureFile and uploads the file when connected; with no usable client it writes a random
 * value instead. Afterwards the session's build client is removed from the connection, and
 * failures only produce warnings.
 */
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.VisualStudio.Build;
using Xamarin.Messaging.Tasks.Properties;

namespace Xamarin.Messaging.Tasks
{
    public class SayGoodbye : Microsoft.Build.Utilities.Task
    {
        [Required]
        public string SessionId { get; set; }

        [Required]
        public string SignatureFile { get; set; }

        // Optional
        public bool BuildingInsideVisualStudio { get; set; }

        public string AppBundleDir { get; set; }

        public string OutputPath { get; set; }

        public string DeviceSpecificOutputPath { get; set; }

        public override bool Execute()
        {
            // Declared outside the try so the finally block can remove the session's client even
            // when saving the signature throws.
            BuildConnection connection = null;
            try
            {
                // Routes tracing output to this task's logger.
                BuildTracerManager.Instance.SetLogger(Log);

                connection = BuildConnection.GetActiveConnection
                (
                    BuildEngine4
                );

                SaveBuildSignatureAsync
                (
                    connection
                ).Wait();

                return true;
            }
            catch (Exception ex)
            {
                // Returns true after the warning, so a failed signature does not fail the build.
                Log.LogWarningFromException(ex);
                return true;
            }
            finally
            {
                // Runs on every path. With no active connection there is nothing to remove.
                connection?.RemoveBuildClient(SessionId);
            }
        }

        private async System.Threading.Tasks.Task SaveBuildSignatureAsync(BuildConnection buildConnection)
        {
            // The folder of SignatureFile is created first so File.WriteAllText cannot fail on a
            // missing directory.
            var signatureDir = Path.GetDirectoryName(SignatureFile);

            if (!Directory.Exists(signatureDir))
            {
                Directory.CreateDirectory(signatureDir);
            }

            var buildClient = buildConnection?.GetBuildClient(SessionId);
            var signature = await ComputeSignatureAsync(buildClient).ConfigureAwait(false);

            // The local file is written even when disconnected. Without the upload, the host's
            // copy is absent or differs, and the next verification reports the output as invalid.
            File.WriteAllText
            (
                SignatureFile,
                signature
            );

            // Send signature to mac, so next time we can test if remote and local repo are in sync
            if (buildClient != null && buildClient.IsConnected)
            {
                await buildClient.UploadItemAsync
                (
                    SignatureFile
                ).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// AppBundleDir takes priority over DeviceSpecificOutputPath, and the host returns a
        /// checksum of the chosen directory. When disconnected, or when neither is set, the
        /// signature is "build: " plus a new GUID. That value is unique to this run, so it can
        /// match only a host copy uploaded in this same run.
        /// </summary>
        private async Task<string> ComputeSignatureAsync(IBuildClient buildClient)
        {
            if (buildClient != null && buildClient.IsConnected)
            {
                if (!string.IsNullOrEmpty(AppBundleDir))
                {
                    Log.LogMessage(Strings.SayGoodbye.ComputeSignature(AppBundleDir));
                    return await buildClient.GetDirectoryChecksumAsync(AppBundleDir).ConfigureAwait(false);
                }

                if (!string.IsNullOrEmpty(DeviceSpecificOutputPath))
                {
                    Log.LogMessage(Strings.SayGoodbye.ComputeSignature(DeviceSpecificOutputPath));
                    return await buildClient.GetDirectoryChecksumAsync(DeviceSpecificOutputPath).ConfigureAwait(false);
                }
            }

            Log.LogMessage(Strings.SayGoodbye.ComputeSignature("build"));
            return $"build: {Guid.NewGuid().ToString()}";
        }
    }
}
