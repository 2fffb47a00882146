using System;
using System.IO;
using QuadaRo.AppList.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuadaRo.AppList.Tests
{
    /// <summary>
    /// Points the application-data folder (XDG_CONFIG_HOME under Mono) at a new empty folder and
    /// loads the settings from there, so no test touches the real user's settings.
    /// </summary>
    public static class TestSettings
    {
        public static void UseEmptyFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "QuadaRo.AppList.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            SettingsHelper.Load();
        }
    }
}
