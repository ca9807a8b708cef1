/*
 * Tests the supply-chain features of ComponentModel: populating from a part search, listing and
 * applying import choices, managing and ranking part choices, and releasing part choices to the
 * vault. Part details come from model.SupplyChainProvider by numeric part id. Saved state is
 * checked by saving and reading the ComponentSet element of the written XML. Asynchronous work is
 * driven through Run, which pumps until a task completes and then rethrows any failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Altium.Edp.SupplyChain.Contracts.Dto;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Infrastructure.PartsProvider;
using SingleComponentEditor.Model;
using SingleComponentEditor.Model.PartSearch;
using SingleComponentEditor.ViewModel;
using SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog;
using SCH;
using Xunit;

namespace SingleComponentEditor.Tests
{
    public class SupplyChainTests
    {
        private static T Run<T>(Task<T> task)
        {
            // Pumping keeps work that continues on the test thread moving while the task is
            // awaited.
            TestFiles.Pump(() => task.IsCompleted);
            // GetAwaiter().GetResult() rethrows the task's own exception instead of an
            // AggregateException, which lets Assert.Throws<Exception> match the exact type in the
            // unknown-part test.
            return task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// The plain task is wrapped in a continuation that rethrows its fault and returns 0, so
        /// the generic overload can pump it and surface the error.
        /// </summary>
        private static void Run(Task task) => Run(task.ContinueWith(t => { t.GetAwaiter().GetResult(); return 0; }));

        private static XElement SavedSet(ComponentModel model)
        {
            // Each call saves first, so the file reflects every change made so far.
            model.Save();
            return XDocument.Load(model.FilePath).Root.Element("ComponentSet");
        }

        /// <summary>
        /// ToDictionary throws if two saved parameters share a name.
        /// </summary>
        private static Dictionary<string, string> SavedParameters(ComponentModel model) =>
            SavedSet(model).Descendants("Component").Elements("Parameter").ToDictionary(p => (string)p.Attribute("Name"), p => (string)p.Attribute("Value"));

        /// <summary>
        /// Each choice becomes "MPN:Rank", for example "LM358DR:0".
        /// </summary>
        private static IEnumerable<string> SavedPartChoices(ComponentModel model) =>
            SavedSet(model).Descendants("PartChoice").Select(p => $"{p.Attribute("MPN").Value}:{p.Attribute("Rank").Value}");

        [Fact]
        public void PopulateFromPartSearchAddsTheVaultComponentsModelsAndThePartAsAPartChoice()
        {
            var model = TestFiles.OpenModel();

            Run(model.PopulateFromPartSearch(100001, true, true));

            var set = SavedSet(model);
            // Model links must be written in this order, SCHLIB then PCBLIB, each with its source
            // revision, and every AltPath must exist on disk.
            Assert.Equal(new[] { "SCHLIB:{A1000000-0000-0000-0000-000000000201}", "PCBLIB:{A1000000-0000-0000-0000-000000000301}" },
                set.Elements("ModelLink").Select(l => $"{l.Attribute("ModelKind").Value}:{l.Attribute("SourceRevisionGUID").Value}"));
            Assert.True(set.Elements("ModelLink").All(l => File.Exists((string)l.Attribute("AltPath"))));
            var choice = Assert.Single(set.Descendants("PartChoice"));
            // Exactly one part choice is saved, and it carries the part's manufacturer, MPN and
            // id.
            Assert.Equal(new[] { "Texas Instruments", "LM358DR", "100001" }, new[] { "Manufacturer", "MPN", "PartID" }.Select(a => (string)choice.Attribute(a)));
        }

        [Fact]
        public void PopulateFromPartSearchOfAnUnknownPartFailsWithTheIdAndChangesNothing()
        {
            var model = TestFiles.OpenModel();

            var error = Assert.Throws<Exception>(() => Run(model.PopulateFromPartSearch(999999, true, true)));

            // The message starts with the requested id, and no part choice reaches the saved
            // document.
            Assert.StartsWith("Cannot get component 999999 details", error.Message);
            Assert.Empty(SavedPartChoices(model));
        }

        [Fact]
        public void ImportAspectsListThePartsParametersAndModelsWithTheirCheckedState()
        {
            var model = TestFiles.OpenModel();
            var part = model.SupplyChainProvider.GetDetails(100001);

            var parameters = new ComponentParametersAspectViewModel(model, part);
            // Downloads the models of the given vault revision into the component's folder, split
            // into symbol, footprint and simulation lists.
            DownloadModelsHelper.Download(model.Vault, "{A1000000-0000-0000-0000-000000000101}", model.ComponenetDir, out var symbols, out var footprints, out var simulations);
            var models = new ComponentAllModelsAspectViewModel(model, symbols.Union(footprints).Union(simulations).ToList());

            // The sample has a name and a description: the part's do not replace them unless asked; the
            // renamed Case/Package maps onto the sample's Package parameter.
            var items = parameters.Items.ToDictionary(i => i.MappedName);
            Assert.Equal(new[] { "Name", "Description" }, items.Keys.Take(2));
            Assert.Equal(new[] { false, false, true, true }, new[] { "Name", "Description", "Package", "Number of Channels" }.Select(n => items[n].IsChecked));
            // Seven parameter items, with Name and Description first and unchecked.
            Assert.Equal(7, items.Count);
            // Single throws unless exactly one item keeps the part's own name Case/Package.
            Assert.Equal("0603", parameters.Items.Single(i => i.Name == "Case/Package").OriginalValue);
            // The sample already has a symbol: only the footprint is checked.
            Assert.Equal(new[] { "RES.SchLib:RES:False", "RESC1608X55N.PcbLib:RESC1608X55N:True" },
                models.Items.Select(i => $"{Path.GetFileName(i.Model.Path)}:{i.Name}:{i.IsChecked}"));
        }

        [Fact]
        public void LoadFromProviderAppliesTheCheckedImportDataAndImportPreferences()
        {
            var model = TestFiles.OpenModel();
            var part = model.SupplyChainProvider.GetDetails(100001);
            DownloadModelsHelper.Download(model.Vault, "{A1000000-0000-0000-0000-000000000101}", model.ComponenetDir, out var symbols, out var footprints, out var simulations);
            // Number of Channels is left out of the checked parameters, so it must not be saved.
            var import = new PartImportData
            {
                PartDetails = part,
                Parameters = part.Parameters.Where(p => p.Name != "Number of Channels"),
                Symbols = symbols,
                Footprints = footprints,
                Simulations = simulations,
                DataSheets = part.DatasheetUrls
            };

            Run(model.LoadFromProviderAsync(import));

            var parameters = SavedParameters(model);
            // Package receives the part's Case/Package value, and no parameter is saved under
            // Case/Package itself.
            Assert.Equal("SOIC-8", parameters["Package"]);
            Assert.Equal("0.7MHz", parameters["Gain Bandwidth Product"]);
            Assert.DoesNotContain("Packaging", parameters.Keys);
            Assert.DoesNotContain("Number of Channels", parameters.Keys);
            Assert.DoesNotContain("Case/Package", parameters.Keys);
            // Both downloaded models become model choices, SCHLIB before PCBLIB.
            Assert.Equal(new[] { "SCHLIB", "PCBLIB" }, model.ModelChoices.Select(m => m.ModelKind));
            var datasheet = Assert.Single(model.Datasheets);
            Assert.Equal("LM358DR.pdf", datasheet.FileName);
            Assert.True(File.Exists(datasheet.AltPath));
            // The imported part is also added as a part choice with rank 0.
            Assert.Equal(new[] { "LM358DR:0" }, SavedPartChoices(model));
        }

        [Fact]
        public void PartChoicesAreAddedOnceRemovedAndRankedInTheDocument()
        {
            var model = TestFiles.OpenModel();
            var lm358 = model.SupplyChainProvider.GetDetails(100001);
            var murata = model.SupplyChainProvider.GetDetails(100003);

            // LM358 appears twice in one call and Murata in two calls; each part is added only
            // once, leaving two choices.
            model.AddPartChoicesFromParts(new[] { lm358, murata, lm358 });
            model.AddPartChoicesFromParts(new[] { murata });
            // The choices keep adding order, so index 0 is LM358 and index 1 is Murata.
            var choices = model.RecreatePartChoiceModels();
            choices[1].Rank = 2;
            // After ranking Murata 2 and removing LM358, only Murata with rank 2 must remain, both
            // in the saved file and after reopening it.
            model.RemovePartChoice(choices[0]);

            Assert.Equal(new[] { "GRM188R71C104KA01D:2" }, SavedPartChoices(model));
            Assert.Equal(new[] { "GRM188R71C104KA01D:2" }, SavedPartChoices(new ComponentModel(
                new SingleComponentEditor.Infrastructure.LibraryComponent(TestFiles.Reopen(model.CmpLibDoc)), System.Windows.Threading.Dispatcher.CurrentDispatcher, null)));
        }

        [Fact]
        public void RecreatedPartChoicesGetTheirCatalogPartWithSuppliersStockAndPrice()
        {
            var model = TestFiles.OpenModel();
            model.AddPartChoicesFromParts(new[] { model.SupplyChainProvider.GetDetails(100001) });

            var choice = Assert.Single(model.RecreatePartChoiceModels());
            // The catalog request takes the choice data, the vault GUID and the component's GUID
            // and revision GUID; FindPart then looks up the returned part through a wrapper and
            // SetPart copies its details onto the choice.
            var response = Run(PartProvider.GetPartsAsync(new[] { choice.PartChoiceData }, model.VaultGuid, model.Component.GetGUID(),
                model.Component.GetRevisionGUID(), false, CancellationToken.None));
            response.FindPart(new PartChoiceDataWrapper(choice.PartChoiceData), out var part);
            choice.SetPart(part);

            Assert.Equal(2, choice.SolutionCount);
            // Two supplier solutions, whose stock is summed: 15230 + 8200 = 23430.
            Assert.Equal(15230 + 8200, choice.StockQuanity);
            Assert.Equal("Volume Production", choice.Lifecycle);
            Assert.Equal(TSupplierLifecycleStatusID.eSL_ACTIVE, choice.LifecycleId);
            Assert.Contains("Supply Voltage", choice.Parameters.Select(p => p.Name));
            Assert.True(choice.UnitPrice > 0);
        }

        [Fact]
        public void PartChoicePriorityOrdersByRankThenLifecycleThenPriceThenStock()
        {
            // Listed from most to least preferred. Rank decides first, higher ahead, even for an
            // obsolete part. Lifecycle comes next, with Production ahead of NewProduct ahead of
            // unknown ahead of Retired. Then the lower price goes ahead, and last the higher
            // stock.
            var byPreference = new[]
            {
                new PartChoicePriority(1, TSupplierLifecycleStatusID.esObsolete, 9, 0, "M"),
                new PartChoicePriority(0, TSupplierLifecycleStatusID.esProduction, 0.1, 99, "A"),
                new PartChoicePriority(0, TSupplierLifecycleStatusID.esNewProduct, 0.1, 99, "A"),
                new PartChoicePriority(0, TSupplierLifecycleStatusID.esNewProduct, 0.2, 99, "A"),
                new PartChoicePriority(0, TSupplierLifecycleStatusID.esNewProduct, 0.2, 5, "A"),
                new PartChoicePriority(0, TSupplierLifecycleStatusID.eSL_UNKNOWN, 0.1, 99, "A"),
                new PartChoicePriority(0, TSupplierLifecycleStatusID.esRetired, 0.1, 99, "A"),
            };

            // Reversing first means the sort cannot pass just by keeping the input order;
            // OrderByDescending uses the type's own comparison.
            var sorted = byPreference.Reverse().OrderByDescending(p => p).ToArray();

            Assert.Equal(byPreference, sorted);
        }

        [Fact]
        public void ReleaseWithUpdatePartChoicesWritesThePartChoicesToTheVault()
        {
            var model = TestFiles.OpenModel();
            // The template revision GUID is set before releasing.
            model.TemplateRevisionGuid = "{5EED0005-0000-4000-8000-000000000002}";
            model.AddPartChoicesFromParts(new[] { model.SupplyChainProvider.GetDetails(100003) });

            // The second flag is true here, unlike the release tests, and the released part
            // choices are read back from the vault's part catalog service.
            Assert.True(model.Release(true, true, out _), string.Join("; ", TestFiles.Host.Errors));

            var item = DXP.VaultServer.Instance.Items.Single(i => i.GetHRID() == "RES-10K-0603");
            // The released item must have exactly one part choice in the catalog, carrying
            // Murata's MPN.
            Assert.True(PartCatalogHelper.TryGetPartChoices(model.Vault.GetPartCatalogService(), item.GetGUID(), out var released, out _));
            var choice = Assert.Single(released);
            Assert.Equal("GRM188R71C104KA01D", choice.GetMPN());
        }
    }
}
