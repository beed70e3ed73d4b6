// Stand-in for the build host's messaging library: the connection to the host, which it only makes to this machine.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Messaging.Build.Contracts;
using Xamarin.Messaging.Client;
using Xamarin.Messaging.IDB.Contracts;

namespace Xamarin.Messaging.Ssh
{
    public interface IMessagingService
    {
        bool IsConnected { get; }
        MessagingClient MessagingClient { get; }
        FileManager FileManager { get; }
        SshCommands Ssh { get; }
        AgentStatus GetAgentStatus(AgentInfo agent);
    }

    public interface ISshInformationProvider
    {
    }

    public class DefaultSshInformationProvider : ISshInformationProvider
    {
    }

    public class CustomSshInformationProvider : ISshInformationProvider
    {
        /// <summary>
        /// The passphrase is ignored; only the key file path is kept.
        /// </summary>
        public CustomSshInformationProvider(string privateKeyFile, SecureString passPhrase = null)
        {
            PrivateKeyFile = privateKeyFile;
        }

        public string PrivateKeyFile { get; }
    }

    public class MessagingService : IMessagingService
    {
        public MessagingService()
        {
            MessagingClient = new MessagingClient(this);
        }

        public bool IsConnected { get; private set; }
        public MessagingClient MessagingClient { get; }
        public FileManager FileManager { get; } = new FileManager();
        public SshCommands Ssh { get; } = new SshCommands();

        /// <summary>
        /// Both overloads ignore the password or key provider, the settings and the cancellation
        /// token, and no SSH session is opened.
        /// </summary>
        public Task<ConnectionResult> ConnectAsync(string address, string user, string password, ConnectionSettings settings, CancellationToken cancellationToken)
            => Connect(address, user);

        public Task<ConnectionResult> ConnectAsync(string address, string user, ISshInformationProvider sshInformationProvider, ConnectionSettings settings, CancellationToken cancellationToken)
            => Connect(address, user);

        /// <summary>Only this machine is reached: localhost or a loopback address, with a user name.</summary>
        Task<ConnectionResult> Connect(string address, string user)
        {
            var host = IPEndPointParser.GetAddressOrHost(address);
            IsConnected = !string.IsNullOrEmpty(user) &&
                          (host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || (IPAddress.TryParse(host, out var ip) && IPAddress.IsLoopback(ip)));

            return Task.FromResult(new ConnectionResult
            {
                IsConnected = IsConnected,
                Message = IsConnected ? null : $"The build host only runs on this machine; '{address}' was not contacted."
            });
        }

        /// <summary>The in-process host never cancels a build, so the handler is not called.</summary>
        public Task RegisterHandlerAsync<T>(DefaultHandler<T> handler) => Task.CompletedTask;

        public AgentStatus GetAgentStatus(AgentInfo agent)
        {
            if (!IsConnected)
                return AgentStatus.Stopped;
            if (agent is IdbAgentInfo)
                return AgentStatus.RemoteSsh;
            return BuildHost.BuildAgentRunning ? AgentStatus.Ready : AgentStatus.Stopped;
        }

        /// <summary>
        /// No agent process is launched; this only marks the build agent as running, and only while
        /// connected.
        /// </summary>
        public Task StartAgentAsync(AgentInfo agent)
        {
            BuildHost.BuildAgentRunning = IsConnected;
            return Task.CompletedTask;
        }

        public void StopAgent(AgentInfo agent) => BuildHost.BuildAgentRunning = false;

        public Task DisconnectAsync()
        {
            IsConnected = false;
            return Task.CompletedTask;
        }
    }

    public class UploadProgressStatus
    {
        public string Filename { get; set; }
        public long Uploaded { get; set; }
        public long Size { get; set; }
        public double Progress => Size == 0 ? 100 : Uploaded * 100.0 / Size;
    }

    public class FileManager
    {
        public event EventHandler<UploadProgressStatus> Uploading;

        /// <summary>Stores the stream under the session's folder; the host keeps no cache, so generateCache has no effect.</summary>
        public async Task UploadFileAsync(Stream stream, string appName, string sessionId, string targetPath, bool generateCache)
        {
            // The upload only writes into the local session folder, creating its directories
            // first.
            var target = BuildHost.PathOf(appName, sessionId, targetPath);
            Directory.CreateDirectory(Path.GetDirectoryName(target));

            using (var file = File.Create(target))
            {
                var buffer = new byte[81920];
                long uploaded = 0;
                int read;
                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                {
                    await file.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                    uploaded += read;
                    Uploading?.Invoke(this, new UploadProgressStatus { Filename = targetPath, Uploaded = uploaded, Size = stream.Length });
                }
            }
        }

        public Task DownloadFileAsync(string appName, string sessionId, string sourcePath, string targetPath)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(targetPath));
            Directory.CreateDirectory(directory);
            // The download is a local file copy that overwrites any existing target.
            File.Copy(BuildHost.PathOf(appName, sessionId, sourcePath), targetPath, true);
            return Task.CompletedTask;
        }

        public Task<bool> FileExistsAsync(string appName, string sessionId, string path)
            => Task.FromResult(File.Exists(BuildHost.PathOf(appName, sessionId, path)));
    }

    public class SshCommands
    {
        public Task DeleteDirectoryAsync(string appName) => DeleteDirectoryAsync(appName, null, null);

        public Task DeleteDirectoryAsync(string appName, string sessionId, string path)
        {
            var directory = BuildHost.PathOf(appName, sessionId, path);
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);
            return Task.CompletedTask;
        }

        public Task DeleteFileAsync(string appName, string sessionId, string path)
        {
            File.Delete(BuildHost.PathOf(appName, sessionId, path));
            return Task.CompletedTask;
        }

        /// <summary>One "md5  relative/path" line per file, in path order.</summary>
        public Task<string> GetDirectoryChecksumAsync(string appName, string sessionId, string path)
        {
            var directory = BuildHost.PathOf(appName, sessionId, path);
            var lines = Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories)
                                 .OrderBy(file => file, StringComparer.Ordinal)
                                 .Select(file => BuildHost.Md5(file) + "  " + Path.GetRelativePath(directory, file).Replace('\\', '/'));
            return Task.FromResult(string.Join("\n", lines));
        }

        public Task<string> GetFileChecksumAsync(string appName, string sessionId, string path)
            => Task.FromResult(BuildHost.Md5(BuildHost.PathOf(appName, sessionId, path)));
    }
}
