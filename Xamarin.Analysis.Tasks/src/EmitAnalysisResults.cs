/*
 * MSBuild task that logs each result item as a build warning, taking the code from the item spec
 * and the details from metadata, then building the event through AnalysisEventFactory.
 */
using System;

using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace Xamarin.Analysis.Tasks
{
	public class EmitAnalysisResults : Task
	{
		[Required]
		public ITaskItem[] Results { get; set; }

		public override bool Execute ()
		{
			foreach (var item in Results) {
				var code = Trim (item.ItemSpec);
				var category = Trim (item.GetMetadata ("Category"));
				var problem = Trim (item.GetMetadata ("Problem"));
				var fix = Trim (item.GetMetadata ("Fix"));

				var file = Trim (item.GetMetadata ("File"));
				int line = GetPosInt (item, "Line");
				int column = GetPosInt (item, "Column");
				int endLine = GetPosInt (item, "EndLine");
				int endColumn = GetPosInt (item, "EndColumn");

				var ev = AnalysisEventFactory.CreateWarning (code, category, problem, fix, file, line, column, endLine, endColumn);
				BuildEngine.LogWarningEvent (ev);
			}
			// Returns true whatever the results hold, so findings never fail the build.
			return true;
		}

		static string Trim(string val)
		{
			if (val == null)
				return val;
			return val.Trim ();
		}

		static int GetPosInt(ITaskItem item, string name)
		{
			int result;
			// Missing metadata comes back as an empty string, which fails to parse, so absent or
			// non-numeric positions become -1; "12" gives 12.
			if (!int.TryParse (item.GetMetadata (name), out result))
				return -1;
			return result;
		}

	}
}
