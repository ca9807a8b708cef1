/*
 * Tests releasing a model into the in-process VaultServer.Instance, linking a document to an
 * existing item revision, and loading a released component back. The vault is a shared singleton,
 * so the counts taken before each action serve as a baseline and the assertions check only the
 * differences. ModelWithFootprintAndDatasheet builds the common starting model. Validation
 * failures are read from TestFiles.Host.Errors.
 */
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
            // Adds a footprint choice for the RESC1608 model, so a release links a footprint as
            // well as the symbol.
            model.AddNewModelChoice("PCBLIB", "PCBLIB", "RESC1608", out _);
            var datasheet = Path.Combine(Path.GetDirectoryName(model.FilePath), "RES.pdf");
            File.WriteAllText(datasheet, "%PDF-1.4 resistor datasheet");
            // The datasheet is a small file written next to the document and registered with its
            // MD5 hash.
            model.AddDatasheet(datasheet, Utils.GetFileMD5Hash(datasheet));
            return model;
        }

        [Fact]
        public void SilentReleaseCreatesTheComponentItsModelsDatasheetAndLinks()
        {
            var model = ModelWithFootprintAndDatasheet();
            int items = Vault.Items.Count, revisions = Vault.Revisions.Count;

            // The host's errors form the failure message, so a refused release shows its reasons.
            Assert.True(model.Release(true, false, out _), string.Join("; ", TestFiles.Host.Errors));

            // Four new items and revisions: the component, its two models and the datasheet, as
            // the links checked below confirm.
            Assert.Equal(items + 4, Vault.Items.Count);
            Assert.Equal(revisions + 4, Vault.Revisions.Count);
            var component = Vault.Items.Single(i => i.HRID == "RES-10K-0603");
            var revision = Vault.LatestRevision(component.GUID);
            Assert.Equal("1", revision.RevisionId);
            // A first release has revision id "1", and its HRID is the item HRID with "-1"
            // appended.
            Assert.Equal("RES-10K-0603-1", revision.HRID);
            // Models hang off the component's revision through revision links, while the datasheet
            // hangs off the component item through an item link.
            var children = Vault.RevisionLinks.Where(l => VaultServer.Same(l.ParentItemRevisionGUID, revision.GUID))
                .Select(l => Vault.Revision(l.ChildItemRevisionGUID)).ToList();
            Assert.Equal(new[] { "PCC-00001-A", "SYM-00001-A" }, children.Select(r => r.HRID).OrderBy(h => h));
            var datasheet = Vault.ItemLinks.Where(l => VaultServer.Same(l.ParentItemGUID, component.GUID)).Select(l => Vault.Item(l.ChildItemGUID)).Single();
            Assert.Equal("DOC-001-A01-1", Vault.LatestRevision(datasheet.GUID).HRID);
            Assert.True(model.IsComponentReleased);
            // Saving after the release writes the new revision GUID into the document.
            Assert.Contains(revision.GUID, File.ReadAllText(model.FilePath));
        }
    
        /// <summary>
        /// HRIDs are sorted so the comparison does not depend on link order.
        /// </summary>
        private static string[] LinkedModels(string revisionGuid) =>
            Vault.RevisionLinks.Where(l => VaultServer.Same(l.ParentItemRevisionGUID, revisionGuid))
                .Select(l => Vault.Revision(l.ChildItemRevisionGUID).HRID).OrderBy(h => h).ToArray();

        [Fact]
        public void SecondReleaseAfterAChangeGivesTheNextRevisionAndKeepsTheUnchangedModels()
        {
            var model = ModelWithFootprintAndDatasheet();
            Assert.True(model.Release(true, false, out _), string.Join("; ", TestFiles.Host.Errors));
            // The baseline is taken after the first release, so only the second release is
            // counted.
            int items = Vault.Items.Count, revisions = Vault.Revisions.Count;

            model.Parameters.Single(p => p.Name == "Tolerance").Value = "5%";
            // The change is saved before releasing again.
            model.Save();
            Assert.True(model.Release(true, false, out _), string.Join("; ", TestFiles.Host.Errors));

            Assert.Equal(items, Vault.Items.Count);
            // One new revision and no new item: only the component gets revision "-2", and it
            // still links the unchanged model revisions.
            Assert.Equal(revisions + 1, Vault.Revisions.Count);
            var revision = Vault.LatestRevision(Vault.Items.Single(i => i.HRID == "RES-10K-0603").GUID);
            Assert.Equal("RES-10K-0603-2", revision.HRID);
            Assert.Equal("5%", revision.Parameters["Tolerance"]);
            Assert.Equal(new[] { "PCC-00001-A", "SYM-00001-A" }, LinkedModels(revision.GUID));
        }

        [Fact]
        public void ReleasedModelsGiveTheNamesTheirFilesHoldToTheComponentThatAppliesThem()
        {
            var model = ModelWithFootprintAndDatasheet();
            Assert.True(model.Release(true, false, out _), string.Join("; ", TestFiles.Host.Errors));
            var released = Vault.LatestRevision(Vault.Items.Single(i => i.HRID == "RES-10K-0603").GUID);

            var load = model.LoadComponentFromVaultAsync(Vault.GUID, released.ItemGUID, released.GUID);
            // Pump runs until the load task completes.
            TestFiles.Pump(() => load.IsCompleted);

            var names = new[] { "RESC1608", "Resistor" };
            Assert.Equal(names, model.ModelChoices.Select(m => m.Name).OrderBy(n => n));
            // Each model choice's name equals the comment of the vault revision it came from.
            Assert.Equal(names, model.ModelChoices.Select(m => Vault.Revision(m.SourceRevisionGUID).GetComment()).OrderBy(n => n));
        }
    
        [Fact]
        public void ReleasesThatValidationRefusesReportWhyAndCreateNothing()
        {
            var unnamed = ModelWithFootprintAndDatasheet();
            // A parameter with an empty name must make validation refuse the release.
            unnamed.NewParameter(string.Empty);
            var noLifecycle = TestFiles.OpenModel(WithoutLifecycle());
            int items = Vault.Items.Count, revisions = Vault.Revisions.Count;

            Assert.False(unnamed.Release(true, false, out _));
            Assert.False(noLifecycle.Release(true, false, out _));

            // The host collects exactly these two messages in this order, one per refused release,
            // and neither release creates any item or revision.
            Assert.Equal(new[] { "Component has a parameter without name specified.", "Component's lifecycle definition  is not found." }, TestFiles.Host.Errors);
            Assert.Equal(items, Vault.Items.Count);
            Assert.Equal(revisions, Vault.Revisions.Count);
            Assert.False(unnamed.IsComponentReleased || noLifecycle.IsComponentReleased);
        }

        /// <summary>
        /// Strips every occurrence of one GUID from a fresh copy of the sample; releasing the
        /// opened model then fails with the lifecycle error.
        /// </summary>
        private static string WithoutLifecycle()
        {
            var path = TestFiles.CopySample();
            File.WriteAllText(path, File.ReadAllText(path).Replace("{5EED0001-0000-4000-8000-000000000001}", string.Empty));
            return path;
        }
    
        /// <summary>
        /// Pipe-separated key=value pairs naming the vault, folder and item; the tests prepend
        /// RunSilent and may append a RevisionGUID.
        /// </summary>
        private const string Seeded = "VaultGUID={5EED0000-0000-4000-8000-00000000CAFE}|FolderGUID={5EED0004-0000-4000-8000-000000000001}|ItemGUID={A1000000-0000-0000-0000-000000000100}";

        [Fact]
        public void LinkToVaultLinksTheDocumentToTheGivenItemRevision()
        {
            var model = TestFiles.OpenModel();

            model.LinkToVault("RunSilent=True|" + Seeded + "|RevisionGUID={A1000000-0000-0000-0000-000000000101}");
            // Saving is needed for the link attributes to appear in the file.
            model.Save();

            var saved = File.ReadAllText(model.FilePath);
            Assert.Contains("GUID=\"{A1000000-0000-0000-0000-000000000100}\" ItemHRID=\"RES-10K-0603\" RevisionGUID=\"{A1000000-0000-0000-0000-000000000101}\"", saved);
            Assert.True(model.IsComponentReleased);
        }

        [Fact]
        public void LinkToVaultWithoutARevisionChangesNothing()
        {
            var model = TestFiles.OpenModel();

            // Without a RevisionGUID nothing is linked and the document is not even marked
            // modified.
            model.LinkToVault("RunSilent=True|" + Seeded);

            Assert.False(model.IsComponentReleased);
            Assert.False(((IServerDocument)model.CmpLibDoc).GetModified());
        }
    
        [Fact]
        public void LoadComponentFromVaultBringsTheReleasedParametersAndModels()
        {
            var model = TestFiles.OpenModel();

            var load = model.LoadComponentFromVaultAsync("{5EED0000-0000-4000-8000-00000000CAFE}", "{A1000000-0000-0000-0000-000000000100}", "{A1000000-0000-0000-0000-000000000101}");
            // The load is asynchronous, so it is pumped until done before its result and the model
            // are read.
            TestFiles.Pump(() => load.IsCompleted);

            Assert.Equal("CMP-0100-1", load.Result.GetHRID());
            Assert.Equal("RC0603FR-0710KL", model.Parameters.Single(p => p.Name == "Manufacturer Part Number").Value);
            Assert.Equal("RES 10k 1% 0603", model.DescriptionParameter.Value);
            Assert.Equal(new[] { "{A1000000-0000-0000-0000-000000000201}", "{A1000000-0000-0000-0000-000000000301}" },
                model.ModelChoices.Select(m => m.SourceRevisionGUID).OrderBy(g => g));
            // The SCHLIB choice's AltPath must point at a downloaded file that holds the RES
            // component.
            Assert.Contains("<Component LibReference=\"RES\"", File.ReadAllText(model.ModelChoices.Single(m => m.ModelKind == "SCHLIB").AltPath));
        }
    }
}
