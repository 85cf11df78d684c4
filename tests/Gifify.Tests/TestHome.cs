using System.Runtime.CompilerServices;

namespace Gifify.Tests;

// Documents (HOME/Documents on this machine; GetFolderPath gives "" while it does not exist) points at a fresh folder before the program's settings are first read.
internal static class TestHome
{
    /// <summary>
    /// This runs when the test assembly loads, before any fixture or test, so no setting is read
    /// from the real home.
    /// </summary>
    [ModuleInitializer]
    internal static void Init()
    {
        var home = Path.Combine(Path.GetTempPath(), "gifify-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
    }
}
