using System.IO;
using SingleComponentEditor.Model.Releaser.Preparers;

namespace SingleComponentEditor.Model.Releaser;

/// <summary>
/// Manages folder "Snapshots" in the parent folder.
/// </summary>
internal class SnapshotManager : ISnapshotManager
{
    private const string FolderName = "Snapshots";

    public SnapshotManager(string parentDir)
    {
        // Only the path is computed here; nothing exists on disk until CreateFolder runs.
        Folder = Path.Combine(parentDir, FolderName);
    }

    /// <summary>
    /// Full path to Snapshots folder.
    /// </summary>
    public string Folder { get; }

    /// <summary>
    /// Creates "Snapshots" folder if it doesn't exist.
    /// </summary>
    public void CreateFolder()
    {
        // Also creates missing parent folders, and does nothing if the folder already exists.
        Directory.CreateDirectory(Folder);
    }

    /// <summary>
    /// Deletes folder. Does not raise any exceptions including the case when the folder doesn't exist.
    /// </summary>
    public void DeleteFolder()
    {
        try
        {
            // Deletes recursively. Every exception is swallowed, so a locked file can leave the
            // folder partly deleted.
            Directory.Delete(Folder, true);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Removes all files from the 'Snapshots' folder.
    /// </summary>
    public void EmptyFolder()
    {
        // Only top-level files are removed and subfolders remain. A missing folder throws
        // DirectoryNotFoundException.
        var folder = new DirectoryInfo(Folder);
        foreach (FileInfo file in folder.EnumerateFiles())
        {
            file.Delete();
        }
    }

    /// <summary>
    /// Copies <code>sourcePath</code> file to the 'Snapshots' folder. Overwrites the target if it exists.
    /// </summary>
    /// <exception cref="FileNotFoundException"></exception>
    public string MakeSnapshot(string sourcePath)
    {
        // The snapshot name is the file name alone, so sources with the same name from different
        // folders overwrite each other.
        var fileName = Path.GetFileName(sourcePath);
        var snapshotPath = Path.Combine(Folder, fileName);

        // overwrite the destination file if copying the same content multiple times
        File.Copy(sourcePath, snapshotPath, true);

        return snapshotPath;
    }
}
