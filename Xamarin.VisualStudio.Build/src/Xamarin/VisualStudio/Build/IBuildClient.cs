/*
 * Declares a disposable client for a remote build machine: connection state, session and app name,
 * running named tasks with string inputs, and async upload, download, checksum, existence and
 * delete calls on paths.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Build.Framework;
using Xamarin.Messaging.Build.Contracts;
using Xamarin.Messaging.IDB.Contracts;
using Xamarin.Messaging.Ssh;

namespace Xamarin.VisualStudio.Build
{
	public interface IBuildClient : IDisposable
	{
		bool IsConnected { get; }

		string SessionId { get; }

		string AppName { get; }

		IMessagingService MessagingService { get; }

		void AssociateApp(string appName);

		ExecuteTaskResult ExecuteTask(string task, string inputs);

		/// <summary>
		/// Callers pass delegates that map each item to its source and target path, so the client
		/// need not know which item metadata holds them.
		/// </summary>
		IEnumerable<string> CompareItems(
			IEnumerable<ITaskItem> items,
			Func<ITaskItem, string> sourcePath,
			Func<ITaskItem, string> targetPath);

		Task UploadItemAsync(string path);

		Task UploadItemAsync(string sourcePath, string targetPath);

		Task DownloadItemAsync(string sourcePath, string targetPath);

		Task DeleteDirectoryAsync(string path);

		void DeleteAppDirectory();

		Task DeleteFileAsync(string path);

		Task<string> GetDirectoryChecksumAsync(string path);

		Task<string> GetFileChecksumAsync(string path);

		Task<bool> FileExistsAsync(string path);

		GetUniversalTypeIdentifierResult GetUniversalTypeIdentifier(byte[] payload, string fileName);
	}
}
