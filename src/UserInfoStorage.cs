/*
 * Keeps per-user settings as one small text file per key, named the key plus ".cts", in a folder
 * under the local application data directory. The token can be read and written, while the staging
 * flag and the service URL are only read. A missing file reads as null, each access rereads the
 * file, and the folder is created first if it is absent.
 */
using System;
using System.IO;

namespace SelsaVex
{
    class UserInfoStorage
    {
        private const string SETTINGS_FILE_EXTENSION = ".cts";

        public static string ApiToken
        {
            get
            {
                return Read("token");
            }

            set
            {
                Write("token", value);
            }
        }

        public static bool IsStaging
        {
            get
            {
                var settings = Read("is_staging");
                // Only the exact text TRUE counts, so a missing file, a lowercase "true" or a
                // trailing newline all give false.
                return "TRUE" == settings;
            }
        }

        /// <summary>
        /// The service's base URL from the "api_url" setting; null when it is not set.
        /// </summary>
        public static string ApiUrl
        {
            get
            {
                return Read("api_url")?.Trim();
            }
        }

        private static string Read(string key)
        {
            var path = BuildPath(key);
            if (!File.Exists(path)) return null;
            return File.ReadAllText(path);
        }

        private static void Write(string key, string value)
        {
            var path = BuildPath(key);
            // Replaces any previous value for the key in full.
            File.WriteAllText(path, value);
        }

        private static string BuildPath(string key)
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var dir = Path.Combine(appData, Globals.VELVONO_DIRECTORY_NAME);
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, key + SETTINGS_FILE_EXTENSION);
            return path;
        }
    }
}
