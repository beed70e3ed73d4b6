/*
 * Builds analysis result items whose item spec is the code and whose metadata keys match those
 * EmitAnalysisResults reads back. Also declares the factory contract that turns such results into
 * build events.
 */
using System.Collections.Generic;

using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace Xamarin.Analysis.Tasks
{
	public static class AnalysisResultHelper
	{
		/// <summary>
		/// Positions default to -1 and are stored as the text "-1", which the reader parses back to
		/// -1, meaning no position.
		/// </summary>
		public static ITaskItem CreateXamarinAnalysisResult (string code, string category, string problem, string fix, string file = null, int line = -1, int column = -1, int endLine = -1, int endColumn = -1)
		{
			var metadata = new Dictionary<string, string> {
				{ "Category", category },
				{ "Problem", problem },
				{ "Fix", fix },
				{ "File", file },
				{ "Line", line.ToString () },
				{ "Column", column.ToString () },
				{ "EndLine", endLine.ToString () },
				{ "EndColumn", endColumn.ToString () },
			};

			return new TaskItem (code, metadata);
		}
	}

	interface IAnalysisBuildEventFactory
	{
		BuildWarningEventArgs CreateWarning (string code, string category, string problem, string fix, string file, int line, int column, int endLine, int endColumn);
		BuildErrorEventArgs CreateError (string code, string category, string problem, string fix, string file, int line, int column, int endLine, int endColumn);
	}
}
