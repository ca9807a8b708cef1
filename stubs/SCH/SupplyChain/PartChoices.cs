// Stand-in for the host's part catalog and part choices client (SCH part-choice types, EDP.Utils accessors):
// part choices are kept in memory per component item GUID (the vault-side store), seeded from the parts catalog.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Altium.Edp.SupplyChain.Contracts;
using SCH;

namespace SCH
{
    public enum TActionPartChoice
    {
        TActionPartChoice_Add,
        TActionPartChoice_Delete
    }

    public enum TSupplierLifecycleStatusID
    {
        eSL_UNKNOWN = 0,
        eSL_AV = 1,
        eSL_ACTIVE = 2,
        eSL_NRND = 3,
        eSL_EOL = 5,
        eSL_OBS = 6,
        esNewProduct = eSL_AV,
        esProduction = eSL_ACTIVE,
        esNotRecommendedForNewDesigns = eSL_NRND,
        esEOLAnnounced = 4,
        esEOL = eSL_EOL,
        esObsolete = eSL_OBS,
        esRetired = 7
    }

    public interface IPartChoice2
    {
        string GetGUID();
        string GetComponentGUID();
        string GetPartSourceName();
        void SetPartSourceName(string value);
        string GetPartSourceGUID();
        string GetPartID();
        string GetMPN();
        string GetManufacturerName();
        string GetDescription();
        int GetRank();
        int GetPartChoiceType();
    }

    public interface IPartChoice4 : IPartChoice2
    {
        TActionPartChoice GetAction();
    }

    public interface IPartChoice5 : IPartChoice4
    {
        string GetComponentRevisionGUID();
        IPartChoice2List GetSubPartChoiceList();
    }

    public interface IPartChoice6 : IPartChoice5
    {
        string GetManagedPartGUID();
        void SetManagedPartGUID(string value);
    }

    public class PartChoice4 : IPartChoice4
    {
        private readonly string guid, componentGuid, partSourceGuid, partId, mpn, manufacturer, description;
        private readonly int rank, partChoiceType;
        private readonly TActionPartChoice action;
        private string partSourceName;

        public PartChoice4(string guid, string componentGuid, string partSourceName, string partSourceGuid, string partId, string mpn,
            string manufacturer, string description, int rank, int partChoiceType, TActionPartChoice action)
        {
            this.guid = guid;
            this.componentGuid = componentGuid;
            this.partSourceName = partSourceName;
            this.partSourceGuid = partSourceGuid;
            this.partId = partId;
            this.mpn = mpn;
            this.manufacturer = manufacturer;
            this.description = description;
            this.rank = rank;
            this.partChoiceType = partChoiceType;
            this.action = action;
        }

        public string GetGUID() => guid;
        public string GetComponentGUID() => componentGuid;
        public string GetPartSourceName() => partSourceName;
        public void SetPartSourceName(string value) => partSourceName = value;
        public string GetPartSourceGUID() => partSourceGuid;
        public string GetPartID() => partId;
        public string GetMPN() => mpn;
        public string GetManufacturerName() => manufacturer;
        public string GetDescription() => description;
        public int GetRank() => rank;
        public int GetPartChoiceType() => partChoiceType;
        public TActionPartChoice GetAction() => action;
    }

    public class PartChoice5 : PartChoice4, IPartChoice5
    {
        private readonly string componentRevisionGuid;

        public PartChoice5(string guid, string componentGuid, string componentRevisionGuid, string partSourceName, string partSourceGuid, string partId,
            string mpn, string manufacturer, string description, int rank, int partChoiceType, TActionPartChoice action)
            : base(guid, componentGuid, partSourceName, partSourceGuid, partId, mpn, manufacturer, description, rank, partChoiceType, action)
        {
            this.componentRevisionGuid = componentRevisionGuid;
        }

        public string GetComponentRevisionGUID() => componentRevisionGuid;
        public IPartChoice2List GetSubPartChoiceList() => SubPartChoices;
        internal PartChoice2List SubPartChoices { get; } = new PartChoice2List();
    }

    public class PartChoice6 : PartChoice5, IPartChoice6
    {
        private string managedPartGuid;

        public PartChoice6(string guid, string componentGuid, string componentRevisionGuid, string partSourceName, string partSourceGuid, string partId,
            string mpn, string manufacturer, string description, int rank, int partChoiceType, TActionPartChoice action, string managedPartGuid)
            : base(guid, componentGuid, componentRevisionGuid, partSourceName, partSourceGuid, partId, mpn, manufacturer, description, rank, partChoiceType, action)
        {
            this.managedPartGuid = managedPartGuid;
        }

        public string GetManagedPartGUID() => managedPartGuid;
        public void SetManagedPartGUID(string value) => managedPartGuid = value;
    }

    public interface IPartChoice2List : IEnumerable<IPartChoice2>
    {
        int GetCount();
        IPartChoice2 GetItem(int index);
    }

    public class PartChoice2List : IPartChoice2List
    {
        private readonly List<IPartChoice2> items = new List<IPartChoice2>();

        public PartChoice2List()
        {
        }

        public PartChoice2List(IEnumerable<IPartChoice2> items)
        {
            this.items.AddRange(items);
        }

        public void Add(IPartChoice2 item) => items.Add(item);
        public int GetCount() => items.Count;
        public IPartChoice2 GetItem(int index) => items[index];
        public IEnumerator<IPartChoice2> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PartChoiceComponentID
    {
        public PartChoiceComponentID(string itemGuid, string revisionGuid)
        {
            ItemGuid = itemGuid;
            RevisionGuid = revisionGuid;
        }

        public string ItemGuid { get; }
        public string RevisionGuid { get; }
    }

    public class PartChoiceComponentIDList : List<PartChoiceComponentID>
    {
    }

    public interface IPartSourceList
    {
    }

    public interface IPartChoice2ExtListResult
    {
        bool GetIsSuccess();
        string GetErrorMessage();
        IPartChoice2List GetPartChoiceList();
    }

    public interface IPartChoicesClient
    {
        IPartChoice2ExtListResult GetPartChoicesByMultipleComponents(PartChoiceComponentIDList componentIds, IPartSourceList partSources);
        IPartChoice2ExtListResult ModifyPartChoices(IPartChoice2List partChoices);
    }

    public interface IPartCatalog2
    {
        IPartChoice2List RequestPartChoices(string partSourceGuid, string partId, string mpn, string manufacturer);
        IPartChoice2ExtListResult GetPartChoices(string componentItemGuid);
        IPartChoice2ExtListResult ModifyPartChoices(IPartChoice2List partChoices);
    }

    public interface IPartChoicesManager
    {
        bool IsFullPCLControlEnabledExt(bool defaultValue);
    }

    public static partial class IPartChoicesClientHelper
    {
        public static IPartChoice2ExtListResult GetPartChoicesByMultipleComponents(this IPartChoicesClient client, PartChoiceComponentIDList componentIds, IPartSourceList partSources)
            => client.GetPartChoicesByMultipleComponents(componentIds, partSources);
    }

    public static partial class IPartChoice2ExtListResultHelper
    {
        public static IPartChoice2List GetPartChoiceList(this IPartChoice2ExtListResult result) => result.GetPartChoiceList();
    }

    public static partial class IPartChoice5Helper
    {
        public static IPartChoice2List GetSubPartChoiceList(this IPartChoice5 partChoice) => partChoice.GetSubPartChoiceList();
    }

    internal class PartChoiceListResult : IPartChoice2ExtListResult
    {
        private readonly string error;
        private readonly IPartChoice2List list;

        public PartChoiceListResult(IEnumerable<IPartChoice2> items, string error = null)
        {
            list = new PartChoice2List(items ?? Enumerable.Empty<IPartChoice2>());
            this.error = error ?? string.Empty;
        }

        public bool GetIsSuccess() => error.Length == 0;
        public string GetErrorMessage() => error;
        public IPartChoice2List GetPartChoiceList() => list;
    }

    internal class PartChoiceService : IPartChoicesClient, IPartCatalog2, IPartChoicesManager
    {
        public static PartChoiceService Instance { get; } = new PartChoiceService();

        public IPartChoice2ExtListResult GetPartChoicesByMultipleComponents(PartChoiceComponentIDList componentIds, IPartSourceList partSources)
        {
            return new PartChoiceListResult((componentIds ?? new PartChoiceComponentIDList()).SelectMany(id => PartChoiceStore.Get(id.ItemGuid)));
        }

        public IPartChoice2ExtListResult GetPartChoices(string componentItemGuid) => new PartChoiceListResult(PartChoiceStore.Get(componentItemGuid));

        public IPartChoice2ExtListResult ModifyPartChoices(IPartChoice2List partChoices)
        {
            var error = PartChoiceStore.Modify(partChoices);
            return new PartChoiceListResult(null, error);
        }

        public IPartChoice2List RequestPartChoices(string partSourceGuid, string partId, string mpn, string manufacturer)
        {
            var part = PartsCatalog.Find(partId, manufacturer, mpn);
            var result = new PartChoice2List();
            if (part != null)
            {
                var provider = (string.IsNullOrEmpty(partSourceGuid) ? null : PartsCatalog.Provider(partSourceGuid)) ?? PartsCatalog.Provider(part.Provider) ?? PartsCatalog.DefaultProvider;
                result.Add(new PartChoice6(string.Empty, string.Empty, string.Empty, provider.Name, provider.Guid, part.Id, part.PartNumber,
                    part.Manufacturer, part.Description, 0, PartChoiceStore.CatalogPartChoiceType, TActionPartChoice.TActionPartChoice_Add, part.ManagedPartGuid));
            }
            return result;
        }

        public bool IsFullPCLControlEnabledExt(bool defaultValue) => SupplySettings.Current.FullPclControl ?? defaultValue;
    }

    internal static class PartChoiceStore
    {
        public const int CatalogPartChoiceType = 4;
        private static readonly object Sync = new object();
        private static Dictionary<string, List<IPartChoice2>> store;

        private static Dictionary<string, List<IPartChoice2>> Store
        {
            get
            {
                if (store == null)
                {
                    store = new Dictionary<string, List<IPartChoice2>>();
                    foreach (var part in PartsCatalog.Parts.Where(p => !string.IsNullOrEmpty(p.VaultItemGuid)))
                    {
                        var provider = PartsCatalog.Provider(part.Provider) ?? PartsCatalog.DefaultProvider;
                        List(part.VaultItemGuid).Add(new PartChoice6(part.PartChoiceGuid ?? Guid.NewGuid().ToString(), part.VaultItemGuid, part.VaultRevisionGuid,
                            provider.Name, provider.Guid, part.Id, part.PartNumber, part.Manufacturer, part.Description, 1, CatalogPartChoiceType,
                            TActionPartChoice.TActionPartChoice_Add, part.ManagedPartGuid));
                    }
                }
                return store;
            }
        }

        private static List<IPartChoice2> List(string itemGuid)
        {
            var key = PartsCatalog.NormalizeGuid(itemGuid);
            if (!store.TryGetValue(key, out var list))
            {
                store[key] = list = new List<IPartChoice2>();
            }
            return list;
        }

        public static List<IPartChoice2> Get(string itemGuid)
        {
            lock (Sync)
            {
                return Store.TryGetValue(PartsCatalog.NormalizeGuid(itemGuid), out var list) ? list.ToList() : new List<IPartChoice2>();
            }
        }

        public static string Modify(IEnumerable<IPartChoice2> partChoices)
        {
            lock (Sync)
            {
                _ = Store;
                if (SupplySettings.Current.FullPclControl == true)
                {
                    foreach (var componentGuid in (partChoices ?? Enumerable.Empty<IPartChoice2>()).Select(c => c.GetComponentGUID()).Where(g => !string.IsNullOrEmpty(g)).ToList())
                    {
                        List(componentGuid).Clear();
                    }
                }
                foreach (var choice in partChoices ?? Enumerable.Empty<IPartChoice2>())
                {
                    if (string.IsNullOrEmpty(PartsCatalog.NormalizeGuid(choice.GetComponentGUID())))
                    {
                        return $"Part choice '{choice.GetMPN()}' has no component GUID";
                    }
                    var list = List(choice.GetComponentGUID());
                    list.RemoveAll(c => PartsCatalog.SameGuid(c.GetGUID(), choice.GetGUID()));
                    var isDelete = (choice as IPartChoice4)?.GetAction() == TActionPartChoice.TActionPartChoice_Delete;
                    var isEmpty = string.IsNullOrEmpty(choice.GetMPN()) && string.IsNullOrEmpty(choice.GetManufacturerName()) && string.IsNullOrEmpty(choice.GetPartID());
                    if (!isDelete && !isEmpty)
                    {
                        list.Add(choice);
                    }
                }
                return null;
            }
        }
    }
}

namespace EDP
{
    public static partial class Utils
    {
        public static IPartCatalog2 GetPartCatalog(string vaultGuid) => PartChoiceService.Instance;

        public static IPartChoicesClient GetPartChoicesClient(string vaultGuid) => PartChoiceService.Instance;

        public static IPartChoicesManager GetPartChoicesManager() => PartChoiceService.Instance;

        public static bool TryModifyPartChoices(IPartChoicesClient client, IPartChoice2List partChoices, out string errorMessage)
        {
            var result = client.ModifyPartChoices(partChoices);
            errorMessage = result.GetErrorMessage();
            return result.GetIsSuccess();
        }
    }
}
