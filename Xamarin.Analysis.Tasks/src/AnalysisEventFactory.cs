/*
 * Turns analysis findings into MSBuild warning and error events through one factory chosen once in
 * the static constructor. On Windows it tries to load a Visual Studio specific factory from a
 * neighbouring assembly by reflection. On other systems, or if that load fails, a default factory
 * builds plain MSBuild events whose message joins the problem and fix text.
 */
using System;
using Microsoft.Build.Framework;
using System.IO;
using System.Reflection;

namespace Xamarin.Analysis.Tasks
{
	public static class AnalysisEventFactory
	{
		static IAnalysisBuildEventFactory factory;

		static AnalysisEventFactory ()
		{
			//isWindows: Assume VS if running on Windows
			if (Path.DirectorySeparatorChar == '\\')
				factory = TryLoadVSTaskFactory ();

			// Reached both on non-Windows systems and when the Visual Studio load returned null.
			if (factory == null)
				factory = new DefaultAnalysisBuildEventFactory ();
		}

		static IAnalysisBuildEventFactory TryLoadVSTaskFactory ()
		{
			// Use reflection to avoid ever loading VS assemblies on Unix systems
			try {
				// The assembly must sit beside this assembly's own file; any failure, including a
				// missing type that passes null to CreateInstance, is caught and yields null.
				var asmLoc = Path.Combine (Path.GetDirectoryName (typeof (AnalysisEventFactory).Assembly.Location), "Xamarin.Analysis.Tasks.VS.dll");
				var asm = Assembly.LoadFrom (asmLoc);
				var type = asm.GetType ("Xamarin.Analysis.Tasks.VS.VSAnalysisBuildEventFactory");
				return (IAnalysisBuildEventFactory) Activator.CreateInstance (type);
			} catch {
			}
			return null;
		}

		public static BuildWarningEventArgs CreateWarning (string code, string category, string problem, string fix, string file, int line, int column, int endLine, int endColumn)
		{
			return factory.CreateWarning (code, category, problem, fix, file, line, column, endLine, endColumn);
		}

		public static BuildErrorEventArgs CreateError (string code, string category, string problem, string fix, string file, int line, int column, int endLine, int endColumn)
		{
			return factory.CreateError (code, category, problem, fix, file, line, column, endLine, endColumn);
		}
	}

	class DefaultAnalysisBuildEventFactory : IAnalysisBuildEventFactory
	{
		public BuildWarningEventArgs CreateWarning (string code, string category, string problem, string fix, string file, int line, int column, int endLine, int endColumn)
		{
			// The category fills the subcategory slot and the code is also used as the help
			// keyword; problem "X" with fix "Y" gives the message "X\nY".
			return new BuildWarningEventArgs (category, code, file, line, column, endLine, endColumn, problem + "\n" + fix, code, null);
		}

		public BuildErrorEventArgs CreateError (string code, string category, string problem, string fix, string file, int line, int column, int endLine, int endColumn)
		{
			return new BuildErrorEventArgs (category, code, file, line, column, endLine, endColumn, problem + "\n" + fix, code, null);
		}
		
	}
}
