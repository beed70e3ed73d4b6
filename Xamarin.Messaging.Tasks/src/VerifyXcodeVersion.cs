/*
 * Asks the connected remote build host for its developer-tool location, sends that location back
 * as a hint in a settings sync, and warns when the reported version is below the recommended one.
 * Execute runs the steps in order: get the session's build client, stop unless the agent is
 * connected over SSH, then block on the two async requests. Every path, exceptions included,
 * returns true, so this task never fails the build.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Xamarin.Messaging.Common.Services;
using Xamarin.Messaging.Ssh;
using Xamarin.Messaging.IDB.Contracts;
using Xamarin.VisualStudio.Build;
using Xamarin.Messaging.Build.Contracts;

namespace Xamarin.Messaging.Tasks
{
	public class VerifyXcodeVersion : Microsoft.Build.Utilities.Task
	{
		[Required]
		public string SessionId { get; set; }

		public override bool Execute()
		{
			try
			{
				var buildClient = GetBuildClient();
				// A missing client, a dropped link or a non-SSH agent leaves nothing to check, so
				// the task succeeds without logging.
				if (buildClient == null)
					 return true;
				if (!buildClient.IsConnected)
					 return true;
				var messagingService = buildClient.MessagingService;
				var agentStatus = messagingService.GetAgentStatus(IdbAgentInfo.Instance);
				if (agentStatus != AgentStatus.RemoteSsh)
					 return true;
				// Result blocks until the reply arrives, and any failure lands in the catch below.
				var xcodeLocation = GetXcodeLocationAsync(messagingService).Result;
				var syncSettingsResponse = SyncSettingsAsync(messagingService, xcodeLocation).Result;
				// The warning needs both versions to parse, for example "13.4" against "14.0"; a
				// null response or unparsable text skips it.
				if (Version.TryParse(syncSettingsResponse?.XcodeVersion, out var xcodeVersion)
					 && Version.TryParse(syncSettingsResponse?.RecommendedXcodeVersion, out var recommendedXcodeVersion)
					 && xcodeVersion < recommendedXcodeVersion)
					 Log.LogWarning(Properties.Resources.VerifyXcodeVersion_Mismatch, xcodeVersion, recommendedXcodeVersion);
				return true;
			}
			catch (Exception ex)
			{
				Log.LogWarning(Properties.Resources.VerifyXcodeVersion_Error, ex.Message);
				return true;
			}
		}

		private IBuildClient GetBuildClient()
			=> BuildConnection.GetActiveConnection(BuildEngine4)?.GetBuildClient(SessionId);

		private async Task<string> GetXcodeLocationAsync(IMessagingService messagingService)
		{
			var xcodeLocation = await messagingService.MessagingClient.PostAsync<GetXcodeLocationMessage, GetXcodeLocationResponse>(new GetXcodeLocationMessage(), autoLaunchAgent: false, sendTimeout: 0).ConfigureAwait(false);
			return xcodeLocation.XcodeLocation;
		}

		private async Task<SyncSettingsResponse> SyncSettingsAsync(IMessagingService messagingService, string xcodeLocation)
		{
			// A blank or whitespace-only location is sent as an empty hint.
			SyncSettingsMessage message = new SyncSettingsMessage
			{
				 XcodeHintPath = string.IsNullOrWhiteSpace(xcodeLocation) ? string.Empty : xcodeLocation
			};
			var response = await messagingService.MessagingClient.PostAsync<SyncSettingsMessage, SyncSettingsResponse>(message, autoLaunchAgent: false, sendTimeout: 60).ConfigureAwait(false);
			return response;
		}
	}
}
