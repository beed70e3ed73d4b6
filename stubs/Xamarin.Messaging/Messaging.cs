// Stand-in for the build host's messaging library: connection types, written from how the build tasks call them.
using System;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Xamarin.Messaging
{
    public class ConnectionSettings
    {
        public string ClientIdPrefix { get; set; }
        public int Port { get; set; }
        public bool StartBroker { get; set; }
        public bool ReconnectAutomatically { get; set; }
        public bool DeveloperMode { get; set; }
    }

    public class ConnectionResult
    {
        public bool IsConnected { get; set; }
        public string Message { get; set; }
        public ExceptionDispatchInfo ErrorInfo { get; set; }
    }

    public enum AgentStatus
    {
        Stopped,
        Ready,
        RemoteSsh
    }

    public class AgentInfo
    {
        public AgentInfo(string displayName) => DisplayName = displayName;

        public string DisplayName { get; }
    }

    public class DefaultHandler<T>
    {
        public DefaultHandler(Func<T, Task> handle) => Handle = handle;

        public Func<T, Task> Handle { get; }
    }

    public static class IPEndPointParser
    {
        /// <summary>The host part of "host", "host:port", "ip" or "[ip]:port".</summary>
        public static string GetAddressOrHost(string address)
        {
            if (IPAddress.TryParse(address, out var ip))
                return ip.ToString();
            if (IPEndPoint.TryParse(address, out var endPoint))
                return endPoint.Address.ToString();
            var colon = address.LastIndexOf(':');
            return colon < 0 ? address : address.Substring(0, colon);
        }
    }

    public static class MessagingContext
    {
        public static string Version { get; private set; }
        public static string InformationalVersion { get; private set; }

        public static void SetVersion(string version, string informationalVersion)
        {
            Version = version;
            InformationalVersion = informationalVersion;
        }
    }

    public static class VSXErrorCodes
    {
        public const string VSXRunBuildLocally = "VSX1000";
    }
}
