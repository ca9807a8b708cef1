/*
 * Tests for the editor's parameter view models, its component-type tree, vault folder picking and
 * pin-selection sharing. Most tests open their own model with TestFiles.OpenModel, set flags or a
 * value on one ParameterModel, and wrap it in a ParameterViewModel with a fresh Messenger. They
 * then check the view model's properties, the messages it sends, or what a saved and reopened
 * document holds. The pin tests open no document and drive ModelEditorSelectionManager and
 * PinMapAsString directly.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.XtraEditors.DXErrorProvider;
using DXP;
using ParamType = DXP.EDMS.ParamType;
using ComponentLib;
using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.Services;
using SCH;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Model;
using SingleComponentEditor.Model.Parameters;
using SingleComponentEditor.ViewModel;
using SingleComponentEditor.ViewModel.Messages;
using SingleComponentEditor.ViewModel.ModelEditor;
using Xunit;

namespace SingleComponentEditor.Tests
{
    // The editor's view model rules that run without WPF, on the model the start creates.
    public class EditorViewModelTests
    {
        /// <summary>
        /// First throws when no parameter has that name, so a test stops at once if the sample
        /// lacks it.
        /// </summary>
        private static ParameterModel Parameter(ComponentModel model, string name) => model.Parameters.First(p => p.Name == name);

        /// <summary>
        /// Returns null when the reopened document has no parameter of that name.
        /// </summary>
        private static string SavedValue(ComponentModel model, string name)
        {
            // Saving first makes edits made through a view model reach the file that is reopened
            // below.
            model.Save();
            var parameters = new LibraryComponent(TestFiles.Reopen(model.CmpLibDoc)).Component.Parameters();
            // The parameter list is walked by index with IParameterListHelper.Get over its Count()
            // entries, matching on the stored name.
            return Enumerable.Range(0, parameters.Count()).Select(i => IParameterListHelper.Get(parameters, i))
                .FirstOrDefault(p => p.GetName() == name)?.GetValue();
        }

        private static string Error(ParameterViewModel parameter)
        {
            // A fresh ErrorInfo keeps errors from earlier calls out of the result; ErrorText stays
            // null when the view model reports no error, as the plain Tolerance case asserts.
            var info = new ErrorInfo();
            parameter.GetPropertyError(nameof(parameter.Value), info);
            return info.ErrorText;
        }

        [Fact]
        public void EditingTheCommentWritesTheDocumentAndTellsTheEditorTheNameChanged()
        {
            var model = TestFiles.OpenModel();
            var messenger = new Messenger();
            var changed = new List<string>();
            // The handler is registered on this test's own messenger, so only messages from the
            // comment view model below are collected.
            messenger.Register<ParameterChangedMessage>(this, m => changed.Add(m.ParameterName));
            var comment = new ParameterViewModel(messenger, Parameter(model, "Comment"));

            // The input has leading and trailing spaces, but the saved value must be "22k", so the
            // setter trims before writing; exactly one ParameterChangedMessage naming "Comment"
            // must be sent.
            comment.Value = "  22k ";

            Assert.Equal(new[] { "Comment" }, changed);
            Assert.Equal("22k", SavedValue(model, "Comment"));
        }

        [Fact]
        public void ATypedValueIsStoredAsItsRealValueAndAWrongOneIsRefused()
        {
            var model = TestFiles.OpenModel();
            var value = Parameter(model, "Value");
            // With the type set to Resistance, "4.7k" is parsed to 4700 in RealValue, which is
            // compared to six decimal places.
            value.Type = ParamType.Resistance;
            var viewModel = new ParameterViewModel(new Messenger(), value);

            viewModel.Value = "4.7k";
            Assert.Equal(4700, value.RealValue, 6);
            // The displayed text is kept so the refused input below can be shown to leave it
            // unchanged.
            var shown = viewModel.Value;

            viewModel.Value = "much";

            Assert.Equal(shown, viewModel.Value);
            // Single throws unless the host holds exactly one error, so the refusal must be
            // reported once.
            Assert.Contains("\"much\" is not a valid value for Resistance", TestFiles.Host.Errors.Single());
        }

        [Fact]
        public void ValidationFlagsEmptyRequiredAndUnparsableTypedValues()
        {
            var model = TestFiles.OpenModel();
            var package = Parameter(model, "Package");
            package.IsRequired = true;
            var required = new ParameterViewModel(new Messenger(), package);
            package.Parameter.SetValue(" ");
            var value = Parameter(model, "Value");
            value.Type = ParamType.Capacitance;
            // "ten" cannot be parsed as a capacitance, which gives the "Invalid Value" error.
            value.Parameter.SetValue("ten");
            var typed = new ParameterViewModel(new Messenger(), value);
            // Tolerance has no flags changed here, so it must report no error.
            var plain = new ParameterViewModel(new Messenger(), Parameter(model, "Tolerance"));

            Assert.Equal("Required value", Error(required));
            Assert.Equal("Invalid Value", Error(typed));
            Assert.Null(Error(plain));
        }

        [Fact]
        public void TemplateAndReadOnlyParametersAreMarkedAndCannotBeRemovedOrEdited()
        {
            var model = TestFiles.OpenModel();
            var fromTemplate = Parameter(model, "Package");
            fromTemplate.IsFromTemplate = true;
            var readOnly = Parameter(model, "Tolerance");
            readOnly.IsReadOnly = true;
            // Required together with read-only decides the icon below: the Required icon wins over
            // any read-only marking, and IsPredefined stays false because it follows
            // IsFromTemplate, not IsReadOnly.
            readOnly.IsRequired = true;

            var template = new ParameterViewModel(new Messenger(), fromTemplate);
            var locked = new ParameterViewModel(new Messenger(), readOnly);
            var regular = new ParameterViewModel(new Messenger(), Parameter(model, "Value"));

            Assert.Equal((ParameterIconKind.Template, true, false), (template.IconKind, template.IsPredefined, template.IsReadOnly));
            Assert.Equal((ParameterIconKind.Required, false, true), (locked.IconKind, locked.IsPredefined, locked.IsReadOnly));
            Assert.Equal((ParameterIconKind.Regular, false, false), (regular.IconKind, regular.IsPredefined, regular.IsReadOnly));
        }

        [Fact]
        public void ComponentTypesOfTheVaultFormATreeInWhichTheComponentsTypeIsFound()
        {
            var model = TestFiles.OpenModel();
            // The model's vault must be connected before its component types are read.
            Assert.True(VaultManager.IsConnected(model.VaultGuid));

            // As ComponentViewModel.ReloadTemplatesAndComponentTypes builds it and its ComponentType getter reads it.
            var tree = TreeItemViewModelFactory.GenerateTree<IULB_Tag, ComponentTypeViewModel>(model.GetComponentTypes().OrderBy(x => x.GetHRID()),
                x => x.GetGUID(), x => x.GetParentTagGUID(), (x, children) => new ComponentTypeViewModel(x, children)).ToList();
            // This is the GUID of the type that the tree names Ceramic.
            model.ComponentTypeGuid = "{5EED0003-0000-4000-8000-000000000003}";
            // The children selector makes the search descend into nested types; Ceramic is not a
            // root yet is found.
            var found = tree.FirstOrDefault(x => x.Children?.Cast<ComponentTypeViewModel>(), t => t.Guid == model.ComponentTypeGuid);

            // Sorting by HRID before building puts Capacitors before Resistors among the roots.
            Assert.Equal(new[] { "Capacitors", "Resistors" }, tree.Select(t => t.Name));
            Assert.Equal(new[] { "Ceramic" }, tree[0].Children.Cast<ComponentTypeViewModel>().Select(t => t.Name));
            Assert.Equal("Ceramic", found?.Name);
        }

        [Fact]
        public void AFolderPickedInTheVaultBecomesTheComponentsFolderWithItsTemplate()
        {
            var model = TestFiles.OpenModel();
            // The stub's folder selection is static and shared by all tests, so the finally block
            // clears it again even when an assertion fails.
            EDesignDataStub.FolderSelection = "{5EED0004-0000-4000-8000-000000000002}";
            try
            {
                // As ComponentViewModel.ChooseComponentFolder does with the start's dialogs service.
                var result = new DialogsService().PickVaultFolder(model.Vault);
                model.SetFolder(result.Folder);

                // ApplyTemplateFromFolder must report success here; its effect is checked only
                // after saving and reopening.
                Assert.True(model.ApplyTemplateFromFolder(result.Folder));
            }
            finally
            {
                EDesignDataStub.FolderSelection = null;
            }

            model.Save();
            var reopened = new LibraryComponent(TestFiles.Reopen(model.CmpLibDoc));
            Assert.Equal("{5EED0004-0000-4000-8000-000000000002}", reopened.VaultFolderGuid);
            // Splitting on either slash and dropping empty parts lets the path compare equal
            // whichever separators or leading and trailing slashes are stored.
            Assert.Equal(new[] { "Components", "Resistors" }, reopened.VaultFolderPath.Split(new[] { '\\', '/' }, System.StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal("{5EED0005-0000-4000-8000-000000000002}", reopened.TemplateRevisionGuid);
            // A new ComponentModel rebuilt from the reopened file shows that Power's template and
            // read-only flags come from the saved document, not from the model in memory.
            var power = new ComponentModel(reopened, System.Windows.Threading.Dispatcher.CurrentDispatcher, new DialogsService()).Parameters.Single(p => p.Name == "Power");
            Assert.True(power.IsFromTemplate && power.IsReadOnly);
            Assert.Equal("0.1W", power.Value);
            // With the selection cleared, a second pick must report that nothing was picked.
            Assert.False(new DialogsService().PickVaultFolder(model.Vault).IsPicked);
        }

        /// <summary>
        /// Each notification is recorded in call order, so the assertions check both the strings
        /// and their sequence.
        /// </summary>
        private class Listener : IModelEditorSelectionListener
        {
            public readonly List<string> Selections = new List<string>();
            public void PinSelectionChanged(string argNewSelectedPins) => Selections.Add(argNewSelectedPins);
        }

        [Fact]
        public void APinSelectionReachesTheOtherModelsTranslatedThroughTheirPinMaps()
        {
            // A symbol listens directly, a footprint through its pin-to-pad map, as ModelEditorViewModel joins them.
            var manager = new ModelEditorSelectionManager();
            var symbol = new Listener();
            var footprint = new Listener();
            // The converter wraps the same manager; the lambda supplies the map that sends pin 1
            // to pad A1 and pin 2 to pads B1 and B2.
            IModelEditorSelectionManager footprintSide = new PinToPadSelectionConverter(manager, () => "(1:A1),(2:B1,B2)");
            manager.RegisterSelectionListener(symbol, "SYM");
            footprintSide.RegisterSelectionListener(footprint, "PCB");

            // Trace: the symbol selects pin 2 and the footprint receives "B1,B2"; the footprint
            // selects A1 and the symbol receives "1"; clearing sends "" to both. Neither listener
            // gets back its own selection.
            manager.NotifyPinSelectionChanged("2", "SYM");
            footprintSide.NotifyPinSelectionChanged("A1", "PCB");
            manager.ClearPinSelection();

            Assert.Equal(new[] { "B1,B2", "" }, footprint.Selections);
            Assert.Equal(new[] { "1", "" }, symbol.Selections);
        }

        [Fact]
        public void PinMapsTranslateOnlyMappedNumbersAndKeepUnmappedOnes()
        {
            // Entries are bracketed pin:pads pairs with spaces after the commas, which the parser
            // must tolerate.
            const string map = "(1:A1), (2:B1,B2), (3:C1)";

            // Input order would give C1,B1,B2, but the asserted result lists B1,B2 first.
            Assert.Equal("B1,B2,C1", PinMapAsString.PinsToPads(map, "3, 2"));
            // A single pad of a multi-pad pin still maps back to that pin.
            Assert.Equal("2", PinMapAsString.PadsToPins(map, "B2"));
            // A pin missing from the map passes through unchanged instead of being dropped.
            Assert.Equal("9", PinMapAsString.PinsToPads(map, "9"));
            Assert.Equal(string.Empty, PinMapAsString.PadsToPins(map, ""));
        }
    }
}
