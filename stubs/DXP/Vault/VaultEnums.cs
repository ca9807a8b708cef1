// Stand-in for the host SDK's vault enums and option sets (DXP): flags, get options, released file types, script actions.
using System.Collections;
using System.Collections.Generic;

namespace DXP
{
    public enum TEDMS_VaultFlag
    {
        EDMS_VaultFlag_NoOptions,
        EDMS_VaultFlag_RefreshData,
        EDMS_VaultFlag_UseTransactionMode,
        TEDMS_VaultFlag_Plain,
        TEDMS_VaultFlag_BypassScripting,
        TEDMS_VaultFlag_BypassCadFileProcessing,
        TEDMS_VaultFlag_BypassPromoteRevisionProxy
    }

    public enum TEDMS_GetOption { EDMS_GetOption_NoOptions, EDMS_GetOption_GetLatestRevisionOnly }

    public enum TULB_ReleasedFileType { ERFT_Default, ULB_ReleasedFileTypeReleasedFiles, _rftPDF, eReleasedFileType_Original }

    public enum TScriptAction
    {
        eScriptAction_Copy = 0,
        Action_New = 0,
        eScriptAction_Add = 1,
        Action_NewRevision = 1,
        Action_SkipRevision = 2
    }

    public enum TReservationStatus { rsyOK, eReserved = rsyOK, rsyAlreadyUsed, rsyInvalid }

    public enum TBrowseItemsOption { eBrowseItemsOption_Paginate, eBrowse_RevisionsInReleasedState }

    public enum TEDMS_VaultMode { EDMS_VaultMode_Standalone, EDMS_VaultMode_Workspace }

    public enum TEDM_SearchConditionOccur { TEDM_SearchConditionOccur_Must, TEDM_SearchConditionOccur_Should, TEDM_SearchConditionOccur_Not }

    public enum TRevisionLevel { eRevisionLevel_Same, eRevisionLevel_Next }

    public class TEnumSet<T> : IEnumerable<T>
    {
        private readonly HashSet<T> items = new HashSet<T>();
        public TEnumSet(params T[] values) { foreach (var v in values ?? new T[0]) items.Add(v); }
        public void Add(T value) => items.Add(value);
        public bool Contains(T value) => items.Contains(value);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class TEDMS_VaultFlagSet : TEnumSet<TEDMS_VaultFlag> { public TEDMS_VaultFlagSet(params TEDMS_VaultFlag[] v) : base(v) { } }
    public class TEDMS_GetOptionSet : TEnumSet<TEDMS_GetOption> { public TEDMS_GetOptionSet(params TEDMS_GetOption[] v) : base(v) { } }
    public class TULB_ReleasedFileTypeSet : TEnumSet<TULB_ReleasedFileType> { public TULB_ReleasedFileTypeSet(params TULB_ReleasedFileType[] v) : base(v) { } }
    public class TBrowseItemsOptionSet : TEnumSet<TBrowseItemsOption> { public TBrowseItemsOptionSet(params TBrowseItemsOption[] v) : base(v) { } }
}
