/*
 * MSBuild task that supplies a build session id and an app name for later tasks. A session id
 * passed in is kept; otherwise one is derived from the project's full path by
 * BuildSession.GetSessionId. The app name is the project name stripped down to letters, digits,
 * underscores and dots. Each of these choices is logged.
 */
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System.Text;
using Xamarin.VisualStudio.Build;
using Xamarin.Messaging.Tasks.Properties;

namespace Xamarin.Messaging.Tasks
{
    public class GenerateBuildSessionId : Task
    {
        [Required]
        public string ProjectFullPath
        {
            get;
            set;
        }

        [Required]
        public string ProjectName
        {
            get;
            set;
        }

        [Output]
        public string BuildSessionId
        {
            get;
            set;
        }

        [Output]
        public string BuildAppName
        {
            get;
            set;
        }

        public override bool Execute()
        {
            // BuildSessionId is both input and output: a value set by the caller is left untouched
            // and only reported, so the caller can pin the session.
            if(string.IsNullOrEmpty(BuildSessionId))
            {
                BuildSessionId = BuildSession.GetSessionId
                (
                    ProjectFullPath
                );

                Log.LogMessage
                (
                    MessageImportance.Normal,
                    string.Format
                    (
                       Resources.GenerateBuildSessionId_Generated,
                       BuildSessionId
                    )
                );
            }
            else
            {
                Log.LogMessage
                (
                    MessageImportance.Normal,
                    string.Format
                    (
                        Resources.GenerateBuildSessionId_Using,
                        BuildSessionId
                    )
                );
            }

            // Unlike the session id, the app name is always recomputed, even when a value was
            // passed in.
            BuildAppName = SanitizeName
            (
                ProjectName
            );

            Log.LogMessage
            (
                MessageImportance.Normal,
                string.Format
                (
                     Resources.GenerateBuildSessionId_GeneratedApp,
                     BuildAppName
                )
            );

            return true;
        }

        /// <summary>
        /// Keeps, in order, only the characters accepted by char.IsLetterOrDigit (Unicode letters
        /// included), '_' and '.'. For example, "My App-2.0" becomes "MyApp2.0", and a name made
        /// only of symbols becomes an empty string. A null name throws.
        /// </summary>
        private static string SanitizeName(string name)
        {
            var builder = new StringBuilder(name.Length);

            foreach (var @char in name)
            {
                if (char.IsLetterOrDigit(@char) || @char == '_' || @char == '.')
                        builder.Append(@char);
            }
            return builder.ToString();
        }
    }
}
