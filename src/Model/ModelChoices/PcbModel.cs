using DXP;
using PCB;
using SingleComponentEditor.Infrastructure;

namespace SingleComponentEditor.Model.ModelChoices
{
    /// <summary>
    /// Footprint model choice. Its name and description live in the first component of the PCB
    /// library at AltPath.
    /// </summary>
    internal class PcbModel : ModelChoiceModel
    {
        private static readonly PcbComponentNameReaderWriter nameReaderWriter = new PcbComponentNameReaderWriter();
        private static readonly PcbComponentDescriptionReaderWriter descriptionReaderWriter = new PcbComponentDescriptionReaderWriter();

        public PcbModel(ComponentLib.IModelChoice modelChoice, LibraryComponent libraryComponent) : base(modelChoice, libraryComponent)
        {
        }

        public override string DocumentKind => "PCBLIB";

        protected override string GetModelName()
        {
            return nameReaderWriter.GetValue(AltPath);
        }

        protected override void SetModelName(string newName)
        {
            nameReaderWriter.SetValue(AltPath, newName);
        }

        public override string ModelNameForPreview => ModelName;

        public override string Description
        {
            get => descriptionReaderWriter.GetValue(AltPath);
            set => descriptionReaderWriter.SetValue(AltPath, value);
        }

        /// <summary>
        /// Reads or writes one field of the first IPCB_LibComponent in a library. If the PCB server
        /// already has the library open, that copy is used, so unsaved edits are seen. Otherwise
        /// the file on disk is used.
        /// </summary>
        private abstract class PcbComponentFieldReaderWriter
        {
            public abstract string DefaultValue { get; }
            public abstract string GetField(IPCB_LibComponent component);
            public abstract void SetField(IPCB_LibComponent component, string value);

            private string GetComponentField(IPCB_Library lib)
            {
                // The iterator is destroyed in the finally block, so it is released even on the
                // early return.
                var iterator = IPCB_LibraryHelper.LibraryIterator_Create(lib);
                try
                {
                    var pcbObject = IPCB_AbstractIteratorHelper.FirstPCBObject(iterator);
                    while (pcbObject != null)
                    {
                        if (pcbObject is IPCB_LibComponent component)
                        {
                            return GetField(component);
                        }

                        pcbObject = IPCB_AbstractIteratorHelper.NextPCBObject(iterator);
                    }
                }
                finally
                {
                    IPCB_LibraryHelper.LibraryIterator_Destroy(lib, ref iterator);
                }

                // A library with no component yields DefaultValue rather than null.
                return DefaultValue;
            }

            private void SetComponentField(IPCB_Library lib, string name)
            {
                var iterator = IPCB_LibraryHelper.LibraryIterator_Create(lib);
                try
                {
                    var pcbObject = IPCB_AbstractIteratorHelper.FirstPCBObject(iterator);
                    while (pcbObject != null)
                    {
                        if (pcbObject is IPCB_LibComponent component)
                        {
                            SetField(component, name);
                            // Only the first component is written. Any later components keep their
                            // old value.
                            return;
                        }

                        pcbObject = IPCB_AbstractIteratorHelper.NextPCBObject(iterator);
                    }
                }
                finally
                {
                    IPCB_LibraryHelper.LibraryIterator_Destroy(lib, ref iterator);
                }
            }

            private string GetComponentFieldFromFile(string filePath)
            {
                // Temporary library that is never shown. The nested finally blocks destroy the
                // loader before the library.
                var lib = IPCB_ServerInterfaceHelper.CreatePCBLibrary(PCB.GlobalVars.PCBServer);
                try
                {
                    var loader = IPCB_LibraryHelper.LibraryLoaderSaver_Create(lib);
                    try
                    {
                        loader.LoadFromFile(lib, filePath);
                        return GetComponentField(lib);
                    }
                    finally
                    {
                        IPCB_LibraryHelper.LibraryLoaderSaver_Destroy(lib, ref loader);
                    }
                }
                finally
                {
                    IPCB_ServerInterfaceHelper.DestroyPCBLibrary(PCB.GlobalVars.PCBServer, ref lib);
                }
            }

            public string GetValue(string filePath)
            {
                // The helpers below need PCB.GlobalVars.PCBServer, so start the PCB server if it
                // is not running yet.
                if (PCB.GlobalVars.PCBServer == null)
                {
                    DXP.GlobalVars.Client.StartServer("PCB");
                }

                var lib = IPCB_ServerInterfaceHelper.GetPCBLibraryByPath(PCB.GlobalVars.PCBServer, filePath);
                if (lib != null)
                {
                    return GetComponentField(lib);
                }

                return GetComponentFieldFromFile(filePath);
            }

            public void SetValue(string filePath, string value)
            {
                if (PCB.GlobalVars.PCBServer == null)
                {
                    DXP.GlobalVars.Client.StartServer("PCB");
                }

                var lib = IPCB_ServerInterfaceHelper.GetPCBLibraryByPath(PCB.GlobalVars.PCBServer, filePath);
                if (lib != null)
                {
                    // The open document is changed in memory and only marked modified. Nothing is
                    // written to disk here.
                    SetComponentField(lib, value);
                    var doc = IClientHelper.GetDocumentByPath(DXP.GlobalVars.Client, filePath);
                    doc.SetModified(true);
                    return;
                }

                // The library is not open, so it is loaded, changed and saved back to the same
                // path. If loading returns null, nothing is written and no error is raised.
                lib = IPCB_ServerInterfaceHelper.LoadPCBLibraryFromFile(PCB.GlobalVars.PCBServer, filePath);
                if (lib == null)
                {
                    return;
                }

                try
                {
                    SetComponentField(lib, value);
                    var loader = IPCB_LibraryHelper.LibraryLoaderSaver_Create(lib);
                    try
                    {
                        loader.SaveToFile(lib, filePath);
                    }
                    finally
                    {
                        IPCB_LibraryHelper.LibraryLoaderSaver_Destroy(lib, ref loader);
                    }
                }
                finally
                {
                    IPCB_ServerInterfaceHelper.DestroyPCBLibrary(PCB.GlobalVars.PCBServer, ref lib);
                }
            }

            /// <summary>
            /// Always reads the file on disk and ignores edits in an open document.
            /// </summary>
            public string GetValueFromFile(string filePath)
            {
                return GetComponentFieldFromFile(filePath);
            }
        }

        private class PcbComponentNameReaderWriter : PcbComponentFieldReaderWriter
        {
            /// <summary>
            /// Returned when the library holds no component.
            /// </summary>
            public override string DefaultValue => "PCBComponent";

            public override string GetField(IPCB_LibComponent component)
            {
                return component.GetState_Pattern();
            }

            public override void SetField(IPCB_LibComponent component, string value)
            {
                component.SetState_Pattern(value);
            }
        }

        private class PcbComponentDescriptionReaderWriter : PcbComponentFieldReaderWriter
        {
            public override string DefaultValue => "";

            public override string GetField(IPCB_LibComponent component)
            {
                return component.GetState_Description();
            }

            public override void SetField(IPCB_LibComponent component, string value)
            {
                component.SetState_Description(value);
            }
        }
    }
}
