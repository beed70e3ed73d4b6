/*
 * Gives the tests an in-memory MSBuild engine that keeps logged errors, warnings and messages for
 * assertions and holds registered task objects in a dictionary. A base class gives each test its
 * own temporary folder and points BUILD_HOST_ROOT at a host folder inside it. That variable and
 * others the tests set belong to the whole process, so test parallelization is turned off for the
 * assembly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Build.Framework;
using Xamarin.Messaging.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BuildTooling.Tests
{
    /// <summary>The MSBuild side of a test: records the log and keeps registered task objects.</summary>
    class RecordingEngine : IBuildEngine4
    {
        readonly Dictionary<object, object> taskObjects = new Dictionary<object, object>();

        /// <summary>
        /// Errors and Messages keep only the message text, while Warnings keep the whole event so
        /// tests can check its Code.
        /// </summary>
        public List<string> Errors { get; } = new List<string>();
        public List<BuildWarningEventArgs> Warnings { get; } = new List<BuildWarningEventArgs>();
        public List<string> Messages { get; } = new List<string>();

        public void LogErrorEvent(BuildErrorEventArgs e) => Errors.Add(e.Message);
        public void LogWarningEvent(BuildWarningEventArgs e) => Warnings.Add(e);
        public void LogMessageEvent(BuildMessageEventArgs e) => Messages.Add(e.Message);
        /// <summary>
        /// Custom events are recorded alongside ordinary messages.
        /// </summary>
        public void LogCustomEvent(CustomBuildEventArgs e) => Messages.Add(e.Message);

        /// <summary>
        /// Lifetime and early collection are ignored: one dictionary serves every lifetime, and
        /// registering a key again replaces its object.
        /// </summary>
        public void RegisterTaskObject(object key, object obj, RegisteredTaskObjectLifetime lifetime, bool allowEarlyCollection) => taskObjects[key] = obj;
        public object GetRegisteredTaskObject(object key, RegisteredTaskObjectLifetime lifetime) => taskObjects.TryGetValue(key, out var obj) ? obj : null;
        /// <summary>
        /// Returns the removed object, or null when the key was never registered.
        /// </summary>
        public object UnregisterTaskObject(object key, RegisteredTaskObjectLifetime lifetime) => taskObjects.Remove(key, out var obj) ? obj : null;

        public bool ContinueOnError => false;
        public int LineNumberOfTaskNode => 0;
        public int ColumnNumberOfTaskNode => 0;
        public string ProjectFileOfTaskNode => "test.proj";
        public bool IsRunningMultipleNodes => false;
        /// <summary>
        /// Nested project builds are not supported, and both overloads report failure.
        /// </summary>
        public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs) => false;
        public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs, string toolsVersion) => false;
        public bool BuildProjectFilesInParallel(string[] projectFileNames, string[] targetNames, IDictionary[] globalProperties, IDictionary[] targetOutputsPerProject, string[] toolsVersion, bool useResultsCache, bool unloadProjectsOnCompletion) => false;
        public BuildEngineResult BuildProjectFilesInParallel(string[] projectFileNames, string[] targetNames, IDictionary[] globalProperties, IList<string>[] removeGlobalProperties, string[] toolsVersion, bool returnTargetOutputs) => default;
        public void Yield() { }
        public void Reacquire() { }
    }

    /// <summary>A temporary folder per test, which is also the stand-in host's root.</summary>
    public abstract class TempFolderTest : IDisposable
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so the folder exists before the
        /// environment variable points into it. The uniquely named subfolder keeps each test's
        /// files apart.
        /// </summary>
        protected readonly string Folder = Directory.CreateTempSubdirectory("build-tooling-").FullName;

        protected TempFolderTest() => Environment.SetEnvironmentVariable("BUILD_HOST_ROOT", Path.Combine(Folder, "host"));

        protected string WriteFile(string name, string text)
        {
            var path = Path.Combine(Folder, name);
            // Creates any missing parent folders, so names such as obj/signature can be written
            // directly.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Runs SayHello against the stand-in host on this machine, as a build starts.</summary>
        internal RecordingEngine ConnectToHost(string session = "s1", string app = "App")
        {
            var engine = new RecordingEngine();
            var hello = new SayHello { BuildEngine = engine, SessionId = session, AppName = app, IntermediateDir = Folder,
                                       ProjectDirectory = Folder, ServerAddress = "localhost", ServerUser = "builder" };
            // Both asserts stop the test at once if connecting fails, so callers get a connected
            // session or no test at all.
            Assert.True(hello.Execute());
            Assert.True(hello.IsBuildServerAvailable);
            return engine;
        }

        /// <summary>
        /// Points at the host's copy of a session file. The App and s1 segments match
        /// ConnectToHost's defaults, so this holds only for tests that keep them.
        /// </summary>
        protected string HostFile(string relativePath) => Path.Combine(Folder, "host", "App", "s1", relativePath);

        /// <summary>
        /// Removes the folder and everything in it. BUILD_HOST_ROOT stays set until the next test's
        /// constructor replaces it.
        /// </summary>
        public void Dispose() => Directory.Delete(Folder, true);
    }
}
