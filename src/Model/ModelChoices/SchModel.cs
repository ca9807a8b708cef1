/*
 * Exposes the name and description of the schematic library component stored at AltPath as
 * properties of this model choice. All reads and writes go through two static reader/writers
 * shared by every SchModel. Each one first looks for the library already open in the schematic
 * server and edits its first component in place. Otherwise reads use a component info reader on
 * the file, and writes load, edit and save a temporary library object. The schematic server is
 * started on demand before either route is taken.
 */
using DXP;
using SCH;
using SingleComponentEditor.Infrastructure;

namespace SingleComponentEditor.Model.ModelChoices
{
    internal class SchModel : ModelChoiceModel
    {
        /// <summary>
        /// These hold no per-instance state; every call passes the file path, so one instance of
        /// each can serve all models.
        /// </summary>
        private static readonly SchComponentNameReaderWriter nameReaderWriter = new SchComponentNameReaderWriter();
        private static readonly SchComponentDescriptionReaderWriter descriptionReaderWriter = new SchComponentDescriptionReaderWriter();

        public SchModel(ComponentLib.IModelChoice modelChoice, LibraryComponent libraryComponent) : base(modelChoice, libraryComponent)
        {
        }

        public override string DocumentKind => "SCHLIB";

        protected override string GetModelName()
        {
            // Returns the first component's library reference, or "Component_1" when the library
            // holds no component.
            return nameReaderWriter.GetValue(AltPath);
        }

        protected override void SetModelName(string newName)
        {
            nameReaderWriter.SetValue(AltPath, newName);
        }

        /// <summary>
        /// The preview shows the same name that ModelName reports, with no transformation.
        /// </summary>
        public override string ModelNameForPreview => ModelName;

        public override string Description
        {
            get => descriptionReaderWriter.GetValue(AltPath);
            set => descriptionReaderWriter.SetValue(AltPath, value);
        }

        /// <summary>
        /// Subclasses supply how one field is read from a live component or from an info record
        /// read off disk, how it is written, and a fallback value. This base class handles finding
        /// the component, choosing between the open document and the file, and releasing server
        /// resources.
        /// </summary>
        private abstract class SchComponentFieldReaderWriter
        {
            public abstract string DefaultValue { get; }
            public abstract string GetField(ISch_Component component);
            public abstract string GetField(IComponentInfo componentInfo);
            public abstract void SetField(ISch_Component component, string value);

            private string GetComponentField(ISch_Lib lib)
            {
                var iterator = ISch_LibHelper.SchLibIterator_Create(lib);
                try
                {
                    // The object set filter makes the iterator yield only components, so the cast
                    // below fails only when there is no component at all.
                    ISch_IteratorHelper.AddFilter_ObjectSet(iterator, new TObjectSet((TObjectId)ObjectId.Component));
                    var component = ISch_IteratorHelper.FirstSchObject(iterator) as ISch_Component;
                    // The loop body returns on its first pass, so only the first component in the
                    // library is ever read.
                    while (component != null)
                    {
                        return GetField(component);
                    }
                }
                finally
                {
                    // Runs even after the return inside the try, so the iterator is destroyed on
                    // every exit path.
                    ISch_BasicContainerHelper.SchIterator_Destroy(lib, ref iterator);
                }

                // Reached when the library contains no component.
                return DefaultValue;
            }

            private void SetComponentField(ISch_Lib lib, string value)
            {
                var iterator = ISch_LibHelper.SchLibIterator_Create(lib);
                try
                {
                    ISch_IteratorHelper.AddFilter_ObjectSet(iterator, new TObjectSet((TObjectId)ObjectId.Component));
                    var component = ISch_IteratorHelper.FirstSchObject(iterator) as ISch_Component;
                    // As in the getter, only the first component is changed; an empty library is
                    // left untouched.
                    while (component != null)
                    {
                        SetField(component, value);
                        return;
                    }
                }
                finally
                {
                    ISch_BasicContainerHelper.SchIterator_Destroy(lib, ref iterator);
                }
            }

            private string GetComponentFieldFromFile(string filePath)
            {
                // Reads component records straight from the file without opening it as a document.
                var compInfoReader = ISch_ServerInterfaceHelper.CreateLibCompInfoReader(SCH.GlobalVars.SchServer, filePath );
                
                try
                {
                    compInfoReader.ReadAllComponentInfo();

                    // Only record 0 is used; an empty file or a null record falls through to
                    // DefaultValue.
                    if (compInfoReader.NumComponentInfos() > 0)
                    {
                        var compInfo = ILibCompInfoReaderHelper.GetState_ComponentInfo(compInfoReader, 0);
                        if (compInfo != null)
                        {
                            return GetField(compInfo);
                        }
                    }
                }
                finally
                {
                    ISch_ServerInterfaceHelper.DestroyCompInfoReader(SCH.GlobalVars.SchServer, ref compInfoReader);
                }

                return DefaultValue;
            }

            public string GetValue(string filePath)
            {
                // The server must be running for the document lookup below, so it is started on
                // first use.
                if (SCH.GlobalVars.SchServer == null)
                {
                    DXP.GlobalVars.Client.StartServer("SCH");
                }

                var doc = ISch_ServerInterfaceHelper.GetSchDocumentByPath(SCH.GlobalVars.SchServer, filePath);
                // An open library takes priority over the file on disk, so unsaved edits are the
                // ones reported.
                if (doc is ISch_Lib lib)
                {
                    return GetComponentField(lib);
                }

                return GetComponentFieldFromFile(filePath);
            }

            public void SetValue(string filePath, string value)
            {
                if (SCH.GlobalVars.SchServer == null)
                {
                    DXP.GlobalVars.Client.StartServer("SCH");
                }

                var doc = ISch_ServerInterfaceHelper.GetSchDocumentByPath(SCH.GlobalVars.SchServer, filePath);
                if (doc is ISch_Lib lib)
                {
                    SetComponentField(lib, value);
                    // The change is only marked as modified, not written to disk, leaving saving
                    // to the user.
                    var serverDocument = IClientHelper.GetDocumentByPath(DXP.GlobalVars.Client, filePath);
                    serverDocument.SetModified(true);
                    return;
                }

                // When the library is not open, a temporary one is loaded, edited and saved back,
                // and it is destroyed in the finally block even if loading or saving throws.
                lib = ISch_ServerInterfaceHelper.CreateSchLibrary(SCH.GlobalVars.SchServer);
                try
                {
                    lib.LoadFromFile(filePath);
                    SetComponentField(lib, value);
                    lib.SaveToFile(filePath);
                }
                finally
                {
                    ISch_ServerInterfaceHelper.DestroySchLibrary(SCH.GlobalVars.SchServer, ref lib);
                }
            }

            /// <summary>
            /// Unlike GetValue, this ignores any open document and always reports what is stored on
            /// disk.
            /// </summary>
            public string GetValueFromFile(string filePath)
            {
                return GetComponentFieldFromFile(filePath);
            }
        }

        private class SchComponentNameReaderWriter : SchComponentFieldReaderWriter
        {
            public override string DefaultValue => "Component_1";

            public override string GetField(ISch_Component component)
            {
                return component.GetState_LibReference();
            }

            public override string GetField(IComponentInfo componentInfo)
            {
                return componentInfo.GetState_CompName();
            }

            /// <summary>
            /// Renaming also sets the comment parameter's text to the new name when the component
            /// has one.
            /// </summary>
            public override void SetField(ISch_Component component, string name)
            {
                component.SetState_LibReference(name);
                var parameter = ISch_ComponentHelper.GetState_SchComment(component);
                parameter?.SetState_Text(name);
            }
        }

        private class SchComponentDescriptionReaderWriter : SchComponentFieldReaderWriter
        {
            public override string DefaultValue => "";

            public override string GetField(ISch_Component component)
            {
                return component.GetState_ComponentDescription();
            }

            public override string GetField(IComponentInfo componentInfo)
            {
                return componentInfo.GetState_Description();
            }

            public override void SetField(ISch_Component component, string value)
            {
                component.SetState_ComponentDescription(value);
            }
        }
    }
}
