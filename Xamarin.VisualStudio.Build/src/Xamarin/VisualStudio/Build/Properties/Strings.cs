using System.Globalization;
using Xamarin.VisualStudio.Build.Properties;

namespace Xamarin.VisualStudio.Build.Properties
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("TypedResx", "1.0.0.0")]
	[System.Diagnostics.DebuggerNonUserCodeAttribute()]
	public static class Strings
	{
		[System.CodeDom.Compiler.GeneratedCodeAttribute("TypedResx", "1.0.0.0")]
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public static class BuildConnection
		{
			public static string ConnectFailed(object arg0, object arg1, object arg2)
			{
				object[] args = {arg0, arg1, arg2};
				return string.Format(CultureInfo.CurrentCulture, Properties.Resources.BuildConnection_ConnectFailed, args);
			}

			public static string CurrentConnectionNeverConnected
			{
				get
				{
					return Properties.Resources.BuildConnection_CurrentConnectionNeverConnected;
				}
			}

			public static string EnsuringClientPerSession(object arg0)
			{
				object[] args = {arg0};
				return string.Format(CultureInfo.CurrentCulture, Properties.Resources.BuildConnection_EnsuringClientPerSession, args);
			}

			public static string MaintainingAppName(object arg0, object arg1)
			{
				object[] args = {arg0, arg1};
				return string.Format(CultureInfo.CurrentCulture, Properties.Resources.BuildConnection_MaintainingAppName, args);
			}

			public static string NoCurrentConnection
			{
				get
				{
					return Properties.Resources.BuildConnection_NoCurrentConnection;
				}
			}

			public static string Register(object arg0, object arg1)
			{
				object[] args = {arg0, arg1};
				return string.Format(CultureInfo.CurrentCulture, Properties.Resources.BuildConnection_Register, args);
			}

			public static string UnnamedServer
			{
				get
				{
					return Properties.Resources.BuildConnection_UnnamedServer;
				}
			}

			public static string Unregister(object arg0, object arg1)
			{
				object[] args = {arg0, arg1};
				return string.Format(CultureInfo.CurrentCulture, Properties.Resources.BuildConnection_Unregister, args);
			}

			public static string UnregisterFailed
			{
				get
				{
					return Properties.Resources.BuildConnection_UnregisterFailed;
				}
			}

			public static string Uploading
			{
				get
				{
					return Properties.Resources.BuildConnection_Uploading;
				}
			}
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("TypedResx", "1.0.0.0")]
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public static class TaskRunner
		{
			public static string Copying(object arg0)
			{
				object[] args = {arg0};
				return string.Format(CultureInfo.CurrentCulture, Properties.Resources.TaskRunner_Copying, args);
			}

			public static string CopyingFiles(object arg0)
			{
				object[] args = {arg0};
				return string.Format(CultureInfo.CurrentCulture, Properties.Resources.TaskRunner_CopyingFiles, args);
			}

			public static string Creating
			{
				get
				{
					return Properties.Resources.TaskRunner_Creating;
				}
			}

			public static string Deserializing
			{
				get
				{
					return Properties.Resources.TaskRunner_Deserializing;
				}
			}

			public static string Determining(object arg0)
			{
				object[] args = {arg0};
				return string.Format(CultureInfo.CurrentCulture, Properties.Resources.TaskRunner_Determining, args);
			}

			public static string Executing
			{
				get
				{
					return Properties.Resources.TaskRunner_Executing;
				}
			}

			public static string Finished
			{
				get
				{
					return Properties.Resources.TaskRunner_Finished;
				}
			}

			public static string Initialized
			{
				get
				{
					return Properties.Resources.TaskRunner_Initialized;
				}
			}

			public static string Initializing
			{
				get
				{
					return Properties.Resources.TaskRunner_Initializing;
				}
			}

			public static string Logging
			{
				get
				{
					return Properties.Resources.TaskRunner_Logging;
				}
			}

			public static string NoConnectionAvailable(object arg0)
			{
				object[] args = {arg0};
				return string.Format(CultureInfo.CurrentCulture, Properties.Resources.TaskRunner_NoConnectionAvailable, args);
			}

			public static string Serializing
			{
				get
				{
					return Properties.Resources.TaskRunner_Serializing;
				}
			}

			public static string Started
			{
				get
				{
					return Properties.Resources.TaskRunner_Started;
				}
			}

			[System.CodeDom.Compiler.GeneratedCodeAttribute("TypedResx", "1.0.0.0")]
			[System.Diagnostics.DebuggerNonUserCodeAttribute()]
			public static class WriteEmptyFile
			{
				[System.CodeDom.Compiler.GeneratedCodeAttribute("TypedResx", "1.0.0.0")]
				[System.Diagnostics.DebuggerNonUserCodeAttribute()]
				public static class Error
				{
					public static string CreateFolder(object arg0, object arg1)
					{
						object[] args = {arg0, arg1};
						return string.Format(CultureInfo.CurrentCulture, Properties.Resources.TaskRunner_WriteEmptyFile_Error_CreateFolder, args);
					}
				}
			}
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("TypedResx", "1.0.0.0")]
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public static class CopyLongPaths
		{
			[System.CodeDom.Compiler.GeneratedCodeAttribute("TypedResx", "1.0.0.0")]
			[System.Diagnostics.DebuggerNonUserCodeAttribute()]
			public static class Error
			{
				public static string CreateFolder(object arg0, object arg1)
				{
					object[] args = {arg0, arg1};
					return string.Format(CultureInfo.CurrentCulture, Properties.Resources.CopyLongPaths_Error_CreateFolder, args);
				}

				public static string DestinationFilesDistinct(object arg0, object arg1)
				{
					object[] args = {arg0, arg1};
					return string.Format(CultureInfo.CurrentCulture, Properties.Resources.CopyLongPaths_Error_DestinationFilesDistinct, args);
				}

				public static string NoDestinationFiles
				{
					get
					{
						return Properties.Resources.CopyLongPaths_Error_NoDestinationFiles;
					}
				}

				public static string Unexpected(object arg0, object arg1, object arg2)
				{
					object[] args = {arg0, arg1, arg2};
					return string.Format(CultureInfo.CurrentCulture, Properties.Resources.CopyLongPaths_Error_Unexpected, args);
				}
			}
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("TypedResx", "1.0.0.0")]
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public static class IFileInfo
		{
			[System.CodeDom.Compiler.GeneratedCodeAttribute("TypedResx", "1.0.0.0")]
			[System.Diagnostics.DebuggerNonUserCodeAttribute()]
			public static class CreateError
			{
				public static string DirectoryNotFound(object arg0)
				{
					object[] args = {arg0};
					return string.Format(CultureInfo.CurrentCulture, Properties.Resources.IFileInfo_CreateError_DirectoryNotFound, args);
				}
			}
		}
	}
}
