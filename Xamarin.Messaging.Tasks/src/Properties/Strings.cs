using System.Globalization;

namespace Xamarin.Messaging.Tasks.Properties
{
	[System.CodeDom.Compiler.GeneratedCode("TypedResx", "1.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	public static class Strings
	{
		[System.CodeDom.Compiler.GeneratedCode("TypedResx", "1.0.0.0")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public static class GenerateBuildSessionId
		{
			public static string Generated(object arg0) => string.Format(CultureInfo.CurrentCulture, Resources.GenerateBuildSessionId_Generated, arg0);
			public static string GeneratedApp(object arg0) => string.Format(CultureInfo.CurrentCulture, Resources.GenerateBuildSessionId_GeneratedApp, arg0);
			public static string Using(object arg0) => string.Format(CultureInfo.CurrentCulture, Resources.GenerateBuildSessionId_Using, arg0);
		}
		[System.CodeDom.Compiler.GeneratedCode("TypedResx", "1.0.0.0")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public static class LocalUnzip
		{
			public static string Error(object arg0, object arg1) => string.Format(CultureInfo.CurrentCulture, Resources.LocalUnzip_Error, arg0, arg1);
			public static string Unzipped(object arg0) => string.Format(CultureInfo.CurrentCulture, Resources.LocalUnzip_Unzipped, arg0);
			public static string Unzipping(object arg0) => string.Format(CultureInfo.CurrentCulture, Resources.LocalUnzip_Unzipping, arg0);
		}
		[System.CodeDom.Compiler.GeneratedCode("TypedResx", "1.0.0.0")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public static class ResolveUniversalTypeIdentifiers
		{
			public static string NoImageSet(object arg0) => string.Format(CultureInfo.CurrentCulture, Resources.ResolveUniversalTypeIdentifiers_NoImageSet, arg0);
			[System.CodeDom.Compiler.GeneratedCode("TypedResx", "1.0.0.0")]
			[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
			public static class Deserialize
			{
				public static string Error(object arg0) => string.Format(CultureInfo.CurrentCulture, Resources.ResolveUniversalTypeIdentifiers_Deserialize_Error, arg0);
			}
			[System.CodeDom.Compiler.GeneratedCode("TypedResx", "1.0.0.0")]
			[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
			public static class UTI
			{
				public static string Error(object arg0, object arg1) => string.Format(CultureInfo.CurrentCulture, Resources.ResolveUniversalTypeIdentifiers_UTI_Error, arg0, arg1);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("TypedResx", "1.0.0.0")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public static class SayGoodbye
		{
			public static string ComputeSignature(object arg0) => string.Format(CultureInfo.CurrentCulture, Resources.SayGoodbye_ComputeSignature, arg0);
		}
		[System.CodeDom.Compiler.GeneratedCode("TypedResx", "1.0.0.0")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public static class SayHello
		{
			[System.CodeDom.Compiler.GeneratedCode("TypedResx", "1.0.0.0")]
			[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
			public static class Errors
			{
				public static string MacServerConectionIsRequired => Resources.SayHello_Errors_MacServerConectionIsRequired;
				public static string UnableStartAgent(object arg0) => string.Format(CultureInfo.CurrentCulture, Resources.SayHello_Errors_UnableStartAgent, arg0);
				public static string UnableToBuildNetworkSharePath(object arg0) => string.Format(CultureInfo.CurrentCulture, Resources.SayHello_Errors_UnableToBuildNetworkSharePath, arg0);
				public static string UnableToConnect(object arg0, object arg1) => string.Format(CultureInfo.CurrentCulture, Resources.SayHello_Errors_UnableToConnect, arg0, arg1);
			}
			public static string InitialInformation(object arg0, object arg1, object arg2, object arg3) => string.Format(CultureInfo.CurrentCulture, Resources.SayHello_InitialInformation, arg0, arg1, arg2, arg3);
			[System.CodeDom.Compiler.GeneratedCode("TypedResx", "1.0.0.0")]
			[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
			public static class Status
			{
				public static string Connecting(object arg0) => string.Format(CultureInfo.CurrentCulture, Resources.SayHello_Status_Connecting, arg0);
			}
			[System.CodeDom.Compiler.GeneratedCode("TypedResx", "1.0.0.0")]
			[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
			public static class Warnings
			{
				public static string BuildAgentNotConnected(object arg0, object arg1) => string.Format(CultureInfo.CurrentCulture, Resources.SayHello_Warnings_BuildAgentNotConnected, arg0, arg1);
				public static string ConsoleBuildIgnoreServerPort => Resources.SayHello_Warnings_ConsoleBuildIgnoreServerPort;
				public static string MacServerDataNotSpecified(object arg0) => string.Format(CultureInfo.CurrentCulture, Resources.SayHello_Warnings_MacServerDataNotSpecified, arg0);
				public static string MacServerNotConnected(object arg0, object arg1, object arg2) => string.Format(CultureInfo.CurrentCulture, Resources.SayHello_Warnings_MacServerNotConnected, arg0, arg1, arg2);
				public static string UnableUnlockKeyChain => Resources.SayHello_Warnings_UnableUnlockKeyChain;
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("TypedResx", "1.0.0.0")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public static class Task
		{
			public static string NoConnectionAvailable(object arg0) => string.Format(CultureInfo.CurrentCulture, Resources.Task_NoConnectionAvailable, arg0);
		}
		[System.CodeDom.Compiler.GeneratedCode("TypedResx", "1.0.0.0")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public static class VerifyBuildSignature
		{
			public static string Error(object arg0) => string.Format(CultureInfo.CurrentCulture, Resources.VerifyBuildSignature_Error, arg0);
			public static string LocalFileNotExists => Resources.VerifyBuildSignature_LocalFileNotExists;
			public static string RemoteFileNotExists => Resources.VerifyBuildSignature_RemoteFileNotExists;
		}
		[System.CodeDom.Compiler.GeneratedCode("TypedResx", "1.0.0.0")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public static class VerifyXcodeVersion
		{
			public static string Error => Resources.VerifyXcodeVersion_Error;
			public static string Mismatch(object arg0, object arg1) => string.Format(CultureInfo.CurrentCulture, Resources.VerifyXcodeVersion_Mismatch, arg0, arg1);
		}
	}
}
