/*
 * Tests the plug-in's vault code against VaultServer.Instance: id generation through the model and
 * ItemHridGenerator, revision HRIDs, lifecycle and naming-scheme lookups, folder preparation,
 * default component folders, downloads, revision status, where-used counts and error reporting.
 * Each test calls TestFiles.OpenModel first, so Vault and GlobalVars.Client are fresh objects for
 * that test. Tests that remove an entry from the static VaultServer.Features restore it in a
 * finally block, since that set outlives the test. Async work finishes only while TestFiles.Pump
 * drives the current dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using DXP;
using SingleComponentEditor.Infrastructure.Exceptions;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Infrastructure.Managers;
using SingleComponentEditor.Infrastructure.Services;
using SingleComponentEditor.Model;
using Xunit;

namespace SingleComponentEditor.Tests
{
    public class VaultTests
    {
        private const string ComponentType = "CB3C11C4-E317-11DF-B822-12313F0024A2";
        private const string SymbolType = "CB22DA24-E317-11DF-B822-12313F0024A2";
        private const string ComponentLifecycle = "{5EED0001-0000-4000-8000-000000000001}";
        private const string NumericScheme = "{5EED0002-0000-4000-8000-000000000001}";

        /// <summary>
        /// The singleton that OpenModel resets, so read it only after OpenModel.
        /// </summary>
        private static VaultServer Vault => VaultServer.Instance;

        /// <summary>
        /// Returns the folder object for a path through EnsureFolders with no known folders,
        /// whether or not the path already exists in the vault.
        /// </summary>
        private static IULB_Folder Folder(string path) => Vault.EnsureFolders(path, new Dictionary<string, IULB_Folder>()).TargetFolder.Folder;

        private static void Generate(ComponentModel model, string expected)
        {
            // The pump stops only when the task is done and the id matches, so a different id
            // fails after the 20 second limit.
            var task = model.GenerateIdAsync(CancellationToken.None);
            TestFiles.Pump(() => task.IsCompleted && model.Id == expected);
        }

        [Fact]
        public void GenerateIdGivesTheFoldersNextFreeReservedIdAndNeverTheSameTwice()
        {
            var model = TestFiles.OpenModel();

            Generate(model, "CMP-0001");
            // A second call on the same model gives 0002: the reserved 0001 is not handed out
            // again.
            Generate(model, "CMP-0002");

            Assert.Contains("CMP-0001", Vault.ReservedHrids);
            Assert.Contains("CMP-0002", Vault.ReservedHrids);
        }

        [Fact]
        public void AVaultWithoutReservationsStillGivesTheGeneratedId()
        {
            var model = TestFiles.OpenModel();
            // Features is static, so the finally block puts the flag back for later tests.
            VaultServer.Features.Remove("HRIDReservationSupport");
            try
            {
                var task = model.GenerateIdAsync(CancellationToken.None);
                // Waits for the id to leave "RES-10K-0603", the id the sample model opens with.
                TestFiles.Pump(() => task.IsCompleted && model.Id != "RES-10K-0603");

                Assert.Equal("CMP-0001", model.Id);
                // Without reservation support the id is still generated, but nothing is recorded
                // as reserved.
                Assert.Empty(Vault.ReservedHrids);
            }
            finally
            {
                VaultServer.Features.Add("HRIDReservationSupport");
            }
        }

        [Fact]
        public void ACancelledGenerationLeavesTheIdAndTheReservationsAlone()
        {
            var model = TestFiles.OpenModel();
            // This token is already cancelled before the call.
            var task = model.GenerateIdAsync(new CancellationToken(true));
            TestFiles.Pump(() => task.IsCompleted);
            var pumped = false;
            // A Background-priority callback runs after higher-priority queued work, so any late
            // id update would land before the asserts.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => pumped = true));
            TestFiles.Pump(() => pumped);

            Assert.Equal("RES-10K-0603", model.Id);
            Assert.Empty(Vault.ReservedHrids);
        }

        [Fact]
        public void ServerSideAndClientSideGeneratorsShareTheVaultsReservations()
        {
            TestFiles.OpenModel();
            var symbols = Folder("Symbols");
            // This generator is built before the server-side option is set below.
            var client = new ItemHridGenerator(Vault, SymbolType, symbols);
            Assert.Equal("SYM-0001", client.GetNextReservedHrid());

            ((Client)GlobalVars.Client).InternalOptions.Values["UseServerItemHRIDGenerator"] = true;
            // The server-side generator gets 0002 and the older client one then gets 0003, so both
            // draw from one shared reservation list.
            Assert.Equal("SYM-0002", new ItemHridGenerator(Vault, SymbolType, symbols).GetNextReservedHrid());
            Assert.Equal("SYM-0003", client.GetNextReservedHrid());
        }

        [Fact]
        public void RevisionIdsFollowTheItemsNamingScheme()
        {
            TestFiles.OpenModel();
            var service = new HridGeneratorService();
            var released = Vault.GetLastItemRevision("{A1000000-0000-0000-0000-000000000200}");
            Assert.True(new RevisionNamingSchemeManager(Vault).TryGetSchemeByContentType(SymbolType, out var scheme));

            // Revision ...201 of this item is named SYM-0100-A in the last test, and the released
            // case expects the next letter, SYM-0100-B.
            Assert.Equal("SYM-0100-B", service.GenerateRevisionHridForReleasedItem(released, released.GetItemGUID(), Vault));
            // For an unreleased item the scheme's first revision is appended to the given HRID:
            // "SYM-0001" becomes "SYM-0001-A".
            Assert.Equal("SYM-0001-A", service.GenerateRevisionHridForUnreleasedItem(Vault.CreateItemRevision(), scheme, "SYM-0001"));
            // A new revision under an item GUID the vault does not know throws a plain Exception.
            var error = Assert.Throws<Exception>(() => service.GenerateRevisionHridForReleasedItem(Vault.CreateItemRevision(), "{NEW}", Vault));
            Assert.Contains("does not have HRID", error.Message);
        }

        [Fact]
        public void ManagersFindDefinitionsByContentTypeAndGuidAndSayNoForUnknownOnes()
        {
            TestFiles.OpenModel();
            var lifecycles = new LifeCycleDefinitionManager(Vault);
            var schemes = new RevisionNamingSchemeManager(Vault);

            Assert.True(lifecycles.TryGetDefinitionByContentType(ComponentType, out var lifecycle));
            Assert.Equal("Component Lifecycle", lifecycle.GetHRID());
            // Lookup by content type and lookup by GUID must reach the same definition.
            Assert.True(lifecycles.TryGetDefinitionByGuid(ComponentLifecycle, out lifecycle));
            Assert.Equal("Component Lifecycle", lifecycle.GetHRID());
            Assert.True(schemes.TryGetSchemeByContentType(ComponentType, out var scheme));
            Assert.Equal(NumericScheme, scheme.GetGUID());
            Assert.True(schemes.TryGetSchemeByGuid(NumericScheme, out scheme));
            Assert.Equal("1-Level Numeric", scheme.GetHRID());

            // Unknown keys return false rather than throwing.
            Assert.False(lifecycles.TryGetDefinitionByContentType("{UNKNOWN}", out _));
            Assert.False(lifecycles.TryGetDefinitionByGuid("{UNKNOWN}", out _));
            Assert.False(schemes.TryGetSchemeByContentType("{UNKNOWN}", out _));
            Assert.False(schemes.TryGetSchemeByGuid("{UNKNOWN}", out _));
        }

        [Fact]
        public void EnsureFoldersKeepsTheExistingFoldersAndPreparesTheMissingOnes()
        {
            TestFiles.OpenModel();
            var resistors = Folder("Components/Resistors");

            // Components/Resistors already exists, so only Chip and 0603 come back as missing,
            // parent first, with backslash paths ending in a separator even though the input uses
            // forward slashes.
            var result = Vault.EnsureFolders("Components/Resistors/Chip/0603", new Dictionary<string, IULB_Folder>());

            Assert.Equal(@"Components\Resistors\Chip\0603\", result.TargetFolder.Path);
            Assert.Equal(new[] { @"Components\Resistors\Chip\", @"Components\Resistors\Chip\0603\" }, result.MissingFolders.Select(f => f.Path));
            // The missing folders chain by parent GUID: Chip under the existing Resistors, 0603
            // under Chip.
            Assert.Equal(resistors.GetGUID(), result.MissingFolders[0].Folder.GetParentFolderGUID());
            Assert.Equal(result.MissingFolders[0].Folder.GetGUID(), result.MissingFolders[1].Folder.GetParentFolderGUID());
            // EnsureFolders only prepares folder objects; nothing reaches the vault until the
            // script runs.
            Assert.Null(Vault.FolderByHRID("Chip", resistors.GetGUID()));
            var script = Vault.CreateScript();
            // Folders are added in MissingFolders order, so each parent comes before its child.
            result.MissingFolders.ForEach(f => script.AddFolder(f.Folder));
            Assert.True(Vault.ExecuteScript("folders", script, new TEDMS_VaultFlagSet()).GetResult().GetSuccess());
            Assert.Equal(string.Join(Path.DirectorySeparatorChar.ToString(), "Components", "Resistors", "Chip", "0603", ""),
                Vault.GetFullPath(Vault.FolderByHRID("0603", Vault.FolderByHRID("Chip", resistors.GetGUID()).GetGUID())));

            // Passing the earlier folders keyed by path leaves only Thick missing, parented to the
            // 0603 object from the first result.
            var again = Vault.EnsureFolders("Components/Resistors/Chip/0603/Thick", result.MissingFolders.ToDictionary(f => f.Path, f => f.Folder));
            Assert.Equal("Thick", Assert.Single(again.MissingFolders).Folder.GetHRID());
            Assert.Equal(result.TargetFolder.Folder.GetGUID(), again.MissingFolders[0].Folder.GetParentFolderGUID());
        }

        [Fact]
        public void DefaultFolderOfAComponentIsTheFolderOfItsTemplateElseItsTypePath()
        {
            var model = TestFiles.OpenModel();
            // Only a type is set here, with no template revision.
            model.ComponentTypeGuid = "{5EED0003-0000-4000-8000-000000000003}";

            Assert.True(ComponentDefaultFolder.TryFindOrCreate(model, out var byType));
            Assert.Equal(@"Components\Capacitors\Ceramic", byType.Path);
            // Without a template the path comes from the type, has no trailing separator, and no
            // vault folder object is resolved.
            Assert.Null(byType.UlbFolder);

            // Once a template revision is set, its vault folder wins over the type's path, and the
            // path ends with a separator.
            model.TemplateRevisionGuid = "{5EED0005-0000-4000-8000-000000000002}";
            Assert.True(ComponentDefaultFolder.TryFindOrCreate(model, out var byTemplate));
            Assert.Equal("Resistors", byTemplate.UlbFolder.GetHRID());
            Assert.Equal(Path.Combine("Components", "Resistors") + Path.DirectorySeparatorChar, byTemplate.Path);
        }

        [Fact]
        public void ReleasedFilesAreDownloadedFromTheVault()
        {
            TestFiles.OpenModel();
            var target = TestFiles.NewFolder();

            // The file keeps its name from the revision, RES.SchLib, and lands directly in the
            // target folder.
            var path = VaultHelper.DownloadItemRevisionFromVault(Vault, "{A1000000-0000-0000-0000-000000000201}", target, ".SchLib");

            Assert.Equal(Path.Combine(target, "RES.SchLib"), path);
            Assert.Contains("<Component LibReference=\"RES\"", File.ReadAllText(path));
            // The downloaded copy must be writable, not read-only.
            Assert.False(File.GetAttributes(path).HasFlag(FileAttributes.ReadOnly));
        }

        [Fact]
        public void RevisionInfoGivesTheStateAndWhetherTheRevisionIsCurrentOrNoLongerApplicable()
        {
            TestFiles.OpenModel();
            var infos = new List<RevisionInfo>();
            // The template revision's lifecycle state is changed before its info is asked for.
            Vault.Revision("{5EED0005-0000-4000-8000-000000000002}").LifeCycleStateGUID = "{5EED0001-0000-4000-8000-000000000013}";

            // No pump runs before the asserts, so each callback must have fired, in call order, by
            // the time they run.
            Vault.UpdateRevisionInfoAsync("{A1000000-0000-0000-0000-000000000101}", "{A1000000-0000-0000-0000-000000000100}", infos.Add);
            Vault.UpdateRevisionInfoAsync("{5EED0005-0000-4000-8000-000000000002}", "{5EED0005-0000-4000-8000-000000000001}", infos.Add);
            // An unknown revision yields status Unknown with an empty state name.
            Vault.UpdateRevisionInfoAsync("{UNKNOWN}", "{UNKNOWN}", infos.Add);
            // With an unknown state GUID the revision still counts as Current, but its state name
            // is empty.
            Vault.Revision("{A1000000-0000-0000-0000-000000000201}").LifeCycleStateGUID = "{UNKNOWN}";
            Vault.UpdateRevisionInfoAsync("{A1000000-0000-0000-0000-000000000201}", "{A1000000-0000-0000-0000-000000000200}", infos.Add);

            Assert.Equal(new[] { ItemRevisionStatus.Current, ItemRevisionStatus.NotApplicable, ItemRevisionStatus.Unknown, ItemRevisionStatus.Current }, infos.Select(i => i.RevisionStatus).ToArray());
            Assert.Equal(new[] { "Released", "Obsolete", "", "" }, infos.Select(i => i.LifeCycleStateHrid));
            Assert.Equal(0x008000u, infos[0].LifeCycleStateColor);
        }

        [Fact]
        public void WhereUsedCountsTheLatestComponentsLinkingARevisionWithOrWithoutRawSearch()
        {
            TestFiles.OpenModel();
            // Parents are the revisions that link to revision ...201 as a child.
            var parents = Vault.GetChildItemRevisionLinks("{A1000000-0000-0000-0000-000000000201}").Select(l => l.GetParentItemRevisionGUID()).ToList();

            // Only latest revisions of the given item count: one parent belongs to item ...0001,
            // none to item ...100.
            Assert.Equal(1, Vault.CountLatestComponentRevisions(parents, "{5EED0005-0000-4000-8000-000000000001}"));
            Assert.Equal(0, Vault.CountLatestComponentRevisions(parents, "{A1000000-0000-0000-0000-000000000100}"));
            // The same counts are expected when raw search is unavailable.
            VaultServer.Features.Remove("RawSearchSupport");
            try
            {
                Assert.Equal(1, Vault.CountLatestComponentRevisions(parents, "{5EED0005-0000-4000-8000-000000000001}"));
                Assert.Equal(0, Vault.CountLatestComponentRevisions(parents, "{A1000000-0000-0000-0000-000000000100}"));
            }
            finally
            {
                VaultServer.Features.Add("RawSearchSupport");
            }
        }

        [Fact]
        public void AFailedVaultCallReachesTheCallerAsAVaultExceptionWithTheServersMessage()
        {
            TestFiles.OpenModel();

            var server = Assert.Throws<ServerException>(() => Vault.GetContentType("{UNKNOWN}"));
            // The message wraps the server's own text after a "Cannot get content type {guid}: "
            // prefix.
            Assert.Equal("Cannot get content type {UNKNOWN}: Content type {UNKNOWN} not found", server.Message);
            // The extension is passed without a dot; the message shows it dotted, with the
            // revision's HRID.
            var missing = Assert.Throws<ServerException>(() => VaultHelper.FindFirstFilePath(Vault, Vault.Revision("{A1000000-0000-0000-0000-000000000201}"), "PcbLib"));
            Assert.Contains("No .PcbLib file in revision SYM-0100-A", missing.Message);
            // An unknown revision GUID surfaces as ItemNotFoundException rather than
            // ServerException.
            Assert.Throws<ItemNotFoundException>(() => VaultHelper.DownloadItemRevisionFromVault(Vault, "{UNKNOWN}", TestFiles.NewFolder(), ".SchLib"));
        }
    }
}
