/*
 * Copies each source file to the destination item at the same index, overwriting, creating a
 * missing destination folder and returning the copied destination items. An empty source list
 * succeeds with empty outputs, while missing destinations or mismatched counts fail before
 * anything is copied. Before each copy, EnsureLongPathsSupport reopens whichever path is not
 * long-path enabled, so both sides use the same mode.
 */
using System;
using System.Collections.Generic;

using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

using Xamarin.VisualStudio.Build.Properties;

namespace Xamarin.VisualStudio.Build.Tasks
{
	public class CopyLongPaths : Task
	{
		[Required]
		public ITaskItem[] SourceFiles { get; set; }
		[Output]
		public ITaskItem[] DestinationFiles { get; set; }
		[Output]
		public ITaskItem[] CopiedFiles { get; private set; }

		public override bool Execute ()
		{
			// DestinationFiles is also an output, so it is reset to empty here.
			if (SourceFiles == null || SourceFiles.Length == 0) {
				// Nothing to copy, return early.
				DestinationFiles = Array.Empty <ITaskItem> ();
				CopiedFiles = Array.Empty <ITaskItem> ();
				return true;
			}

			// Validate Destination Files
			if (DestinationFiles == null || DestinationFiles.Length == 0) {
				CopiedFiles = Array.Empty <ITaskItem> ();
				Log.LogError (Resources.CopyLongPaths_Error_NoDestinationFiles);
				return false;
			}

			if (DestinationFiles.Length != SourceFiles.Length) {
				Log.LogError (Resources.CopyLongPaths_Error_DestinationFilesDistinct, SourceFiles.Length, DestinationFiles.Length);
				return false;
			}

			var copiedFiles = new List <ITaskItem> ();

			// Copy files
			ITaskItem sourceFile = null;
			ITaskItem destinationFile = null;

			try {
				// Pairs are copied in order; at the first failure the error names that pair and
				// false is returned, earlier copies stay in place and CopiedFiles stays unset.
				for (var i = 0; i < DestinationFiles.Length; i += 1) {
					sourceFile = SourceFiles [i];
					destinationFile = DestinationFiles [i];

					var destinationFileInfo = FileInfo.Get(destinationFile.ItemSpec);
					var sourceFileInfo = FileInfo.Get(sourceFile.ItemSpec);

					if (!destinationFileInfo.Directory.Exists()) {
						destinationFileInfo.Directory.Create();
					}

					// Make all short paths long if any are long.
					EnsureLongPathsSupport(
						ref sourceFileInfo,
						ref destinationFileInfo
					);

					sourceFileInfo.CopyTo(destinationFileInfo, true);

					copiedFiles.Add (destinationFile);
				}

				CopiedFiles = copiedFiles.ToArray ();
				return true;
			} catch (Exception e) {
				Log.LogError (Resources.CopyLongPaths_Error_Unexpected, sourceFile.ItemSpec, destinationFile.ItemSpec, e.Message);
				return false;
			}
		}

	    /// <summary>
	    /// Returns its result through the ref parameters: when exactly one side reports IsLongPath,
	    /// the other is fetched again by full path with the long-path flag, and when both or
	    /// neither do, nothing changes.
	    /// </summary>
	    void EnsureLongPathsSupport(
	        ref IFileInfo sourceFileInfo,
	        ref IFileInfo destinationFileInfo)
	    {
	        // The source file knows about it's path length
	        // The dest file might not be long path enabled
	        // but the source is, so update it.
	        if (sourceFileInfo.IsLongPath && !destinationFileInfo.IsLongPath)
	        {
	            destinationFileInfo = FileInfo.Get(destinationFileInfo.FullName, true);
	        }

	        // the dest might already be long path enabled
	        // and the source might not be, so update that
	        // as well.
	        if (destinationFileInfo.IsLongPath && !sourceFileInfo.IsLongPath)
	        {
	            sourceFileInfo = FileInfo.Get(sourceFileInfo.FullName, true);
	        }
	    }
	}
}
