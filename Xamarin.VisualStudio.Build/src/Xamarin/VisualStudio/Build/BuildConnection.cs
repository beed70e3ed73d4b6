/*
 * Owns one SSH messaging connection to the build host and hands out one BuildClient per session id
 * over it. A static current connection is shared by all tasks. Each connection also registers
 * itself with the MSBuild engine so that later tasks in the same build, or in the same app domain
 * under Visual Studio, can find it. ConnectAsync stores the address, settings and credentials.
 * GetActiveConnection reuses them to open a fresh connection once the old one is inactive, and
 * carries each session's app name across. Disconnecting unregisters the object and raises
 * Disconnected, which disposes the clients built on it.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Build.Framework;
using Xamarin.Messaging;
using Xamarin.Messaging.Build.Contracts;
using Xamarin.Messaging.Client;
using Xamarin.Messaging.Ssh;

namespace Xamarin.VisualStudio.Build
{
    public class BuildConnection : IDisposable
    {
        static readonly ITracer tracer = Tracer.Get<BuildConnection>();
        static readonly string connectionKey = typeof(BuildConnection).FullName;

        /// <summary>
        /// Shared across all tasks in the process; GetNewConnection replaces it, and
        /// GetActiveConnection may swap it for a reconnected instance.
        /// </summary>
        static BuildConnection currentConnection;

        readonly MessagingService messagingService;
        readonly ConcurrentDictionary<string, BuildClient> buildClients;

        ConnectionResult lastConnectionResult;

        IBuildEngine4 engine;
        RegisteredTaskObjectLifetime lifetime;

        /// <summary>
        /// Credentials are kept so GetActiveConnection can reconnect without asking for them again.
        /// </summary>
        string password;
        string privateKeyFile;
        string passPhrase;

        bool disposed;

        BuildConnection(IBuildEngine4 engine, RegisteredTaskObjectLifetime lifetime)
        {
            this.engine = engine;
            this.lifetime = lifetime;

            tracer.Verbose(Properties.Resources.BuildConnection_Register, connectionKey, lifetime);
            engine.RegisterTaskObject(connectionKey, this, lifetime, true);

            messagingService = new MessagingService();
            messagingService.FileManager.Uploading += OnUploading;

            buildClients = new ConcurrentDictionary<string, BuildClient>();
        }

        public event EventHandler Disconnected;

        public static bool IsAvailable => currentConnection != null;

        public bool IsActive => !disposed && messagingService != null && messagingService.IsConnected;

        public string Address { get; private set; }

        public ConnectionSettings Settings { get; private set; }

        public string User { get; private set; }

        public bool GenerateCache { get; set; }

        public bool IsBuildAgentRunning => messagingService.IsConnected &&
                                           messagingService.GetAgentStatus(BuildAgentInfo.Instance) ==
                                           AgentStatus.Ready;

        /// <summary>
        /// Reuses an engine-registered connection only while it is active; an inactive one is
        /// unregistered and replaced. The lifetime is AppDomain when the parent process is Visual
        /// Studio, so there the connection can outlive one build, and Build otherwise.
        /// </summary>
        public static BuildConnection GetNewConnection(IBuildEngine4 engine)
        {
            var parentProcess = System.Diagnostics.Process.GetCurrentProcess().GetParentProcess();
            var isVisualStudio = parentProcess.IsVisualStudio();

            var lifetime = isVisualStudio ? RegisteredTaskObjectLifetime.AppDomain : RegisteredTaskObjectLifetime.Build;

            var connection =
                engine.GetRegisteredTaskObject(connectionKey, lifetime) as BuildConnection;

            if (connection != null && !connection.IsActive)
            {
                try
                {
                    tracer.Verbose(Properties.Resources.BuildConnection_Unregister, connectionKey, lifetime);
                    engine.UnregisterTaskObject(connectionKey, lifetime);
                }
                catch (Exception e)
                {
                    tracer.Error(e, Properties.Resources.BuildConnection_UnregisterFailed);
                }

                // A failed unregister is only logged, and the stale object is still discarded.
                connection = null;
            }

            if (connection == null)
            {
                connection = new BuildConnection(engine, lifetime);
                currentConnection = connection;
            }

            // When an active registered connection was found, nothing new is built and the static
            // current connection is returned as it stands.
            return currentConnection;
        }

        public static BuildConnection GetCurrentConnection()
        {
            return currentConnection;
        }

        /// <summary>
        /// Returns the current connection if it is active. Otherwise it reconnects with the stored
        /// details and blocks on the connect, or returns null when there is no connection or it
        /// never connected.
        /// </summary>
        public static BuildConnection GetActiveConnection(IBuildEngine4 engine)
        {
            if (!IsAvailable)
            {
                tracer.Warn(Properties.Resources.BuildConnection_NoCurrentConnection);
                return null;
            }

            if (currentConnection.IsActive)
                return currentConnection;

            var connection = currentConnection;

            // Address, port and user are set only by ConnectAsync, so any of them missing means no
            // connect was ever attempted. When Settings is null the port test is false, but
            // Address is then empty as well.
            if (string.IsNullOrEmpty(connection.Address) || connection.Settings?.Port == 0 ||
                string.IsNullOrEmpty(connection.User))
            {
                tracer.Warn(Properties.Resources.BuildConnection_CurrentConnectionNeverConnected);
                return null;
            }

            // The old connection is kept in a local so its details can be read after
            // currentConnection is replaced.
            currentConnection = GetNewConnection(engine);

            var connectTask = currentConnection.ConnectAsync(connection.Address, connection.Settings.Port,
                                                             connection.User, connection.password, connection.privateKeyFile,
                                                             connection.passPhrase,
                                                             connection.Settings.StartBroker,
                                                             connection.Settings.DeveloperMode);

            var result = connectTask.Result;

            // On success, each old session id gets a client on the new connection with the same
            // app name. On failure, the new unconnected instance is still returned.
            if (result.IsConnected)
                foreach (var c in connection.buildClients)
                {
                    tracer.Verbose(Properties.Resources.BuildConnection_EnsuringClientPerSession, c.Key);
                    var swapClient = currentConnection.GetBuildClient(c.Key);
                    tracer.Verbose(Properties.Resources.BuildConnection_MaintainingAppName, c.Value.AppName, c.Key);
                    swapClient.AssociateApp(c.Value.AppName);
                }
            else
                tracer.Warn(Properties.Resources.BuildConnection_ConnectFailed, connection.Address,
                            connection.Settings.Port, connection.User);

            return currentConnection;
        }

        /// <summary>
        /// When host, port and user match a live connection, the cached result is returned without
        /// reconnecting; the password is not part of that match.
        /// </summary>
        public async Task<ConnectionResult> ConnectAsync(string address, int port, string user, string password,
                                                         string privateKeyFile, string passPhrase, bool startBroker = false, 
                                                         bool developerMode = false)
        {
            CheckDisposed();

            // The host is normalized before it is compared with the stored Address, but the raw
            // address string is what goes to the messaging service.
            var ipOrHost = IPEndPointParser.GetAddressOrHost(address);

            if (ipOrHost.Equals(Address))
                if (Settings?.Port == port &&
                    User == user &&
                    messagingService.IsConnected)
                    return lastConnectionResult;

            Address = ipOrHost;
            // Automatic reconnection follows startBroker, so the two are always equal.
            Settings = new ConnectionSettings
            {
                ClientIdPrefix = "build",
                Port = port,
                StartBroker = startBroker,
                ReconnectAutomatically = startBroker,
                DeveloperMode = developerMode
            };

            User = user;
            this.password = password;
            this.privateKeyFile = privateKeyFile;
            this.passPhrase = passPhrase;

            // A password wins when given. Otherwise an empty key file path falls back to default
            // SSH information, and a key file is used with or without its passphrase. For example,
            // an empty password, a key file and an empty passphrase give a provider built from the
            // key file alone.
            if (string.IsNullOrEmpty(password))
            {
                ISshInformationProvider customInformationProvider = null;

                if (string.IsNullOrEmpty(privateKeyFile))
                {
                    customInformationProvider = new DefaultSshInformationProvider();
                }
                else
                {
                    if (string.IsNullOrEmpty(passPhrase))
                        customInformationProvider = new CustomSshInformationProvider(privateKeyFile);
                    else
                        customInformationProvider =
                            new CustomSshInformationProvider(privateKeyFile, passPhrase.ToSecureString());
                }

                lastConnectionResult = await messagingService.ConnectAsync(address, user, customInformationProvider, Settings,
                                                                           CancellationToken.None)
                                                             .ConfigureAwait(false);
            }
            else
            {
                lastConnectionResult = await messagingService.ConnectAsync(address, user, password, Settings,
                                                          CancellationToken.None)
                                                          .ConfigureAwait(false);
            }

            if (lastConnectionResult.IsConnected &&
                messagingService.IsConnected)
            {
                // A CancelBuildMessage from the host disconnects this connection, which in turn
                // disposes every build client on it.
                await messagingService.RegisterHandlerAsync(
                    new DefaultHandler<CancelBuildMessage>(async message =>
                    {
                        if (messagingService.IsConnected)
                            await DisconnectAsync().ConfigureAwait(false);
                    })).ConfigureAwait(false);

                MonitorParentProcess();
            }

            return lastConnectionResult;
        }

        public async Task StartBuildAgentAsync()
        {
            CheckDisposed();

            // Skipped silently while disconnected, so returning does not by itself mean the agent
            // started; IsBuildAgentRunning reports that.
            if (messagingService.IsConnected)
            {
                await messagingService.StartAgentAsync(BuildAgentInfo.Instance).ConfigureAwait(false);
            }
        }

        public void StopBuildAgent()
        {
            CheckDisposed();

            if (messagingService.IsConnected)
            {
                messagingService.StopAgent(BuildAgentInfo.Instance);
            }
        }

        /// <summary>
        /// One client per session id, created on first request and reused afterwards.
        /// </summary>
        public IBuildClient GetBuildClient(string sessionId)
        {
            BuildClient client = null;

            if (!buildClients.TryGetValue(sessionId, out client))
            {
                client = new BuildClient(this, messagingService, sessionId);
                client = buildClients.GetOrAdd(sessionId, client);
            }

            return client;
        }

        /// <summary>
        /// Only drops the dictionary entry; the removed client still listens for Disconnected and
        /// is disposed when the connection goes down.
        /// </summary>
        public void RemoveBuildClient(string sessionId)
        {
            buildClients.TryRemove(sessionId, out _);
        }

        public async Task DisconnectAsync()
        {
            await DisposeAsync(true).ConfigureAwait(false);
            GC.SuppressFinalize(this);
        }

        void IDisposable.Dispose()
        {
            DisconnectAsync().Wait();
        }

        /// <summary>
        /// Disconnects the service if it is connected, unregisters from the engine, raises
        /// Disconnected, then marks itself disposed; later calls return at once.
        /// </summary>
        protected virtual async Task DisposeAsync(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                if (messagingService.IsConnected)
                {
                    await messagingService.DisconnectAsync().ConfigureAwait(false);
                }

                try
                {
                    // Unregistering is attempted even if the service was already disconnected, and
                    // a failure is only logged so Disconnected still fires.
                    engine.UnregisterTaskObject(connectionKey, lifetime);
                }
                catch (Exception e)
                {
                    tracer.Error(e, Properties.Resources.BuildConnection_UnregisterFailed);
                }

                // Handlers run before disposed is set, so during Disconnected this connection
                // still passes CheckDisposed.
                Disconnected?.Invoke(this, EventArgs.Empty);
                disposed = true;
            }
        }

        /// <summary>
        /// Sizes are shown in whole KB by integer division, so 1,536 of 4,096 bytes shows 1/4 KB.
        /// The percentage is truncated to an int and logged at Info when it is a multiple of 25
        /// (50.7 becomes 50), and at Verbose otherwise (51.2).
        /// </summary>
        void OnUploading(object sender, UploadProgressStatus e)
        {
            var message = $"{Properties.Resources.BuildConnection_Uploading} '{e.Filename}' ({e.Uploaded / 1024}/{e.Size / 1024} KB) {e.Progress:F2}%...";

            if ((int)e.Progress % 25 == 0)
                tracer.Info(message);
            else
                tracer.Verbose(message);
        }

        void CheckDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException("BuildConnection");
        }

        /// <summary>
        /// Acts only under a Visual Studio parent: when that process exits, this process ends
        /// itself with exit code 0.
        /// </summary>
        void MonitorParentProcess()
        {
            var parentProcess = System.Diagnostics.Process.GetCurrentProcess().GetParentProcess();

            if (!parentProcess.IsVisualStudio())
                return;

            parentProcess.EnableRaisingEvents = true;

            parentProcess.Exited += (_, __) =>
            {
                Environment.Exit(0);
            };
        }
    }
}
