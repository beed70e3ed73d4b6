// Stand-in for the build host's messaging library: the messages the build tasks send, written from their callers.
using System.Collections.Generic;
using Microsoft.Build.Framework;

namespace Xamarin.Messaging.Build.Contracts
{
    public class BuildAgentInfo : AgentInfo
    {
        public static BuildAgentInfo Instance { get; } = new BuildAgentInfo();

        BuildAgentInfo() : base("Build") { }
    }

    public class ExecuteTaskMessage
    {
        public string SessionId { get; set; }
        public string AppName { get; set; }
        public string Inputs { get; set; }
        public string TaskName { get; set; }
    }

    public class ExecuteTaskResult
    {
        public bool Result { get; set; }
        public List<LogEntry> LogEntries { get; set; } = new List<LogEntry>();
        public string Output { get; set; }
    }

    public enum LogEntryType
    {
        LogMessage,
        WarningMessage,
        CriticalMessage
    }

    public class LogEntry
    {
        public LogEntryType MessageType { get; set; }
        public MessageImportance Importance { get; set; }
        public string Message { get; set; }
        public string Code { get; set; }
    }

    public class TaskItemInfo
    {
        public string ItemSpec { get; set; }
        public string Hash { get; set; }
    }

    public class CompareItemsMessage
    {
        public string AppName { get; set; }
        public string SessionId { get; set; }
        public List<TaskItemInfo> Items { get; set; }
    }

    public class CompareItemsResult
    {
        public List<string> MissingFiles { get; set; }
    }

    public class CopyItemMessage
    {
        public string AppName { get; set; }
        public string SessionId { get; set; }
        public string ItemSpec { get; set; }
        public byte[] Content { get; set; }
    }

    public class GetItemMessage
    {
        public string AppName { get; set; }
        public string SessionId { get; set; }
        public string ItemSpec { get; set; }
        public long LimitLength { get; set; }
    }

    public class GetItemResult
    {
        public bool FileExists { get; set; }
        public bool FileLengthExceedsLimit { get; set; }
        public byte[] Content { get; set; }
    }

    public class CancelBuildMessage
    {
    }
}

namespace Xamarin.Messaging.IDB.Contracts
{
    public class IdbAgentInfo : AgentInfo
    {
        public static IdbAgentInfo Instance { get; } = new IdbAgentInfo();

        IdbAgentInfo() : base("IDB") { }
    }

    public class GetUniversalTypeIdentifierMessage
    {
        public byte[] Payload { get; set; }
        public string FileName { get; set; }
    }

    public class GetUniversalTypeIdentifierResult
    {
    }

    public class SyncSettingsMessage
    {
        public string XcodeHintPath { get; set; }
    }

    public class SyncSettingsResponse
    {
        public string XcodeVersion { get; set; }
        public string RecommendedXcodeVersion { get; set; }
    }
}

namespace Xamarin.Messaging.Common.Services
{
    public class GetXcodeLocationMessage
    {
    }

    public class GetXcodeLocationResponse
    {
        public string XcodeLocation { get; set; }
    }
}
