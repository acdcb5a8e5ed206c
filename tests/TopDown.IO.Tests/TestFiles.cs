/*
 * Gives each test its own empty folder under the system temp path, named with a fresh GUID so
 * concurrent tests never share files. Write stores text there and returns the file's full path.
 */
namespace TopDown.IO.Tests;

/// <summary>
/// A temporary folder per test; deleted on dispose.
/// </summary>
public sealed class TestFiles : IDisposable
{
    public TestFiles()
    {
        Folder = Path.Combine(Path.GetTempPath(), "topdown-io-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
    }

    public string Folder { get; }

    public string PathOf(string name) => Path.Combine(Folder, name);

    public string Write(string name, string text)
    {
        string path = PathOf(name);
        File.WriteAllText(path, text);
        return path;
    }

    public void Dispose()
    {
        // An IOException while deleting is swallowed so disposal cannot fail a test, which may
        // leave the folder behind.
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
