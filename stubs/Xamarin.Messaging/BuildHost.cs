// Stand-in for the build host's messaging library: the remote build host, run in process on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.Build.Framework;
using Xamarin.Messaging.Build.Contracts;
using Xamarin.Messaging.Build.Serialization;
using Xamarin.Messaging.Common.Services;
using Xamarin.Messaging.IDB.Contracts;

namespace Xamarin.Messaging
{
    /// <summary>
    /// Keeps the host's files under BUILD_HOST_ROOT (default: build-host in the temp folder), one
    /// folder per app and session, and answers the Xcode questions from BUILD_HOST_XCODE_LOCATION,
    /// BUILD_HOST_XCODE_VERSION and BUILD_HOST_RECOMMENDED_XCODE_VERSION.
    /// </summary>
    static class BuildHost
    {
        internal static bool BuildAgentRunning { get; set; }

        static string Root => Environment.GetEnvironmentVariable("BUILD_HOST_ROOT") ?? Path.Combine(Path.GetTempPath(), "build-host");

        internal static string PathOf(string appName, string sessionId = null, string path = null)
        {
            var relative = (path ?? string.Empty).Replace('\\', '/');
            if (relative.Length > 1 && relative[1] == ':')
                relative = relative.Substring(2);
            return Path.Combine(Root, appName ?? string.Empty, sessionId ?? string.Empty, relative.TrimStart('/'));
        }

        internal static string Md5(string file)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(file))
                return string.Concat(md5.ComputeHash(stream).Select(x => x.ToString("x2")));
        }

        static bool IsMissing(string path, string hash) => !File.Exists(path) || Md5(path) != hash;

        internal static object Handle(object message)
        {
            switch (message)
            {
                case ExecuteTaskMessage execute:
                    return ExecuteTask(execute);
                case CompareItemsMessage compare:
                    return new CompareItemsResult
                    {
                        MissingFiles = compare.Items.Where(item => IsMissing(PathOf(compare.AppName, compare.SessionId, item.ItemSpec), item.Hash))
                                                    .Select(item => item.ItemSpec).ToList()
                    };
                case CopyItemMessage copy:
                    var target = PathOf(copy.AppName, copy.SessionId, copy.ItemSpec);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.WriteAllBytes(target, copy.Content);
                    return null;
                case GetItemMessage get:
                    var file = new FileInfo(PathOf(get.AppName, get.SessionId, get.ItemSpec));
                    var exceeds = file.Exists && file.Length > get.LimitLength;
                    return new GetItemResult
                    {
                        FileExists = file.Exists,
                        FileLengthExceedsLimit = exceeds,
                        Content = file.Exists && !exceeds ? File.ReadAllBytes(file.FullName) : null
                    };
                case GetXcodeLocationMessage _:
                    return new GetXcodeLocationResponse { XcodeLocation = Environment.GetEnvironmentVariable("BUILD_HOST_XCODE_LOCATION") };
                case SyncSettingsMessage _:
                    return new SyncSettingsResponse
                    {
                        XcodeVersion = Environment.GetEnvironmentVariable("BUILD_HOST_XCODE_VERSION"),
                        RecommendedXcodeVersion = Environment.GetEnvironmentVariable("BUILD_HOST_RECOMMENDED_XCODE_VERSION")
                    };
                case GetUniversalTypeIdentifierMessage _:
                    return new GetUniversalTypeIdentifierResult();
                default:
                    throw new NotSupportedException($"The build host does not handle {message.GetType().Name}.");
            }
        }

        /// <summary>
        /// Finds the task type among the loaded assemblies, sets its inputs, runs it with an engine
        /// that collects its log, and sends back its result and outputs.
        /// </summary>
        static ExecuteTaskResult ExecuteTask(ExecuteTaskMessage message)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(message.TaskName)).FirstOrDefault(t => t != null)
                       ?? throw new TypeLoadException($"Task '{message.TaskName}' is not loaded on the build host.");
            var task = (ITask)new TaskSerializer().Deserialize(message.Inputs, type);
            var engine = new LogCollector();
            task.BuildEngine = engine;

            var result = new ExecuteTaskResult { Result = task.Execute(), LogEntries = engine.Entries };
            result.Output = TaskSerializer.SerializeOutputs(task);
            return result;
        }

        class LogCollector : IBuildEngine
        {
            public List<LogEntry> Entries { get; } = new List<LogEntry>();

            /// <summary>
            /// These values are fixed here: ContinueOnError is false, the line and column are 0 and
            /// the project file is empty. MSBuild's own engine takes them from the task's element
            /// in the project being built.
            /// </summary>
            public bool ContinueOnError => false;
            public int LineNumberOfTaskNode => 0;
            public int ColumnNumberOfTaskNode => 0;
            public string ProjectFileOfTaskNode => string.Empty;

            /// <summary>
            /// This builds nothing and reports failure on every call. MSBuild's own engine builds
            /// the named targets of the given project and returns whether they succeeded.
            /// </summary>
            public bool BuildProjectFile(string projectFileName, string[] targetNames, System.Collections.IDictionary globalProperties, System.Collections.IDictionary targetOutputs) => false;

            public void LogErrorEvent(BuildErrorEventArgs e) => Add(LogEntryType.CriticalMessage, e.Code, e.Message, MessageImportance.High);
            public void LogWarningEvent(BuildWarningEventArgs e) => Add(LogEntryType.WarningMessage, e.Code, e.Message, MessageImportance.High);
            public void LogMessageEvent(BuildMessageEventArgs e) => Add(LogEntryType.LogMessage, null, e.Message, e.Importance);
            public void LogCustomEvent(CustomBuildEventArgs e) => Add(LogEntryType.LogMessage, null, e.Message, MessageImportance.Normal);

            void Add(LogEntryType type, string code, string message, MessageImportance importance)
                => Entries.Add(new LogEntry { MessageType = type, Code = code, Message = message, Importance = importance });
        }
    }
}
