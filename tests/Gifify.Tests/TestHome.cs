using System.Runtime.CompilerServices;

namespace Gifify.Tests;

// Documents (HOME on this machine) points at a fresh folder before the program's settings are first read.
internal static class TestHome
{
    [ModuleInitializer]
    internal static void Init()
    {
        var home = Path.Combine(Path.GetTempPath(), "gifify-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(home);
        Environment.SetEnvironmentVariable("HOME", home);
    }
}
