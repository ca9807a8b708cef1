using System;
using System.IO;
using System.Linq;
using DXP;
using SingleComponentEditor.Model;
using Xunit;

namespace SingleComponentEditor.Tests
{
    public class ReleaseTests
    {
        private static VaultServer Vault => VaultServer.Instance;

        private static ComponentModel ModelWithFootprintAndDatasheet()
        {
            var model = TestFiles.OpenModel();
            model.AddNewModelChoice("PCBLIB", "PCBLIB", "RESC1608", out _);
            var datasheet = Path.Combine(Path.GetDirectoryName(model.FilePath), "RES.pdf");
            File.WriteAllText(datasheet, "%PDF-1.4 resistor datasheet");
            model.AddDatasheet(datasheet, Utils.GetFileMD5Hash(datasheet));
            return model;
        }

        [Fact]
        public void SilentReleaseCreatesTheComponentItsModelsDatasheetAndLinks()
        {
            var model = ModelWithFootprintAndDatasheet();
            int items = Vault.Items.Count, revisions = Vault.Revisions.Count;

            Assert.True(model.Release(true, false, out _), string.Join("; ", TestFiles.Host.Errors));

            Assert.Equal(items + 4, Vault.Items.Count);
            Assert.Equal(revisions + 4, Vault.Revisions.Count);
            var component = Vault.Items.Single(i => i.HRID == "RES-10K-0603");
            var revision = Vault.LatestRevision(component.GUID);
            Assert.Equal("1", revision.RevisionId);
            Assert.Equal("RES-10K-0603-1", revision.HRID);
            var children = Vault.RevisionLinks.Where(l => VaultServer.Same(l.ParentItemRevisionGUID, revision.GUID))
                .Select(l => Vault.Revision(l.ChildItemRevisionGUID)).ToList();
            Assert.Equal(new[] { "PCC-00001-A", "SYM-00001-A" }, children.Select(r => r.HRID).OrderBy(h => h));
            var datasheet = Vault.ItemLinks.Where(l => VaultServer.Same(l.ParentItemGUID, component.GUID)).Select(l => Vault.Item(l.ChildItemGUID)).Single();
            Assert.Equal("DOC-001-A01-1", Vault.LatestRevision(datasheet.GUID).HRID);
            Assert.True(model.IsComponentReleased);
            Assert.Contains(revision.GUID, File.ReadAllText(model.FilePath));
        }
    
        private static string[] LinkedModels(string revisionGuid) =>
            Vault.RevisionLinks.Where(l => VaultServer.Same(l.ParentItemRevisionGUID, revisionGuid))
                .Select(l => Vault.Revision(l.ChildItemRevisionGUID).HRID).OrderBy(h => h).ToArray();

        [Fact]
        public void SecondReleaseAfterAChangeGivesTheNextRevisionAndKeepsTheUnchangedModels()
        {
            var model = ModelWithFootprintAndDatasheet();
            Assert.True(model.Release(true, false, out _), string.Join("; ", TestFiles.Host.Errors));
            int items = Vault.Items.Count, revisions = Vault.Revisions.Count;

            model.Parameters.Single(p => p.Name == "Tolerance").Value = "5%";
            model.Save();
            Assert.True(model.Release(true, false, out _), string.Join("; ", TestFiles.Host.Errors));

            Assert.Equal(items, Vault.Items.Count);
            Assert.Equal(revisions + 1, Vault.Revisions.Count);
            var revision = Vault.LatestRevision(Vault.Items.Single(i => i.HRID == "RES-10K-0603").GUID);
            Assert.Equal("RES-10K-0603-2", revision.HRID);
            Assert.Equal("5%", revision.Parameters["Tolerance"]);
            Assert.Equal(new[] { "PCC-00001-A", "SYM-00001-A" }, LinkedModels(revision.GUID));
        }
    }
}
