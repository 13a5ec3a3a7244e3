// A stand-in for the Windows registry, which these machines lack: only the members GameFinder calls.
// HKEY_CURRENT_USER is the folder ~/.registry/HKEY_CURRENT_USER; a key is a folder below it, each
// step of its path a folder, and a string value is a file that holds its text.
namespace Microsoft.Win32;

internal static class Registry
{
    public static RegistryKey CurrentUser =>
        new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".registry", "HKEY_CURRENT_USER"));
}

internal sealed class RegistryKey(string folder) : IDisposable
{
    /// <summary>The key below this one, or null when there is no such key.</summary>
    public RegistryKey? OpenSubKey(string name)
    {
        string sub = Path.Combine([folder, .. name.Split('\\')]);
        return Directory.Exists(sub) ? new RegistryKey(sub) : null;
    }

    /// <summary>The value's text, or null when there is no such value.</summary>
    public object? GetValue(string name)
    {
        string file = Path.Combine(folder, name);
        // Unlike the registry, this cuts trailing line ends from the text.
        return File.Exists(file) ? File.ReadAllText(file).TrimEnd('\r', '\n') : null;
    }

    public void Dispose() { }
}
