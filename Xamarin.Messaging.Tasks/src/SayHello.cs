/*
 * MSBuild task that opens the connection to the remote build host at the start of a build and
 * reports whether a build agent is usable there. It sets up tracing, computes MacBuildPath and
 * rejects projects on network shares. It then connects with the given address, user and
 * credentials, ties the session's client to the app and starts the agent when needed.
 * ContinueOnDisconnected turns each connection problem from an error into a warning so the build
 * goes on locally, and IsBuildServerAvailable reports the outcome.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Xamarin.VisualStudio.Build;
using Xamarin.Messaging.Tasks.Properties;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Xamarin.Messaging.Build.Contracts;

namespace Xamarin.Messaging.Tasks
{
    public class SayHello : Task
                            , ICancelableTask
    {
        [Required]
        public string SessionId { get; set; }

        [Required]
        public string IntermediateDir { get; set; }

        [Required]
        public string AppName { get; set; }

        public string ServerUser { get; set; }
        public int ServerPort { get; set; }
        public string ServerAddress { get; set; }
        public string ServerPassword { get; set; }
        public string SSHKey { get; set; }
        public string SSHPassPhrase { get; set; }
        public string MtbsBuildsPath { get; set; }
        public bool BuildingInsideVisualStudio { get; set; }

        public bool ContinueOnDisconnected { get; set; }
        public bool GenerateCache { get; set; }

        [Required]
        public string ProjectDirectory { get; set; }

        public string NoWarn { get; set; } // From msbuild property $(NoWarn)

        [Output]
        public bool IsBuildServerAvailable { get; set; }

        [Output]
        public string MacBuildPath
        {
            get;
            set;
        }

        public void Cancel()
        {
            BuildSession.Cancel(this);
        }

        public override bool Execute()
        {
            try
            {
                // Reset first so every early return below reports no server.
                IsBuildServerAvailable = false;

                // Hands this assembly's version strings to the messaging layer before any
                // connection is made.
                MessagingContext.SetVersion(ThisAssembly.Version, ThisAssembly.InformationalVersion);
                SetupTracing();

                Log.LogMessage
                (
                    MessageImportance.High, 
                    Resources.SayHello_InitialInformation,
                    AppName,
                    ServerAddress, 
                    ServerPort, 
                    ServerUser
                );

                // Built before any check and joined with forward slashes for the host. For
                // example, MtbsBuildsPath /builds, AppName MyApp and SessionId abc123 give
                // /builds/MyApp/abc123.
                MacBuildPath = MtbsBuildsPath + "/" + AppName + "/" + SessionId;

                // We should not build from builds under network share
                if (ProjectDirectory.StartsWith("\\\\"))
                {
                    // A path starting with two backslashes, such as \\server\share\App, is a UNC
                    // path and stops the task with an error even when ContinueOnDisconnected is
                    // set.
                    Log.LogError(Strings.SayHello.Errors.UnableToBuildNetworkSharePath(ProjectDirectory));
                    return false;
                }

                // Abort build early, when server config was not provided and build was issued from
                // Vs (mobile) or CLI build which has no way to push server config at this time
                if (string.IsNullOrEmpty(ServerAddress) || string.IsNullOrEmpty(ServerUser))
                {
                    if (ContinueOnDisconnected)
                    {
                        // The warning is skipped when NoWarn contains the code anywhere as a
                        // substring, for example when the code appears in a semicolon-separated
                        // list.
                        if (string.IsNullOrEmpty(NoWarn) || !NoWarn.Contains(VSXErrorCodes.VSXRunBuildLocally))
                            Log.LogWarning(null, VSXErrorCodes.VSXRunBuildLocally, null, null, 0, 0, 0, 0, Strings.SayHello.Warnings.MacServerDataNotSpecified(AppName));
                    }
                    else
                    {
                        Log.LogError(Strings.SayHello.Errors.MacServerConectionIsRequired);
                    }

                    // IsBuildServerAvailable is still false here, so this returns
                    // ContinueOnDisconnected.
                    return ContinueOnDisconnected || IsBuildServerAvailable;
                }

                var buildConnection = BuildConnection.GetNewConnection
                (
                    BuildEngine4
                );
                
                // GenerateCache is handed to the connection before connecting.
                buildConnection.GenerateCache = GenerateCache;

                Log.LogMessage
                (
                    MessageImportance.High, 
                    Strings.SayHello.Status.Connecting(ServerAddress)
                );

                // Port only has effect with SSH.NET ( vs build )
                if (!BuildingInsideVisualStudio
                    && ServerPort != 0)
                {
                    // Only a console build warns, because there the port is replaced by 0 in the
                    // call below.
                    Log.LogWarning(Strings.SayHello.Warnings.ConsoleBuildIgnoreServerPort);
                }

                // Outside Visual Studio the port becomes 0 and the second-to-last argument is
                // true. The last argument is true only for diagnostic verbosity. .Result blocks
                // until the attempt completes.
                var result = buildConnection.ConnectAsync
                (
                    ServerAddress,
                    BuildingInsideVisualStudio ? ServerPort : 0, // Ssh.NET use 0 as default
                    ServerUser,
                    ServerPassword,
                    SSHKey,
                    SSHPassPhrase,
                    !BuildingInsideVisualStudio,
                    (GetBuildVerbosity() == SourceLevels.Verbose)
                ).Result;

                if (result.IsConnected)
                {
                    var buildClient = buildConnection.GetBuildClient(SessionId);
                    // Ties this session's client to AppName before the agent is checked.
                    buildClient.AssociateApp(AppName);

                    // Don't try to start build agent if building from VS, just let the remote agent launch process handle it
                    if (!buildConnection.IsBuildAgentRunning && !BuildingInsideVisualStudio)
                    {
                        try
                        {
                            // A failed start is only a warning; the running-agent check below
                            // decides the outcome.
                            buildConnection.StartBuildAgentAsync().Wait();
                        }
                        catch (Exception ex)
                        {
                            Log.LogWarningFromException(ex);
                        }
                    }

                    if (!buildConnection.IsBuildAgentRunning)
                    {
                        if (ContinueOnDisconnected)
                        {
                            Log.LogWarning(null, VSXErrorCodes.VSXRunBuildLocally, null, null, 0, 0, 0, 0, Strings.SayHello.Warnings.BuildAgentNotConnected(BuildAgentInfo.Instance.DisplayName, AppName));
                        }
                        else
                        {
                            Log.LogError(Strings.SayHello.Errors.UnableStartAgent(BuildAgentInfo.Instance.DisplayName));
                        }
                    }

                    // Being connected without a running agent still counts as unavailable.
                    IsBuildServerAvailable = buildConnection.IsBuildAgentRunning;
                }
                else
                {
                    // The attempt's own error detail, if any, is logged as a warning before the
                    // summary warning or error.
                    if(result.ErrorInfo != null)
                    {
                        Log.LogWarningFromException(result.ErrorInfo.SourceException);
                    }
                    else if(!string.IsNullOrEmpty(result.Message))
                    {
                        Log.LogWarning(result.Message);
                    }

                    if (ContinueOnDisconnected)
                    {
                        Log.LogWarning(null, VSXErrorCodes.VSXRunBuildLocally, null, null, 0, 0, 0, 0, Strings.SayHello.Warnings.MacServerNotConnected(ServerAddress, ServerUser, AppName));
                    }
                    else
                    {
                        Log.LogError(Strings.SayHello.Errors.UnableToConnect(ServerAddress, ServerUser));
                    }
                }

                // Returns true when the agent runs or ContinueOnDisconnected is set. For example,
                // a refused connection without ContinueOnDisconnected logs an error and returns
                // false.
                return ContinueOnDisconnected || IsBuildServerAvailable;
            }
            catch (Exception ex)
            {
                // Normalize is applied before logging, and thrown failures follow the same
                // ContinueOnDisconnected rule as the cases above.
                var exception = ex.Normalize();
                if (ContinueOnDisconnected)
                {
                    Log.LogWarningFromException(exception);
                }
                else
                {
                    Log.LogErrorFromException(exception);
                }

                return ContinueOnDisconnected;
            }
        }

        /// <summary>
        /// Sets every trace source to the build's verbosity, installs BuildTracerManager as the
        /// trace manager and points it at this task's logger. SayGoodbye later points it at its own
        /// logger.
        /// </summary>
        private void SetupTracing()
        {
            var level = GetBuildVerbosity();

            Tracer.Configuration.SetTracingLevel
            (
                "*",
                level
            );

            Tracer.ReplaceManager
            (
                BuildTracerManager.Instance
            );

            BuildTracerManager.Instance.SetLogger
            (
                Log
            );
        }

        /// <summary>
        /// Reads verbosity from the process command line. The first argument starting with /v: or
        /// /verbosity: (in any case) is used, and only values beginning with diag give Verbose. For
        /// example, /v:diag or /verbosity:diagnostic give Verbose, while /v:detailed or no such
        /// argument give Information.
        /// </summary>
        private static SourceLevels GetBuildVerbosity()
        {
            var level = SourceLevels.Information;
            var buildArgument = Environment.GetCommandLineArgs()?.FirstOrDefault(a => a.StartsWith("/v:", StringComparison.InvariantCultureIgnoreCase)
                                                                                   || a.StartsWith("/verbosity:", StringComparison.InvariantCultureIgnoreCase));
            var value = buildArgument?.Substring(buildArgument.IndexOf(":") + 1);

            if (value == null) return level;

            return value.StartsWith("diag", StringComparison.InvariantCultureIgnoreCase) ? SourceLevels.Verbose : level;
        }
    }
}
