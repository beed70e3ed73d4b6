/*
 * Per-item hooks that decide server copies and output-file creation, plus extra items to copy.
 */
using System.Collections.Generic;
using Microsoft.Build.Framework;

namespace Xamarin.VisualStudio.Build
{
	public interface ITaskCallback
	{
		bool ShouldCopyToBuildServer(ITaskItem item);
		bool ShouldCreateOutputFile(ITaskItem item);
		IEnumerable<ITaskItem> GetAdditionalItemsToBeCopied();
	}
}
