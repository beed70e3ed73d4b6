/*
 * Derives per-project session ids, and cancels a build by stopping the remote agent and dropping
 * the current connection.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using Microsoft.Build.Utilities;

namespace Xamarin.VisualStudio.Build
{
    public class BuildSession
    {
        /// <summary>
        /// Lowercases the path before hashing, so paths that differ only in case share one id; the
        /// id is 32 lowercase hex characters of MD5 over UTF-8.
        /// </summary>
        public static string GetSessionId(string path)
        {
            var md5 = MD5.Create();
            var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(path.ToLowerInvariant()));
            return string.Concat(hash.Select(x => x.ToString("x2")));
        }

        public static void Cancel(Task task)
        {
            var connection = BuildConnection.GetCurrentConnection();

            if (connection?.IsActive == true)
            {
                connection.StopBuildAgent();
                connection.DisconnectAsync().Wait();
            }
        }
    }
}
