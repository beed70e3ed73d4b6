/*
 * MSBuild task that decides whether output from an earlier remote build still matches what the
 * local side recorded. It reads the local signature file and checks that a file at the same path
 * exists on the remote side. It then downloads that remote copy next to it as remote-signature and
 * compares the two sets of lines. IsValidSignature holds the result; the task itself returns true
 * on every path, so a mismatch or an error never fails the build.
 */
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Xamarin.VisualStudio.Build;
using Xamarin.Messaging.Tasks.Properties;

namespace Xamarin.Messaging.Tasks
{
    public class VerifyBuildSignature : Microsoft.Build.Utilities.Task
    {
        [Required]
        public string SessionId { get; set; }

        [Required]
        public string SignatureDirectory { get; set; }

        [Output]
        public bool IsValidSignature { get; set; }

        public override bool Execute()
        {
            // Starts as valid, so when there is no connected client the earlier output is kept as
            // it is.
            IsValidSignature = true;
            var signatureFile = Path.Combine(SignatureDirectory, "signature");
            var remoteSignatureFile = Path.Combine(SignatureDirectory, "remote-signature");

            try
            {
                var buildClient = GetBuildClient();

                // No active connection, or no connected client for this session, means nothing is
                // compared and IsValidSignature stays true.
                if (buildClient == null || !buildClient.IsConnected)
                    return true; // Not need to verify, build agent not available

                // A missing local signature, as on a first build, marks the output invalid.
                if (!File.Exists(signatureFile))
                {
                    IsValidSignature = false;
                    Log.LogMessage
                    (
                        MessageImportance.Low, 
                        Resources.VerifyBuildSignature_LocalFileNotExists
                    );
                    return true;
                }

                // The remote check uses the local path itself, so the signature is expected at the
                // same path on the host. .Result blocks until the answer arrives.
                if (!buildClient.FileExistsAsync(signatureFile).Result)
                {
                    IsValidSignature = false;
                    Log.LogMessage
                    (
                        MessageImportance.Low, 
                        Resources.VerifyBuildSignature_RemoteFileNotExists
                    );
                    return true;
                }

                // This is the only step that sets IsValidSignature from an actual comparison of
                // contents.
                CompareSignaturesAsync
                (
                    signatureFile, 
                    remoteSignatureFile, 
                    buildClient
                ).Wait();

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, such as a dropped connection during the download, is only a
                // warning, and IsValidSignature turns false, so the build runs in full.
                IsValidSignature = false;
                Log.LogWarning
                (
                    Resources.VerifyBuildSignature_Error, 
                    ex.Message
                );
                return true; // Continue... exception here is not critical, it should not break the entire build, we'll just do a full build
            }
            
        }

        /// <summary>
        /// Returns null when there is no active connection for this build engine; otherwise returns
        /// the connection's client for SessionId.
        /// </summary>
        private IBuildClient GetBuildClient()
        {
            var connection = BuildConnection.GetActiveConnection
            (
                BuildEngine4
            );

            return connection?.GetBuildClient(SessionId);
        }

        /// <summary>
        /// Downloads the host's copy of the signature to remoteSignaturePath, compares it with the
        /// local file and then deletes the downloaded copy.
        /// </summary>
        private async System.Threading.Tasks.Task CompareSignaturesAsync(string signatureFilePath, string remoteSignaturePath, IBuildClient buildClient)
        {
            await buildClient.DownloadItemAsync
            (
                signatureFilePath,
                remoteSignaturePath
            ).ConfigureAwait(false);

            // Blank lines are dropped and case is ignored, so a checksum written in upper case on
            // one side still matches lower case on the other.
            var localSignatures = File.ReadAllLines(signatureFilePath)
                                      .Where(line => !string.IsNullOrWhiteSpace(line))
                                      .Select(line => line.ToLowerInvariant())
                                      .ToList();

            // The two lists match when their lengths agree and every line of each appears in the
            // other, so order does not matter: local [a, b] and remote [B, a] match. Duplicates
            // are only counted, not paired, so [a, a, b] and [a, b, b] also match.
            var remoteSignatures = File.ReadAllLines(remoteSignaturePath)
                                       .Where(line => !string.IsNullOrWhiteSpace(line))
                                       .Select(line => line.ToLowerInvariant())
                                       .ToList();

            // Need to same same amount of lines and all single line need to match
            IsValidSignature = localSignatures.Count == remoteSignatures.Count
                             && localSignatures.All(line => remoteSignatures.Contains(line))
                             && remoteSignatures.All(line => localSignatures.Contains(line));

            // Runs only after both files have been read and compared without an exception.
            File.Delete(remoteSignaturePath);
        }
    }
}
