/*
 * Carries one build session's requests to the remote build agent over a shared connection's
 * messaging service. Each call first checks that the client is not disposed, then tags its message
 * with the session id and the associated app name so the remote side can scope the work to that
 * session. Files travel inline in messages below 1 MB and through the file manager at or above it,
 * and downloads use the same threshold. The client disposes itself when its connection raises
 * Disconnected, and after that every call throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Build.Framework;
using Xamarin.Messaging;
using Xamarin.Messaging.Build.Contracts;
using Xamarin.Messaging.Client;
using Xamarin.Messaging.IDB.Contracts;
using Xamarin.Messaging.Ssh;

namespace Xamarin.VisualStudio.Build
{
    public class BuildClient : IBuildClient
    {
        /// <summary>
        /// Threshold in bytes (1,048,576). Uploads compare strictly below it, and downloads send it
        /// to the remote side as the limit.
        /// </summary>
        const int fileLengthLimitToUseMessaging = 1024 * 1024 * 1; // 1 MB

        static readonly ITracer tracer = Tracer.Get<BuildClient>();

        readonly BuildConnection connection;

        /// <summary>
        /// Its cancellation token is passed to ExecuteTask, inline uploads and
        /// GetUniversalTypeIdentifier, but not to CompareItems or downloads.
        /// </summary>
        AgentMonitor agentMonitor;
        bool disposed;

        public BuildClient(BuildConnection connection, IMessagingService messagingService, string sessionId)
        {
            this.connection = connection;
            // Ties this client's lifetime to the connection: once the connection disconnects, the
            // client is disposed and rejects further calls. Dispose unsubscribes it again.
            this.connection.Disconnected += OnDisconnected;

            SessionId = sessionId;

            MessagingService = messagingService;
            agentMonitor = new AgentMonitor(BuildAgentInfo.Instance, MessagingService);
        }

        /// <summary>
        /// True only when the messaging link is up and the remote build agent reports Ready, so a
        /// connected host with no ready agent counts as not connected.
        /// </summary>
        public bool IsConnected => MessagingService.IsConnected &&
                                   MessagingService.GetAgentStatus(BuildAgentInfo.Instance) == AgentStatus.Ready;

        public string SessionId { get; }

        public string AppName { get; private set; }

        public IMessagingService MessagingService { get; }

        public void AssociateApp(string appName)
        {
            AppName = appName;
        }

        public ExecuteTaskResult ExecuteTask(string task, string inputs)
        {
            CheckDisposed();

            var message = new ExecuteTaskMessage
            {
                SessionId = SessionId,
                AppName = AppName,
                Inputs = inputs,
                TaskName = task
            };

            // Blocks the calling thread until the agent replies; a failure surfaces as an
            // AggregateException from Result.
            return MessagingService.MessagingClient.PostAsync<ExecuteTaskMessage, ExecuteTaskResult>(
                message, agentMonitor.CancellationToken).Result;
        }

        /// <summary>
        /// Hashes each local source file with MD5, sends the target paths with their hashes, and
        /// returns the MissingFiles list from the remote reply.
        /// </summary>
        public IEnumerable<string> CompareItems(IEnumerable<ITaskItem> items, Func<ITaskItem, string> getSourcePath,
            Func<ITaskItem, string> getTargetPath)
        {
            CheckDisposed();

            var filesInfo = new List<TaskItemInfo>();

            using (var md5 = MD5.Create())
            {
                foreach (var item in items)
                {
                    var sourcePath = getSourcePath(item);

                    // Items whose source file is absent locally are left out of the request, so
                    // they never appear in the result.
                    if (!File.Exists(sourcePath))
                        continue;

                    using (var stream = File.OpenRead(sourcePath))
                    {
                        var hash = md5.ComputeHash(stream);
                        var targetPath = getTargetPath(item);

                        // The first item mapped to a target path wins. A later item with the same
                        // target is dropped even if its content differs, so two sources mapped to
                        // one target send only the first hash.
                        if (filesInfo.Any(x => x.ItemSpec == targetPath))
                            continue;

                        // Hash is lowercase hex with two characters per byte, so each entry is 32
                        // characters.
                        filesInfo.Add(new TaskItemInfo
                        {
                            ItemSpec = targetPath,
                            Hash = string.Concat(hash.Select(x => x.ToString("x2")))
                        });
                    }
                }
            }

            var message = new CompareItemsMessage
            {
                AppName = AppName,
                SessionId = SessionId,
                Items = filesInfo
            };

            var task = MessagingService.MessagingClient.PostAsync<CompareItemsMessage, CompareItemsResult>(message);

            return task.Result.MissingFiles;
        }

        public async Task UploadItemAsync(string path)
        {
            CheckDisposed();

            await UploadItemAsync(path, path).ConfigureAwait(false);
        }

        public async Task UploadItemAsync(string sourcePath, string targetPath)
        {
            CheckDisposed();

            var fileInfo = FileInfo.Get(sourcePath, false);

            // Strictly below the limit goes inline: a 1,048,575-byte file is read wholly into the
            // message, while a 1,048,576-byte file is streamed through the file manager.
            if (fileInfo.Length < fileLengthLimitToUseMessaging)
            {
                var client = MessagingService.MessagingClient;

                var message = new CopyItemMessage
                {
                    AppName = AppName,
                    SessionId = SessionId,
                    ItemSpec = targetPath,
                    Content = File.ReadAllBytes(sourcePath)
                };

                await client.PostAsync(message, agentMonitor.CancellationToken).ConfigureAwait(false);
            }
            else
            {
                // Large files are streamed rather than loaded into memory, and the connection's
                // GenerateCache flag is forwarded with them.
                using (var stream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
                    await MessagingService.FileManager.UploadFileAsync(stream, AppName, SessionId, targetPath,
                                                                       connection.GenerateCache)
                                          .ConfigureAwait(false);
            }
        }

        public async Task DownloadItemAsync(string sourcePath, string targetPath)
        {
            CheckDisposed();

            var client = MessagingService.MessagingClient;

            var message = new GetItemMessage
            {
                AppName = AppName,
                SessionId = SessionId,
                ItemSpec = sourcePath,
                LimitLength = fileLengthLimitToUseMessaging
            };

            // The remote side reports whether the file exceeds the limit it was given, so small
            // files come back inline and large ones need a second transfer through the file
            // manager.
            var response = await client.PostAsync<GetItemMessage, GetItemResult>(message)
                                       .ConfigureAwait(false);

            if (response.FileLengthExceedsLimit)
            {
                await MessagingService.FileManager.DownloadFileAsync(AppName, SessionId, sourcePath, targetPath)
                                      .ConfigureAwait(false);
            }
            else if (response.FileExists)
            {
                // An existing target is deleted before it is rewritten; otherwise the parent
                // directory is created if missing. When the remote file does not exist, neither
                // branch runs and the local target is left as it was.
                if (File.Exists(targetPath))
                    File.Delete(targetPath);
                else if (!Directory.Exists(Path.GetDirectoryName(targetPath)))
                    Directory.CreateDirectory(Path.GetDirectoryName(targetPath));

                using (var file = File.Create(targetPath))
                using (var stream = new MemoryStream(response.Content))
                    stream.CopyTo(file);
            }
        }

        public Task DeleteDirectoryAsync(string path)
        {
            CheckDisposed();

            return MessagingService.Ssh.DeleteDirectoryAsync(AppName, SessionId, path);
        }

        /// <summary>
        /// Removes the whole app directory rather than one session's path, and blocks until the
        /// remote delete completes.
        /// </summary>
        public void DeleteAppDirectory()
        {
            CheckDisposed();

            MessagingService.Ssh.DeleteDirectoryAsync(AppName).Wait();
        }

        public Task DeleteFileAsync(string path)
        {
            CheckDisposed();

            return MessagingService.Ssh.DeleteFileAsync(AppName, SessionId, path);
        }

        public Task<string> GetDirectoryChecksumAsync(string path)
        {
            CheckDisposed();

            return MessagingService.Ssh.GetDirectoryChecksumAsync(AppName, SessionId, path);
        }

        public Task<string> GetFileChecksumAsync(string path)
        {
            CheckDisposed();

            return MessagingService.Ssh.GetFileChecksumAsync(AppName, SessionId, path);
        }

        public Task<bool> FileExistsAsync(string path)
        {
            CheckDisposed();

            return MessagingService.FileManager.FileExistsAsync(AppName, SessionId, path);
        }

        public GetUniversalTypeIdentifierResult GetUniversalTypeIdentifier(byte[] payload, string fileName)
        {
            CheckDisposed();

            var message = new GetUniversalTypeIdentifierMessage { Payload = payload, FileName = fileName };

            var task = MessagingService.MessagingClient.PostAsync<GetUniversalTypeIdentifierMessage,
                GetUniversalTypeIdentifierResult>(message, agentMonitor.CancellationToken);

            return task.Result;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag is set only on the disposing path, so a call with false leaves the
        /// client usable; a repeat Dispose returns at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                connection.Disconnected -= OnDisconnected;
                agentMonitor.Dispose();
                agentMonitor = null;

                disposed = true;
            }
        }

        void OnDisconnected(object sender, EventArgs e) => Dispose();

        void CheckDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException("BuildClient");
        }
    }
}
