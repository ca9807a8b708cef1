/*
 * Manages a snapshot folder and makes snapshots of source paths as path strings.
 */
namespace SingleComponentEditor.Model.Releaser;

internal interface ISnapshotManager
{
    string Folder { get; }
    void CreateFolder();
    void DeleteFolder();
    void EmptyFolder();
    string MakeSnapshot(string sourcePath);
}
