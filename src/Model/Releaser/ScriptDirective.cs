/*
 * COM-visible directive object that holds what one vault script step acts on: an action code, the
 * vault, an item, a revision, item links to add or delete, revision links, item tags and release
 * notes. Each value lives in a private field. Typed .NET properties and DispId-tagged getter and
 * setter methods both reach it, and the property setters route through those setters, so both
 * paths write the same field. The constructor creates empty interface lists from the given vault,
 * so the list fields start non-null.
 */
using DXP;
using System.Runtime.InteropServices;

namespace SingleComponentEditor.Model.Releaser
{
    /// <summary>
    /// AutoDispatch exposes a dispatch-only class interface, so COM clients reach these members
    /// late-bound through their DispIds.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class ScriptDirective : SupportService, IScriptDirective
    {
        /// <summary>
        /// The action value every new directive starts with until a caller assigns another.
        /// </summary>
        private const int DefaultActionValue = 2;

        public ScriptDirective(IEDMS_Vault vault)
        {
            this.vault = vault;
            // The initial action is written through SetAction like any other write. Item and
            // revision start null until they are assigned.
            SetAction(DefaultActionValue);
            item = null;
            revision = null;
            addItemLinks = IEDMS_VaultHelper.CreateInterfaceList(vault);
            deleteItemLinks = IEDMS_VaultHelper.CreateInterfaceList(vault);
            revisionLinks = IEDMS_VaultHelper.CreateInterfaceList(vault);
            itemTags = IEDMS_VaultHelper.CreateInterfaceList(vault);
        }

        /// <summary>
        /// The property stores the enum through SetAction's integer cast, so any integer
        /// round-trips unchanged, including values outside the enum's named members.
        /// </summary>
        public DXP.TScriptAction Action
        {
            get
            {
                return this.action;
            }
            set
            {
                this.SetAction((int)value);
            }
        }

        public IEDMS_Vault Vault
        {
            get
            {
                return this.vault;
            }
            set
            {
                this.SetVault(value);
            }
        }

        public DXP.IULB_Item Item
        {
            get
            {
                return this.item;
            }
            set
            {
                this.SetItem(value);
            }
        }

        public DXP.IULB_ItemRevision Revision
        {
            get
            {
                return this.revision;
            }
            set
            {
                this.SetRevision(value);
            }
        }

        public IInterfaceList RevisionLinks
        {
            get
            {
                return this.revisionLinks;
            }
            set
            {
                this.SetRevisionLinks(value);
            }
        }

        public IInterfaceList ItemTags
        {
            get
            {
                return this.itemTags;
            }
            set
            {
                this.SetItemTags(value);
            }
        }

        public string ReleaseNotes
        {
            get
            {
                return this.releaseNotes;
            }
            set
            {
                this.SetReleaseNotes(value);
            }
        }

        /// <summary>
        /// These DispId numbers identify the members to late-bound callers, so renumbering them
        /// changes what those callers reach.
        /// </summary>
        [DispId(4456)]
        public int Internal_GetAction()
        {
            return (int)this.action;
        }

        [DispId(4457)]
        public void SetAction(int argValue)
        {
            this.action = (DXP.TScriptAction)argValue;
        }

        [DispId(4458)]
        public object Internal_GetVault()
        {
            return this.vault;
        }

        /// <summary>
        /// Setters cast the object argument directly, so a value of the wrong type throws
        /// InvalidCastException, while null passes through.
        /// </summary>
        [DispId(4459)]
        public void SetVault(object argValue)
        {
            this.vault = (IEDMS_Vault)argValue;
        }

        [DispId(4460)]
        public object Internal_GetItem()
        {
            return this.item;
        }

        [DispId(4461)]
        public void SetItem(object argValue)
        {
            this.item = (IULB_Item)argValue;
        }

        [DispId(4462)]
        public object Internal_GetRevision()
        {
            return this.revision;
        }

        [DispId(4463)]
        public void SetRevision(object argValue)
        {
            this.revision = (IULB_ItemRevision)argValue;
        }

        [DispId(4464)]
        public object Internal_GetItemTags()
        {
            return this.itemTags;
        }

        [DispId(4465)]
        public void SetItemTags(object argValue)
        {
            this.itemTags = (IInterfaceList)argValue;
        }
        /// <summary>
        /// The item link lists to add and delete have only these dispatch accessors and no typed
        /// property.
        /// </summary>
        [DispId(4745)]
        public object Internal_GetAddItemLinks()
        {
            return this.addItemLinks;
        }

        [DispId(4746)]
        public void SetAddItemLinks(object argValue)
        {
            this.addItemLinks = (IInterfaceList)argValue;
        }
        [DispId(4747)]
        public object Internal_GetDeleteItemLinks()
        {
            return this.deleteItemLinks;
        }

        [DispId(4748)]
        public void SetDeleteItemLinks(object argValue)
        {
            this.deleteItemLinks = (IInterfaceList)argValue;
        }

        [DispId(4466)]
        public object Internal_GetRevisionLinks()
        {
            return this.revisionLinks;
        }

        [DispId(4467)]
        public void SetRevisionLinks(object argValue)
        {
            this.revisionLinks = (IInterfaceList)argValue;
        }

        /// <summary>
        /// Release notes are passed as a string, so unlike the other setters no cast is involved.
        /// </summary>
        [DispId(4798)]
        public string GetReleaseNotes()
        {
            return this.releaseNotes;
        }

        [DispId(4799)]
        public void SetReleaseNotes(string argValue)
        {
            this.releaseNotes = argValue;
        }

        /// <summary>
        /// Extends the base service check so that a query for "ScriptDirective" also reports
        /// support.
        /// </summary>
        protected override bool SupportsServiceImpl(string argServiceName)
        {
            return base.SupportsServiceImpl(argServiceName) || argServiceName == "ScriptDirective";
        }

        private DXP.TScriptAction action;

        private IEDMS_Vault vault;

        private DXP.IULB_Item item;

        private DXP.IULB_ItemRevision revision;

        private IInterfaceList addItemLinks;

        private IInterfaceList deleteItemLinks;

        private IInterfaceList revisionLinks;

        private IInterfaceList itemTags;

        private string releaseNotes;
    }
}
