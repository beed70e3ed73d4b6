/*
 * Exercises the remote build tasks against a host kept inside the test folder. SayHello connects
 * and gives the build path, or fails or warns depending on its options. Uploaded files land under
 * the session's host folder, unchanged files are not copied again, and stored files can be
 * downloaded back. SayGoodbye and VerifyBuildSignature agree on a saved signature. Most tests
 * connect first through ConnectToHost and then run each task with the same session id, s1.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Xamarin.Messaging.Tasks;
using Xunit;

namespace BuildTooling.Tests
{
    public class RemoteBuildTests : TempFolderTest
    {
        /// <summary>
        /// Each pair becomes a task item for the local file, with TargetPath metadata naming where
        /// the host stores it. A failed copy fails the calling test.
        /// </summary>
        void Upload(RecordingEngine engine, params (string file, string targetPath)[] files)
        {
            var task = new CopyFilesToBuildServer
            {
                BuildEngine = engine,
                SessionId = "s1",
                Files = files.Select(f => (ITaskItem)new TaskItem(f.file, new System.Collections.Hashtable { ["TargetPath"] = f.targetPath })).ToArray()
            };
            Assert.True(task.Execute());
        }

        [Fact]
        public void SayHello_connects_to_the_host_and_gives_the_build_path()
        {
            var engine = new RecordingEngine();
            var hello = new SayHello { BuildEngine = engine, SessionId = "s1", AppName = "App", IntermediateDir = Folder, ProjectDirectory = Folder,
                                       ServerAddress = "127.0.0.1", ServerUser = "builder", MtbsBuildsPath = "/builds" };

            Assert.True(hello.Execute());

            Assert.True(hello.IsBuildServerAvailable);
            // The build path joins MtbsBuildsPath, the app name and the session id: /builds, App
            // and s1 give /builds/App/s1.
            Assert.Equal("/builds/App/s1", hello.MacBuildPath);
            Assert.Empty(engine.Errors);
            Assert.Empty(engine.Warnings);
        }

        [Fact]
        public void SayHello_ContinueOnDisconnected_turns_connection_problems_into_warnings_except_a_network_share()
        {
            // Builds a fresh SayHello on each call, so no state carries from one case to the next.
            bool Run(bool continueOnDisconnected, string address, string user, string projectDirectory, RecordingEngine engine, string noWarn = null)
                => new SayHello { BuildEngine = engine, SessionId = "s1", AppName = "App", IntermediateDir = Folder, ProjectDirectory = projectDirectory,
                                  ServerAddress = address, ServerUser = user, ContinueOnDisconnected = continueOnDisconnected, NoWarn = noWarn }.Execute();

            // Two cases are checked: a local address without a user, and a named host with a user.
            // With ContinueOnDisconnected the task succeeds and logs a VSX1000 warning. Without it
            // the task returns false and logs errors.
            foreach (var (address, user) in new[] { ("localhost", null), ("build-mac.example", "builder") })
            {
                var warned = new RecordingEngine();
                Assert.True(Run(true, address, user, Folder, warned));
                Assert.Empty(warned.Errors);
                Assert.Contains(warned.Warnings, w => w.Code == "VSX1000");

                var failed = new RecordingEngine();
                Assert.False(Run(false, address, user, Folder, failed));
                Assert.NotEmpty(failed.Errors);
            }

            var silenced = new RecordingEngine();
            // An empty address with VSX1000 in the semicolon-separated NoWarn list still succeeds
            // but logs no warning at all.
            Assert.True(Run(true, "", "builder", Folder, silenced, noWarn: "CS0618;VSX1000"));
            Assert.Empty(silenced.Warnings);

            var share = new RecordingEngine();
            // A project on a UNC share fails even with ContinueOnDisconnected set, and its one
            // error names the share path.
            Assert.False(Run(true, "localhost", "builder", @"\\server\share\App", share));
            Assert.Contains(@"\\server\share\App", Assert.Single(share.Errors));
        }

        [Fact]
        public void CopyFilesToBuildServer_stores_each_file_under_its_target_path()
        {
            var engine = ConnectToHost();

            // The target paths are given with backslashes, yet the host copies are read back
            // through forward-slash paths under the session folder.
            Upload(engine, (WriteFile("Info.plist", "plist"), @"App.app\Info.plist"), (WriteFile("icon.txt", "icon"), @"App.app\Resources\icon.txt"));

            Assert.Equal("plist", File.ReadAllText(HostFile("App.app/Info.plist")));
            Assert.Equal("icon", File.ReadAllText(HostFile("App.app/Resources/icon.txt")));
        }

        [Fact]
        public void CopyRequiredInputFilesAsync_uploads_only_the_files_that_changed()
        {
            var engine = ConnectToHost();
            var plist = WriteFile("Info.plist", "plist");
            var icon = WriteFile("icon.txt", "icon");
            Upload(engine, (plist, "Info.plist"), (icon, "icon.txt"));

            // Only the icon changes. A new engine for the second upload keeps the first upload's
            // messages out of the count.
            File.WriteAllText(icon, "new icon");
            var second = new RecordingEngine();
            Upload(second, (plist, "Info.plist"), (icon, "icon.txt"));

            // Exactly one copy message is logged, so the unchanged Info.plist was skipped while
            // the icon was sent again.
            Assert.Equal("Copying 'icon.txt'", Assert.Single(second.Messages, m => m.StartsWith("Copying '")));
            Assert.Equal("new icon", File.ReadAllText(HostFile("icon.txt")));
        }

        [Fact]
        public void CopyFileFromMac_downloads_the_stored_file()
        {
            var engine = ConnectToHost();
            Upload(engine, (WriteFile("Info.plist", "plist"), "App.app/Info.plist"));
            var target = Path.Combine(Folder, "out", "Info.plist");

            // File names the host-relative path used in the upload, and TargetFile names the local
            // place to write it.
            Assert.True(new CopyFileFromMac { BuildEngine = engine, SessionId = "s1", File = new TaskItem("App.app/Info.plist"), TargetFile = new TaskItem(target) }.Execute());

            Assert.Equal("plist", File.ReadAllText(target));
        }

        [Fact]
        public void SayGoodbye_saves_the_bundle_checksum_that_VerifyBuildSignature_then_accepts()
        {
            var engine = ConnectToHost();
            var signatureDir = Path.Combine(Folder, "obj");
            var verify = new VerifyBuildSignature { BuildEngine = engine, SessionId = "s1", SignatureDirectory = signatureDir };
            // With no saved signature yet, the task still succeeds but reports the signature as
            // invalid.
            Assert.True(verify.Execute());
            Assert.False(verify.IsValidSignature);

            Upload(engine, (WriteFile("Info.plist", "plist"), "App.app/Info.plist"));
            // SayGoodbye writes a signature for the App.app bundle into the local signature file.
            Assert.True(new SayGoodbye { BuildEngine = engine, SessionId = "s1", SignatureFile = Path.Combine(signatureDir, "signature"), AppBundleDir = "App.app" }.Execute());
            var signature = File.ReadAllText(Path.Combine(signatureDir, "signature"));
            Assert.DoesNotContain("build:", signature);

            // A new connection and engine check the saved signature. It matches, and the
            // downloaded remote-signature file is removed afterward.
            engine = ConnectToHost();
            verify = new VerifyBuildSignature { BuildEngine = engine, SessionId = "s1", SignatureDirectory = signatureDir };
            Assert.True(verify.Execute());
            Assert.True(verify.IsValidSignature);
            Assert.False(File.Exists(Path.Combine(signatureDir, "remote-signature")));

            // The download of the host's copy fails: the output is no longer taken as valid.
            Directory.CreateDirectory(Path.Combine(signatureDir, "remote-signature"));
            // The warning count covers the whole reconnected engine, so the earlier verification
            // on it must have logged none.
            verify = new VerifyBuildSignature { BuildEngine = engine, SessionId = "s1", SignatureDirectory = signatureDir };
            Assert.True(verify.Execute());
            Assert.False(verify.IsValidSignature);
            Assert.Single(engine.Warnings);
        }

        /// <summary>
        /// The first case holds the same lines reordered and recased, plus a blank line, so it
        /// matches. An extra line or a changed line does not.
        /// </summary>
        [Theory]
        [InlineData("a\nb\n", "B\n\na\n", true)]
        [InlineData("a\nb\n", "a\nb\nc\n", false)]
        [InlineData("a\nb\n", "a\nc\n", false)]
        public void VerifyBuildSignature_ignores_order_case_and_blank_lines_but_not_the_line_count(string local, string remote, bool valid)
        {
            var engine = ConnectToHost();
            var signature = Path.Combine(Folder, "obj", "signature");
            // The remote text is uploaded with the signature's full local path as its target, and
            // the local copy is then written at that same path.
            Upload(engine, (WriteFile("remote", remote), signature));
            WriteFile("obj/signature", local);

            var verify = new VerifyBuildSignature { BuildEngine = engine, SessionId = "s1", SignatureDirectory = Path.GetDirectoryName(signature) };

            Assert.True(verify.Execute());
            Assert.Equal(valid, verify.IsValidSignature);
        }

        [Fact]
        public void VerifyXcodeVersion_warns_only_when_the_host_has_an_older_Xcode()
        {
            var engine = ConnectToHost();
            // These variables give the Xcode versions the host reports. They belong to the whole
            // process, so the finally block clears both.
            Environment.SetEnvironmentVariable("BUILD_HOST_RECOMMENDED_XCODE_VERSION", "14.0");
            try
            {
                // 13.4 is older than the recommended 14.0, so it gives one warning naming both
                // versions; a matching 14.0 gives none.
                foreach (var (version, warnings) in new[] { ("13.4", 1), ("14.0", 0) })
                {
                    Environment.SetEnvironmentVariable("BUILD_HOST_XCODE_VERSION", version);
                    var check = new RecordingEngine();
                    Assert.True(new VerifyXcodeVersion { BuildEngine = check, SessionId = "s1" }.Execute());
                    Assert.Equal(warnings, check.Warnings.Count(w => w.Message.Contains("13.4") && w.Message.Contains("14.0")));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("BUILD_HOST_XCODE_VERSION", null);
                Environment.SetEnvironmentVariable("BUILD_HOST_RECOMMENDED_XCODE_VERSION", null);
            }
        }
    }
}
