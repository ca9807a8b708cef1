/*
 * Tests for ComponentModel, each starting from a fresh copy of the sample component library
 * document that TestFiles opens. A test changes the model through its public methods or through
 * view models, and most then call SaveAndReopen, which saves and builds a new ComponentModel from
 * the written file, so the assertions check what was persisted and not the in-memory state. Some
 * tests also check model, datasheet or unused files in the document's folder. Tests share static
 * state: Messenger.Default, TestFiles.Host.Errors, and the ComponentTypeTemplates pairs, which two
 * tests clear and refill.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ComponentLib;
using DXP;
using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.Interfaces;
using SingleComponentEditor.Model;
using SingleComponentEditor.Model.ModelChoices;
using DevExpress.Mvvm;
using SingleComponentEditor.ViewModel;
using SingleComponentEditor.ViewModel.ModelEditor;
using Xunit;

namespace SingleComponentEditor.Tests
{
    public class ComponentModelTests
    {
        /// <summary>
        /// These GUIDs must name a folder, template revision, component type and symbol revision
        /// that exist in the vault the sample model uses, since Folder and AddModelFromVault look
        /// them up there.
        /// </summary>
        private const string ResistorsFolderGuid = "{5EED0004-0000-4000-8000-000000000002}";
        private const string ResistorTemplateRevisionGuid = "{5EED0005-0000-4000-8000-000000000002}";
        private const string ResistorTypeGuid = "{5EED0003-0000-4000-8000-000000000001}";
        private const string SymbolRevisionGuid = "{A1000000-0000-0000-0000-000000000201}";

        // Saves the model and opens its document again from the file, as a later session of the host would.
        private static ComponentModel SaveAndReopen(ComponentModel model)
        {
            model.Save();
            return new ComponentModel(new LibraryComponent(TestFiles.Reopen(model.CmpLibDoc)), System.Windows.Threading.Dispatcher.CurrentDispatcher, new Infrastructure.Services.DialogsService());
        }

        /// <summary>
        /// Gives null when no parameter has exactly that name (string == is case-sensitive), which
        /// is what the rename and removal tests check with Assert.Null.
        /// </summary>
        private static string Value(ComponentModel model, string name) => model.Parameters.FirstOrDefault(p => p.Name == name)?.Value;

        /// <summary>
        /// Builds the VaultFolder that SetFolder and ApplyTemplateFromFolder take, from the folder
        /// found by GUID in the model's vault, with its human-readable ID as the path.
        /// </summary>
        private static VaultFolder Folder(ComponentModel model, string guid)
        {
            var folder = model.Vault.FolderByGUID(guid);
            return new VaultFolder { UlbFolder = folder, Path = folder.GetHRID() };
        }

        [Fact]
        public void NameAndDescriptionAreTheCommentAndDescriptionParameters()
        {
            var model = TestFiles.OpenModel();

            model.CommentParameter.Value = "22k";
            model.DescriptionParameter.Value = "Resistor 22k 1% 0603";
            // The tab text is updated explicitly here, and the document's display name is checked
            // before any save.
            model.UpdateTabText(model.CommentParameter.Value);
            Assert.Equal("22k", ((ServerDocument)model.CmpLibDoc).DisplayName);

            var reopened = SaveAndReopen(model);
            Assert.Equal("22k", reopened.CommentParameter.Value);
            Assert.Equal("Resistor 22k 1% 0603", reopened.DescriptionParameter.Value);
        }

        [Fact]
        public void ParametersAreAddedRenamedAndRemoved()
        {
            var model = TestFiles.OpenModel();

            model.NewParameter("Power").Value = "0.1W";
            // The rename goes through the Name setter of a ParameterViewModel wrapped around the
            // existing parameter. After reopening, "Accuracy" is expected to hold "1%", so the
            // value must stay with the renamed parameter.
            new ParameterViewModel(Messenger.Default, model.Parameters.First(p => p.Name == "Tolerance")).Name = "Accuracy";
            model.RemoveParameter("Package");

            var reopened = SaveAndReopen(model);
            Assert.Equal("0.1W", Value(reopened, "Power"));
            Assert.Equal("1%", Value(reopened, "Accuracy"));
            Assert.Null(Value(reopened, "Tolerance"));
            Assert.Null(Value(reopened, "Package"));
        }

        [Fact]
        public void AnEmptyOrTakenParameterNameIsRefused()
        {
            var model = TestFiles.OpenModel();
            var tolerance = new ParameterViewModel(Messenger.Default, model.Parameters.First(p => p.Name == "Tolerance"));

            // Both names are expected to be refused. Tolerance keeps its name, and Host.Errors
            // must hold exactly these two messages in order. Because the whole list is compared,
            // it must contain only this test's errors.
            tolerance.Name = "";
            tolerance.Name = "comment";

            Assert.Equal("Tolerance", tolerance.Name);
            Assert.Equal(new[] { "Parameter name cannot be empty.", "Parameter with name \"comment\" already exist." }, TestFiles.Host.Errors);
        }

        [Fact]
        public void ClearingParametersKeepsTheTemplatesAndReadOnlyOnes()
        {
            var model = TestFiles.OpenModel();
            var folder = Folder(model, ResistorsFolderGuid);
            model.SetFolder(folder);
            // The folder is both set and used as the template source, and "Mine" is added as the
            // model's own parameter before the clear.
            model.ApplyTemplateFromFolder(folder);
            model.NewParameter("Mine");

            model.ClearParameters();

            // The names are sorted so the assertion does not depend on the parameter order. Only
            // Power, Tolerance and Value may survive the clear and the reload; "Mine" and the
            // sample's own parameters must be gone.
            var names = SaveAndReopen(model).Parameters.Select(p => p.Name).OrderBy(n => n);
            Assert.Equal(new[] { "Power", "Tolerance", "Value" }, names);
        }

        [Fact]
        public void NewSymbolFootprintAndSimulationModelFilesHoldTheComponent()
        {
            var model = TestFiles.OpenModel();

            model.AddNewModelChoice("SCHLIB", "SCHLIB", "R_Symbol", out var symbol);
            model.AddNewModelChoice("PCBLIB", "PCBLIB", "R_0603", out var footprint);
            // The simulation model uses kind "SIM" with "SimModel" as its second argument, while
            // the symbol and footprint repeat their kind.
            model.AddNewModelChoice("SIM", "SimModel", "R_Sim", out var simulation);

            var reopened = SaveAndReopen(model);
            // For each added model, its file must exist in the document's own folder, and the
            // reopened choice with the same kind and path must keep the name it was given.
            foreach (var (kind, name, added) in new[] { ("SCHLIB", "R_Symbol", symbol), ("PCBLIB", "R_0603", footprint), ("SIM", "R_Sim", simulation) })
            {
                Assert.Equal(Path.GetDirectoryName(model.FilePath), Path.GetDirectoryName(added.AltPath));
                Assert.True(File.Exists(added.AltPath));
                var choice = reopened.ModelChoices.Single(mc => mc.ModelKind == kind && mc.AltPath == added.AltPath);
                Assert.Equal(name, choice.Name);
            }
        }

        [Fact]
        public void RenamingAVaultModelWritesNameAndDescriptionIntoItsDownloadedFile()
        {
            var model = TestFiles.OpenModel();
            var symbol = model.AddModelFromVault("SCHLIB", model.VaultGuid, SymbolRevisionGuid);
            Assert.True(symbol.TryToDownloadFromVault(out _));

            // RenameModelViewModel only carries the new values here. The test copies them onto the
            // model choice and then reads the downloaded file's text for the LibReference and
            // Description attributes.
            var rename = new RenameModelViewModel(symbol) { Name = "RES2", Description = "Two-pin resistor" };
            symbol.Name = rename.Name;
            symbol.Description = rename.Description;

            var file = File.ReadAllText(symbol.AltPath);
            Assert.StartsWith(Path.GetDirectoryName(model.FilePath), symbol.AltPath);
            Assert.Contains("LibReference=\"RES2\"", file);
            Assert.Contains("Description=\"Two-pin resistor\"", file);
        }

        [Fact]
        public void AModelFromAnotherVaultIsDownloadedAndKeepsItsSourceRevision()
        {
            var path = TestFiles.CopySample();
            // Replaces the sample's ComponentSet vault GUID with another value, so the document's
            // vault differs from VaultServer.Instance.GUID. The model is then expected to download
            // the symbol into a file and keep the source revision GUID.
            File.WriteAllText(path, File.ReadAllText(path).Replace("ComponentSet VaultGUID=\"{5EED0000-0000-4000-8000-00000000CAFE}\"", "ComponentSet VaultGUID=\"{OTHER}\""));
            var model = TestFiles.OpenModel(path);

            var symbol = model.AddModelFromVault("SCHLIB", VaultServer.Instance.GUID, SymbolRevisionGuid);

            Assert.True(File.Exists(symbol.AltPath));
            Assert.Equal(SymbolRevisionGuid, symbol.Revision?.GetGUID());
        }

        [Fact]
        public void DefaultFootprintIsSetAndAModelIsRemoved()
        {
            var model = TestFiles.OpenModel();
            model.AddNewModelChoice("PCBLIB", "PCBLIB", "First", out var first);
            model.AddNewModelChoice("PCBLIB", "PCBLIB", "Second", out var second);
            // The first footprint added is expected to become the system model. After the second
            // is made default and the first is removed, the one left must still be the system
            // model after reload.
            Assert.True(first.IsSystemModel);

            model.SetDefaultModelChoice(second);
            model.RemoveModelChoice(first);

            var left = SaveAndReopen(model).ModelChoices.Single(mc => mc.ModelKind == "PCBLIB");
            Assert.Equal(second.AltPath, left.AltPath);
            Assert.True(left.IsSystemModel);
        }

        [Fact]
        public void RemovingTheSymbolDropsItsRequiredModelAndSaveDeletesItsFile()
        {
            var model = TestFiles.OpenModel();
            // The sample holds exactly one SCHLIB choice (Single throws otherwise). After removing
            // it, the reopened model is expected to have no model choices at all, and the saved
            // document must have no SCHLIB entry.
            var symbol = model.ModelChoices.Single(mc => mc.ModelKind == "SCHLIB");
            var file = symbol.AltPath;

            model.RemoveModelChoice(symbol);

            var reopened = SaveAndReopen(model);
            Assert.False(File.Exists(file));
            Assert.Empty(reopened.ModelChoices);
            Assert.DoesNotContain("Kind=\"SCHLIB\"", File.ReadAllText(model.FilePath));
        }

        [Fact]
        public void DatasheetIsAddedFromAFileAndRemoved()
        {
            var model = TestFiles.OpenModel();
            var file = Path.Combine(TestFiles.DataDir, "datasheets", "LM358DR.pdf");

            // The hash passed in is the file's MD5. After reload the datasheet must keep the file
            // name and that same hash. Removing it and saving again must leave none.
            var datasheet = model.AddDatasheet(file, Utils.GetFileMD5Hash(file));
            var reopened = SaveAndReopen(model);
            var kept = reopened.Datasheets.Single();
            Assert.Equal("LM358DR.pdf", kept.FileName);
            Assert.Equal(Utils.GetFileMD5Hash(file), kept.Hash);

            reopened.RemoveDatasheet(kept);
            Assert.Empty(SaveAndReopen(reopened).Datasheets);
        }

        [Fact]
        public void TemplateFollowsTheComponentType()
        {
            var model = TestFiles.OpenModel();
            // Clears the shared type-to-template pairs and maps only the resistor type to the
            // resistor template revision, so SetTemplateFromComponentType has exactly one pair to
            // find. The pairs stay changed after this test.
            ComponentTypeTemplates.Pairs.Items.Clear();
            ComponentTypeTemplates.Pairs.Add(new ComponentTypeComponentTemplatePair { ComponentTypeGUID = ResistorTypeGuid, ComponentTemplateRevisionGUID = ResistorTemplateRevisionGuid });

            model.ComponentTypeGuid = ResistorTypeGuid;
            model.SetTemplateFromComponentType();

            var reopened = SaveAndReopen(model);
            Assert.Equal(ResistorTypeGuid, reopened.ComponentTypeGuid);
            Assert.Equal(ResistorTemplateRevisionGuid, reopened.TemplateRevisionGuid);
            Assert.True(reopened.HasTemplate);
        }

        [Fact]
        public void AFolderWithoutATemplateOrATypeWithoutOneLeavesNoTemplate()
        {
            var model = TestFiles.OpenModel();
            model.TemplateRevisionGuid = ResistorTemplateRevisionGuid;
            ComponentTypeTemplates.Pairs.Items.Clear();

            // A folder without a template is expected to return false and keep the template
            // revision already set. Then a type that has no pair is set, and after reload there
            // must be no template and no template or read-only parameters.
            Assert.False(model.ApplyTemplateFromFolder(Folder(model, "{5EED0004-0000-4000-8000-000000000001}")));
            Assert.Equal(ResistorTemplateRevisionGuid, model.TemplateRevisionGuid);
            model.ComponentTypeGuid = "{5EED0003-0000-4000-8000-000000000002}";
            model.SetTemplateFromComponentType();

            var reopened = SaveAndReopen(model);
            Assert.False(reopened.HasTemplate);
            Assert.DoesNotContain(reopened.Parameters, p => p.IsFromTemplate || p.IsReadOnly);
        }

        [Fact]
        public void RemovingOneOfTwoDatasheetsKeepsTheOther()
        {
            var model = TestFiles.OpenModel();
            var first = Path.Combine(TestFiles.DataDir, "datasheets", "LM358DR.pdf");
            var second = Path.Combine(Path.GetDirectoryName(model.FilePath), "Resistor.pdf");
            // The second file is a byte copy of the first under another name, so both datasheets
            // have the same MD5 hash. The model must still remove only the entry passed to
            // RemoveDatasheet, leaving Resistor.pdf.
            File.Copy(first, second);
            var removed = model.AddDatasheet(first, Utils.GetFileMD5Hash(first));
            model.AddDatasheet(second, Utils.GetFileMD5Hash(second));

            model.RemoveDatasheet(removed);

            Assert.Equal("Resistor.pdf", SaveAndReopen(model).Datasheets.Single().FileName);
        }

        [Fact]
        public void SaveWritesTheDocumentAndDeletesModelFilesThatNoChoiceUses()
        {
            var model = TestFiles.OpenModel();
            var dir = Path.GetDirectoryName(model.FilePath);
            var unused = Path.Combine(dir, "Unused.PcbLib");
            // Unused.PcbLib sits in the document's folder but no model choice refers to it. Save
            // is expected to delete it while keeping Resistor.SchLib and writing the new comment
            // value into the document.
            File.WriteAllText(unused, "<PcbLib />");
            model.CommentParameter.Value = "47k";

            model.Save();

            Assert.False(File.Exists(unused));
            Assert.True(File.Exists(Path.Combine(dir, "Resistor.SchLib")));
            Assert.Contains("47k", File.ReadAllText(model.FilePath));
        }
    }
}
