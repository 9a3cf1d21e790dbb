using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace SelsaVex.Tests
{
    /// <summary>
    /// Keeps the add-in's setting files (token, api_url, is_staging) in a folder of the test run's
    /// own, never in the user's.
    /// </summary>
    internal static class TestSettings
    {
        [ModuleInitializer]
        internal static void UseTemporaryFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "selsavex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            Environment.SetEnvironmentVariable("LOCALAPPDATA", folder);
        }

        internal static string SettingPath(string key) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Globals.VELVONO_DIRECTORY_NAME, key + ".cts");

        internal static void Write(string key, string value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingPath(key)));
            if (value == null) File.Delete(SettingPath(key));
            else File.WriteAllText(SettingPath(key), value);
        }
    }
}
