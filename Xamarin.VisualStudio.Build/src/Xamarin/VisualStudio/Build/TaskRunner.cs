/*
 * Runs a build task on a remote build machine in place of running it locally. Run first makes sure
 * a connection exists through Initialize. It then uploads changed input files, serializes the
 * task's inputs and executes the task remotely by type name. It replays the returned log entries
 * into the local log and copies output properties from the server's deserialized copy of the task,
 * writing empty local files for output items. The serializer, build client and initialized flag
 * are cached on the instance, so later calls reuse one connection, and GetFileAsync fetches files
 * back through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

using Xamarin.Messaging.Build.Contracts;
using Xamarin.Messaging.Build.Serialization;
using Xamarin.VisualStudio.Build.Properties;

using Task = System.Threading.Tasks.Task;

namespace Xamarin.VisualStudio.Build
{
	/// <summary>
	/// Holds the session id and build engine used to look up the connection; the client and
	/// serializer it obtains stay for the instance's lifetime.
	/// </summary>
	public class TaskRunner
	{
		readonly string sessionId;
		readonly IBuildEngine4 engine;

		IBuildClient buildClient;
		ITaskSerializer serializer;
		
		/// <summary>
		/// Set only once a connected client is found; while false, each entry point that calls
		/// Initialize retries and logs a warning again.
		/// </summary>
		bool initialized;

	    public TaskRunner (string sessionId, IBuildEngine4 engine)
		{
			this.sessionId = sessionId;
			this.engine = engine;
		}

		public bool Run (Microsoft.Build.Utilities.Task task)
		{
			BuildTracerManager.Instance.SetLogger (task.Log);

			task.Log.LogPerf (task, Resources.TaskRunner_Started);

			var remotingTask = task as ITaskCallback;

			// With no connection the task counts as succeeded, so the build goes on with only the
			// warning that Initialize logged.
			if (!Initialize (task)) {
				return true;
			}

			var success = false;
			// One try covers everything from the upload to the output copy, so any exception,
			// including one thrown out of the blocking Wait on the upload, becomes a logged error
			// and a false result.
			try {
				// Pre-Execute.
				CopyRequiredInputFilesAsync (task).Wait ();
				
				task.Log.LogPerf (task, Resources.TaskRunner_Serializing);

				var taskInputs = serializer.SerializeInputs (task);

				task.Log.LogPerf (task, Resources.TaskRunner_Executing);

				// The server picks the task by its full type name; a null result leaves success
				// false and skips logging and outputs.
				var result = buildClient.ExecuteTask (
					task.GetType ().FullName, taskInputs);

				if (result != null) {
					success = result.Result;

					task.Log.LogPerf (task, Resources.TaskRunner_Logging);

					// Log Messages & Errors
					if (result.LogEntries != null) {
						// Null entries are skipped; entries of any other type are not logged but
						// still pass the failure check below.
						foreach (var entry in result.LogEntries.Where (e => e != null)) {
							switch (entry.MessageType) {
							case LogEntryType.LogMessage:
								task.Log.LogMessage (entry.Importance, entry.Message);
								break;
							case LogEntryType.CriticalMessage:
								// Errors and warnings carry only the entry's code and message,
								// with no file or line position.
								task.Log.LogError (null, entry.Code, null, null, 0, 0, 0, 0, entry.Message, Array.Empty<object> ());
								break;
							case LogEntryType.WarningMessage:
								task.Log.LogWarning (null, entry.Code, null, null, 0, 0, 0, 0, entry.Message, Array.Empty<object> ());
								break;
							}

							// Assume critical messages mean failure.
							if (entry.MessageType == LogEntryType.CriticalMessage) {
								// A result reported as successful still fails here if any critical
								// entry came back, and then no outputs are copied.
								success = false;
							}
						}
					}

					// Outputs are copied only on success with a non-empty payload; otherwise the
					// local output properties keep their current values.
					if (success && !string.IsNullOrEmpty (result.Output)) {
						task.Log.LogPerf (task, Resources.TaskRunner_Deserializing);

						var taskFromServer = serializer.Deserialize (
							result.Output, task.GetType ());
						
						task.Log.LogPerf (task, Resources.TaskRunner_Creating);

						// Post-Execute Outputs
						foreach (var prop in task.GetType ().GetProperties ()) {
							if (prop.GetCustomAttributes (
								typeof (OutputAttribute), false).Any () && prop.CanWrite) {
								var value = prop.GetValue (taskFromServer, null);
								// The value taken from the server's copy is assigned as is, then
								// any ITaskItem or enumerable of items in it gets an empty local
								// file.
								prop.SetValue (task, value, null);

								// Create or Write Empty Files for ITaskItems
								CreateOutputItem (task, remotingTask, value as ITaskItem);
								CreateOutputItems (task, remotingTask, value as IEnumerable);
							}
						}
					}
				}
			}
			catch (Exception e) {
				var normalizedException = e.Normalize ();

				// The stack trace is never shown; details are shown only when the normalized
				// exception wraps an inner one.
				task.Log.LogErrorFromException (normalizedException, false, normalizedException.InnerException != null, null);
				return false;
			} finally {
				// Logged on every path past initialization, including the error return.
				task.Log.LogPerf (task, Resources.TaskRunner_Finished);
			}

			return success;
		}


		/// <summary>
		/// Gathers ITaskItem values from input properties, both single items and collections, and
		/// lets an ITaskCallback task filter them and add extra items. It then drops paths that
		/// don't exist locally or repeat, and uploads, one at a time, only the items the client's
		/// comparison reports as changed.
		/// </summary>
		public async Task CopyRequiredInputFilesAsync (Microsoft.Build.Utilities.Task task)
		{
			BuildTracerManager.Instance.SetLogger (task.Log);
			if (!Initialize (task)) {
				return;
			}

			var remotingTask = task as ITaskCallback;
			var list = new List<ITaskItem> ();
			foreach (var prop in GetInputProperties (task)) {
				var value = prop.GetValue (task, null);
				var item = value as ITaskItem;
				var items = value as IEnumerable;
				if (item != null) list.Add (item);
				if (items != null) list.AddRange (items.OfType<ITaskItem> ());
			}

			// Give the remoting task some control over what gets sent
			if (remotingTask != null) {
				list = list.Where (x => remotingTask.ShouldCopyToBuildServer (x)).ToList ();

				// Also copy any other files requested by the task
				var additionalItems = remotingTask.GetAdditionalItemsToBeCopied ();
				if (additionalItems != null && additionalItems.Any()) {
					list.AddRange(additionalItems);
				}
			}

			// Filter dups and nonexistent files
			list = list.Where (x => File.Exists (x.ItemSpec)).Distinct (new ItemSpecEqualityComparer ()).ToList ();

			// If filtering leaves nothing, nothing is logged or uploaded.
			if (list.Any ()) {
				task.Log.LogPerf (task, string.Format (Resources.TaskRunner_Determining, list.Count));

				// Hash out the files to find out if anything has changed
				list = FilterFilesThatShouldBeCopied (task, list, x => x.ItemSpec, y => y.ItemSpec).ToList ();

				if (list.Any ()) {
					task.Log.LogPerf (task, string.Format (Resources.TaskRunner_CopyingFiles, list.Count));

					foreach (var item in list) {
						// The upload is keyed by the local path with forward slashes, e.g.
						// C:\src\a.cs becomes C:/src/a.cs.
						var current = item.ItemSpec.Replace ("\\", "/");

						task.Log.LogMessage (MessageImportance.Low, string.Format (
							Resources.TaskRunner_Copying, current));

						await buildClient.UploadItemAsync (current).ConfigureAwait (false);
					}
				}
			}
		}

		/// <summary>
		/// Treats two items as equal when their ItemSpec strings match without regard to case.
		/// </summary>
		class ItemSpecEqualityComparer : IEqualityComparer<ITaskItem>
		{
			bool IEqualityComparer<ITaskItem>.Equals (ITaskItem x, ITaskItem y)
			{
				return string.Equals (x.ItemSpec, y.ItemSpec, StringComparison.OrdinalIgnoreCase);
			}

			int IEqualityComparer<ITaskItem>.GetHashCode (ITaskItem obj)
			{
				return StringComparer.OrdinalIgnoreCase.GetHashCode (obj.ItemSpec);
			}
		}

		/// <summary>
		/// Copies the input files.
		/// </summary>
		/// <returns>The input files.</returns>
		/// <param name="task">Task.</param>
		/// <param name="itemsToBeCopied">Items to be copied.</param>
		/// <param name="getSourcePath">Function that gets the item's full source path</param>
		/// <param name="getTargetPath">Function that gets the item's target full path on the remote machine</param>
		public async Task CopyRequiredInputFilesAsync (
			Microsoft.Build.Utilities.Task task,
			IList<ITaskItem> itemsToBeCopied,
			Func<ITaskItem, string> getSourcePath,
			Func<ITaskItem, string> getTargetPath)
		{
			// Returns before Initialize when there is nothing to copy, so an empty list logs no
			// warning even without a connection.
			if (itemsToBeCopied == null || !itemsToBeCopied.Any ())
				return;

			BuildTracerManager.Instance.SetLogger (task.Log);
			if (!Initialize (task)) {
				return;
			}
		
			// Filter out any nonexistent files
			itemsToBeCopied = itemsToBeCopied.Where (x => File.Exists (getSourcePath (x))).Distinct (new ItemSpecEqualityComparer ()).ToList ();

			// Existence is checked at the caller's source path, while duplicates are still judged
			// by ItemSpec.
			if (itemsToBeCopied.Any ()) {
				task.Log.LogPerf (task, string.Format (Resources.TaskRunner_Determining, itemsToBeCopied.Count));

				// Hash out the files to find out if anything has changed
				itemsToBeCopied = FilterFilesThatShouldBeCopied (task, itemsToBeCopied, getSourcePath, getTargetPath).ToList ();

				if (itemsToBeCopied.Any ()) {
					task.Log.LogPerf (task, string.Format (Resources.TaskRunner_CopyingFiles, itemsToBeCopied.Count));

					foreach (var item in itemsToBeCopied) {
						var sourceFile = getSourcePath (item);
						var targetFile = getTargetPath (item);

						task.Log.LogMessage (MessageImportance.Low, string.Format (
							Resources.TaskRunner_Copying, targetFile));

						// Unlike the single-argument overload, the remote location comes from the
						// caller's target path.
						await buildClient.UploadItemAsync (sourceFile, targetFile).ConfigureAwait (false);
					}
				}
			}
		}

		/// <summary>
		/// Determine whether the specified item was locally modified.
		/// </summary>
		/// <param name="task">Task.</param>
		/// <param name="item">Item.</param>
		public bool ItemHasChanged (Microsoft.Build.Utilities.Task task, ITaskItem item)
		{
			try {
				// Never initializes: it returns false when no connected client is held, and a
				// comparison failure becomes a warning and false, so the item is treated as
				// unchanged.
				return buildClient != null && buildClient.IsConnected &&
					buildClient.CompareItems (new List<ITaskItem> { item }, x => x.ItemSpec, y => y.ItemSpec).Any ();
			} catch (Exception e) {
				task.Log.LogWarningFromException (e);
				return false;
			}
		}

		/// <summary>
		/// Copies the item back
		/// </summary>
		/// <returns>The back.</returns>
		/// <param name="itemToBeCopied">Item to be copied.</param>
		public Task GetFileAsync (string itemToBeCopied)
	    {
	        // Uses the same path on both sides; it skips Initialize, so it does nothing unless a
	        // connected client already exists.
	        return GetFileAsync (itemToBeCopied, itemToBeCopied);
	    }

		/// <summary>
		/// Copies the item back and handles initialization 
		/// </summary>
		/// <returns>The back.</returns>
		/// <param name="task">Task.</param>
		/// <param name="sourceItemToBeCopied">Source item to be copied.</param>
		/// <param name="targetItemToBeCopied">Target item to be copied.</param>
		public async Task GetFileAsync (Microsoft.Build.Utilities.Task task, string sourceItemToBeCopied, string targetItemToBeCopied)
		{
			// Unlike the two-string overloads, this one can set up the connection first.
			if (!Initialize (task)) {
				return;
			}

			await GetFileAsync (sourceItemToBeCopied, targetItemToBeCopied)
                      .ConfigureAwait (false);
		}

		/// <summary>
		/// Items stamped with another session's id are pointed at their BuildServerPath; items from
		/// the current session, or lacking either metadata value, keep their ItemSpec. Example:
		/// BuildSessionId s1 and BuildServerPath /tmp/x with current id s2 set ItemSpec to /tmp/x.
		/// </summary>
		public static void FixReferencedItems (ITaskItem[] items, string currentSessionId)
		{
			foreach (var item in items) {
				// Fix paths
				var sessionId = item.GetMetadata ("BuildSessionId");
				var serverPath = item.GetMetadata ("BuildServerPath");

				if (!string.IsNullOrEmpty (sessionId) && sessionId != currentSessionId &&
					!string.IsNullOrEmpty (serverPath)) {
					item.ItemSpec = serverPath;
				}
			}
		}

		/// <summary>
		/// A cached true is returned without checking the connection again. A failed attempt is not
		/// cached, so the next call retries and warns again. A client already held is reused, and a
		/// new one is requested from the active connection for this session only when none is held.
		/// </summary>
		bool Initialize (Microsoft.Build.Utilities.Task task)
		{
			if (initialized) {
				return true;
			}

			task.Log.LogPerf (task, Resources.TaskRunner_Initializing);

			if (!BuildConnection.IsAvailable) {
				initialized = false;
			} else {
				// Setup the serializer
				serializer = serializer ?? new TaskSerializer ();

				// Ask for the current active connection if there is no client yet.
				buildClient = buildClient ?? BuildConnection.GetActiveConnection (engine)
															?.GetBuildClient (sessionId);

				if (buildClient == null || !buildClient.IsConnected) {
					initialized = false;
				} else {
					initialized = true;
				}
			}

			if (!initialized) {
				task.Log.LogWarning (Resources.TaskRunner_NoConnectionAvailable, task.GetType ().FullName);
				return initialized;
			}

			task.Log.LogPerf (task, Resources.TaskRunner_Initialized);
			return initialized;
		}

	    void CreateOutputItems(Microsoft.Build.Utilities.Task task, ITaskCallback taskCallback, IEnumerable items)
	    {
	        if (items == null) return;

	        foreach (var item in items.OfType<ITaskItem>()) {
	            CreateOutputItem(task, taskCallback, item);
	        }
	    }

	    void CreateOutputItem (Microsoft.Build.Utilities.Task task, ITaskCallback taskCallback, ITaskItem item)
	    {
	        if (item == null)
	            return;

	        // Without a callback every output item gets a file; a callback can exclude individual
	        // items.
	        if (taskCallback != null && !taskCallback.ShouldCreateOutputFile (item))
	            return;

	        WriteEmptyFile (task, item.ItemSpec);
	    }

		/// <summary>
		/// Replaces whatever is at the path with an empty file and creates missing parent folders.
		/// Paths ending in the separator or naming an existing directory are left alone, and any
		/// failure here is only a warning.
		/// </summary>
		void WriteEmptyFile (Microsoft.Build.Utilities.Task task, string file)
		{
			if (file.EndsWith (Path.DirectorySeparatorChar.ToString ())) {
				// It's a directory, not a file, return right away.
				return;
			}

			try {
			    var directoryInfo = DirectoryInfo.Get(file);
			    if (directoryInfo.Exists()) {
			        // File is actually a directory, so return early.
			        return;
			    }

			    var fileInfo = FileInfo.Get(file);

			    if (fileInfo.Exists()) {
			        // Deleting first means the new file starts empty even when one already
			        // existed.
			        fileInfo.Delete();
                }

				if (!fileInfo.Directory.Exists ()) {
					fileInfo.Directory.Create ();
				}

                fileInfo.Create();
			} catch (Exception e) {
				task.Log.LogWarningFromException (e);
			}
	    }

	    /// <summary>
	    /// Yields public settable properties that carry no OutputAttribute, inherited ones
	    /// included, and skips those declared in the base task assemblies, such as BuildEngine.
	    /// </summary>
	    IEnumerable<PropertyInfo> GetInputProperties (Microsoft.Build.Utilities.Task task)
	    {
	        foreach (var prop in task.GetType()
	            .GetProperties()) {
	            var isOutput = prop.GetCustomAttributes(typeof(OutputAttribute), true)
	                .Any();

	            // Hack: instead of checking the build action, let's just
	            // check for CanWrite. We assume output params will only
	            // ever be get/set (read/write).
	            var isInput = !isOutput && prop.CanWrite;

	            if (IsBuiltinTaskType (prop.DeclaringType) || !isInput)
	                continue;

	            yield return prop;
	        }
	    }

	    bool IsBuiltinTaskType (Type type)
	    {
	        // A property counts as built in when its declaring type lives in the assembly of Task
	        // or of TaskExtension.
	        return type.Assembly == typeof(Microsoft.Build.Utilities.Task).Assembly ||
	               type.Assembly == typeof(Microsoft.Build.Tasks.TaskExtension).Assembly;
	    }

	    async Task GetFileAsync (string sourceItemToBeCopied, string targetItemToBeCopied)
	    {
	        if (buildClient != null && buildClient.IsConnected) {
	            await buildClient.DownloadItemAsync (sourceItemToBeCopied, targetItemToBeCopied)
	                             .ConfigureAwait (false);
	        }
	    }

		/// <summary>
		/// Keeps the items whose target path appears in the client's comparison result. A null
		/// result, or an exception logged as a warning, yields an empty sequence, and then nothing
		/// is uploaded. The Where is lazy, but both callers materialize it at once with ToList.
		/// </summary>
		IEnumerable<ITaskItem> FilterFilesThatShouldBeCopied (Microsoft.Build.Utilities.Task task, IList<ITaskItem> items, Func<ITaskItem, string> getSourcePath, Func<ITaskItem, string> getTargetPath)
		{
			try {
				var compareFilesResult = buildClient.CompareItems (items, getSourcePath, getTargetPath);

				if (compareFilesResult != null)
					return items.Where (x => compareFilesResult.Contains (getTargetPath (x)));
			} catch (Exception e) {
				task.Log.LogWarningFromException (e);
			}

			return Enumerable.Empty<ITaskItem>();
	    }
	}
}
