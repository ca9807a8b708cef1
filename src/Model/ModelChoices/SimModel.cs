/*
 * Wraps a simulation model choice whose data lives in a sim model file at AltPath, reading and
 * writing its name, description and model file name through reader/writer helpers that open the
 * file only when it is not already open. When an internal option is set, showing the document runs
 * an edit round trip instead of the base behaviour. It builds a temporary schematic component with
 * a SIM implementation, copies in the component's parameters and pin map, and opens the SIM
 * server's model editor. On confirmation it writes the port map, parameter changes and file fields
 * back, then saves; the temporary component is destroyed after the editor step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ComponentLib;
using DevExpress.Mvvm;
using DXP;
using EDP;
using SCH;
using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.ViewModel.Messages;
using GlobalVars = DXP.GlobalVars;
using Utils = DXP.Utils;

namespace SingleComponentEditor.Model.ModelChoices
{
    internal class SimModel : ModelChoiceModel
    {
        /// <summary>
        /// Read once at construction; a missing option counts as disabled because OptionExists is
        /// checked before ReadBoolean.
        /// </summary>
        private readonly bool isNewSimModelDialogEnabled;
        /// <summary>
        /// Snapshot of the library component's parameters taken before editing, keyed
        /// case-insensitively; the edited parameters are compared against it.
        /// </summary>
        private readonly Dictionary<string, string> parametersBeforeEdit =
            new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Port map the new implementation has before the model choice's map is applied, used to
        /// tell whether the user changed it.
        /// </summary>
        private string defaultPortMap = string.Empty;

        public SimModel(IModelChoice modelChoice, LibraryComponent libraryComponent)
            : base(modelChoice, libraryComponent)
        {
            var internalOptions = GlobalVars.Client.GetInternalOptions();
            isNewSimModelDialogEnabled = internalOptions.OptionExists("Simulation.NewSimModelDialogForServerComponent") && internalOptions.ReadBoolean("Simulation.NewSimModelDialogForServerComponent");
        }
        
        public override string DocumentKind => "SimModel".ToUpper();

        /// <summary>
        /// Order matters here: the default port map must be captured before
        /// SetImplementationPortMap overwrites it, and SetSchComponentParameters must fill the
        /// snapshot before the editor runs so that SetComponentModelParameters can diff against it.
        /// </summary>
        protected override void ShowDocument(IServerDocument2 document)
        {
            if (!isNewSimModelDialogEnabled)
            {
                base.ShowDocument(document);
                return;
            }
            
            var component = GetOrCreateSchComponent();
            var implementation = component?.AddSchImplementation();
            // With no schematic server or component there is nothing to edit, and the method
            // returns without destroying anything.
            if (implementation == null)
            {
                return;
            }
            
            var simModelFile = (document as ISimModelImplementationDocument)?.GetSimModelFile();
            InitSimImplementation(implementation, simModelFile, document.GetFileName());
            SetSchComponentParameters(component);
            
            StoreDefaultPortMap(implementation);
            SetImplementationPortMap(implementation);
            // The editor opens in new-model mode; only a true result writes anything back, so a
            // cancel or a missing editor discards the edits.
            if (GetModelEditor()?.EditModel(implementation, component, TModelEditContext.meNew) == true)
            {
                SetModelPortMap(implementation);
                SetComponentModelParameters(component, out var movedParameters);
                SetImplementationFileParameters(simModelFile, implementation, movedParameters);
                ExtractModelForServer(document);
                UpdateDocumentDisplayName(document, implementation.GetState_ModelName());
                SaveDocument(document);
            }

            // The component only serves the editor and is destroyed whether or not the edit was
            // accepted.
            DestroyComponent(component);
        }

        protected override string GetModelName()
        {
            return nameReaderWriter.GetValue(AltPath);
        }

        protected override void SetModelName(string newName)
        {
            nameReaderWriter.SetValue(AltPath, newName);
        }

        public override string ModelNameForPreview => string.Empty;
        public override string Description
        {
            get => descriptionReaderWriter.GetValue(AltPath);
            set => descriptionReaderWriter.SetValue(AltPath, value);
        }
        /// <summary>
        /// The single dependency is the model file name stored inside the sim model file, read
        /// through the same open-if-needed path as the name.
        /// </summary>
        public override string[] DependentFiles => [ModelFilename];
        
		private string ModelFilename => modelFilenameReaderWriter.GetValue(AltPath);

        /// <summary>
        /// Prefers the component's SCHLIB symbol, loaded from its library path when AltPath is set
        /// and otherwise from its vault revision; if neither yields a component, an empty one is
        /// created. With no SCHLIB choice both GUIDs are null, so the revision lookup returns null
        /// and creation follows.
        /// </summary>
        private ISch_Component GetOrCreateSchComponent()
        {
            var model = GetSymbolModel();
            var component = model?.AltPath != default
                ? GetSchComponentByLibPath(model.ModelName, model.AltPath)
                : GetSchComponentByRevision(model?.VaultGuid, model?.RevisionGuid);
            return component ?? CreateSchComponent();
        }
        
        /// <summary>
        /// Only the first choice of kind "SCHLIB" is used; returns null when there is none.
        /// </summary>
        private ModelChoiceModel GetSymbolModel()
        {
            var modelChoice = LibraryComponent.Component.ModelChoices().AsEnumerable()
                .FirstOrDefault(x => x.GetRequiredModel().GetModelKind() == "SCHLIB");
            return modelChoice != null ? ModelHelper.SchModelHelper.Create(modelChoice, LibraryComponent) : null;
        }

        /// <summary>
        /// Returns null on an empty GUID, an unknown vault or revision, or a failed lookup of the
        /// released SchLib file.
        /// </summary>
        private ISch_Component GetSchComponentByRevision(string vaultGuid, string revisionGuid)
        {
            if (string.IsNullOrEmpty(vaultGuid) || string.IsNullOrEmpty(revisionGuid))
            {
                return null;
            }
            
            var vaultManager = EDP.Utils.GetVaultManager();
            var vault = vaultManager.GetInstalledVaultByGUID(vaultGuid);
            var revision = vault?.ItemRevisionByGUID(revisionGuid);
            if (revision == null)
            {
                return null;
            }
            
            var vaultFileCache = EDP.Utils.GetEDMS_VaultFileCache();
            var fileResult = vaultFileCache.FindFirstFilePath(vault, revision, TULB_ReleasedFileType.ULB_ReleasedFileTypeReleasedFiles, "SchLib");
            if (fileResult.GetSuccess())
            {
                var schLibFilePath =  fileResult.GetFilePath();
                // The symbol name is the file name without its extension, so a path ending in
                // Res.SchLib loads the symbol named Res.
                var symbolName = Path.GetFileNameWithoutExtension(schLibFilePath);
                return GetSchComponentByLibPath(symbolName, schLibFilePath);
            }

            return null;
        }

        private ISch_Component GetSchComponentByLibPath(string symbolName, string schLibFilePath)
        {
            // A path that does not exist on disk yields null, which lets the caller fall back to
            // creating a component.
            if (File.Exists(schLibFilePath))
            {
                return SCH.GlobalVars.SchServer
                    ?.LoadComponentFromLibrary(symbolName, schLibFilePath);
            }

            return null;
        }

        /// <summary>
        /// Builds a bare component through the object factory, adds a part and then deletes the
        /// part at index 0, and blanks the designator text.
        /// </summary>
        private ISch_Component CreateSchComponent()
        {
            var component = SCH.GlobalVars.SchServer
                ?.SchObjectFactory(TObjectId.eSchComponent, TObjectCreationMode.eFastCreate) as ISch_Component;
            if (component == null)
            {
                return null;
            }

            component.AddPart();
            component.DeletePart(0);
            component.GetState_SchDesignator()?.SetState_Text(string.Empty);
            return component;
        }

        /// <summary>
        /// Marks the implementation as the current SIM model and links it to the model file. The
        /// link path is the sim document's folder combined with the file name stored in the sim
        /// file: a document at lib\R1.SimModel that names r.mdl gives lib\r.mdl. If either part is
        /// empty, the link location is empty.
        /// </summary>
        private void InitSimImplementation(ISch_Implementation implementation, IImplementationFile implementationFile,
            string documentFileName)
        {
            implementation.SetState_ModelType("SIM");
            implementation.SetState_IsCurrent(true);

            var documentPath = Path.GetDirectoryName(documentFileName);
            var nameOfModelInFile = implementationFile.GetModelFilename();
            var modelFileName = string.Empty;
            if (!string.IsNullOrEmpty(documentPath) && !string.IsNullOrEmpty(nameOfModelInFile))
            {
                modelFileName = Path.Combine(documentPath, nameOfModelInFile);
            }
            
            var modelName = implementationFile.GetModelName();
            implementation.SetState_ModelName(modelName);
            implementation.AddDataFileLink(modelName, modelFileName, "mdl");
            
            var parameterCount = implementationFile.GetParameterCount();
            const int simImplementationFileExceptionParameterCount = 2;
            // Parameters are copied one by one into the implementation, except when the file holds
            // exactly two, in which case none are copied.
            if (parameterCount != simImplementationFileExceptionParameterCount)
            {
                for (var i = 0; i < parameterCount; i++)
                {
                    var parameterName = implementationFile.GetParameterName(i);
                    var parameterValue = implementationFile.GetParameterValue(i);
                    var parameter = CreateSchParameter(parameterName, parameterValue);
                    implementation.AddSchObject(parameter);
                }
            }
        }

        /// <summary>
        /// Creates an editable, string-typed parameter; returns null when no schematic server is
        /// available.
        /// </summary>
        private ISch_Parameter CreateSchParameter(string name, string value)
        {
            var parameter = SCH.GlobalVars.SchServer
                ?.SchObjectFactory(TObjectId.eParameter, TObjectCreationMode.eFastCreate) as ISch_Parameter;
            if (parameter == null)
            {
                return null;
            }
            
            parameter.SetState_Name(name);
            parameter.SetState_Text(value);
            parameter.SetState_ParamType(TParameterType.eParameterType_String);
            parameter.SetState_ReadOnlyState(TParameter_ReadOnlyState.eParameter_Editable);

            return parameter;
        }
        
        /// <summary>
        /// Copies every component parameter onto the schematic component and records the first
        /// value seen for each name in the snapshot. A later duplicate name, even one differing
        /// only in case, is still added to the component but not to the snapshot.
        /// </summary>
        private void SetSchComponentParameters(ISch_Component schComponent)
        {
            parametersBeforeEdit.Clear();
            var parameters = LibraryComponent.Component.Parameters();
            for (var i = 0; i < parameters.Count(); i++)
            {
                var parameter = parameters.Get(i);
                var name = parameter.GetName();
                var value = parameter.GetValue();
                var schParameter = CreateSchParameter(name, value);
                schComponent.AddSchObject(schParameter);
                if (!parametersBeforeEdit.ContainsKey(name))
                {
                    parametersBeforeEdit.Add(name, value);
                }
            }
        }

        private void StoreDefaultPortMap(ISch_Implementation implementation)
        {
            defaultPortMap = implementation.GetState_MapAsString();
        }

        private void SetImplementationPortMap(ISch_Implementation implementation)
        {
            implementation.SetState_MapAsString(ModelChoice.GetMapAsString());
        }

        /// <summary>
        /// Starts the SIM server on demand when it is not loaded yet; the result is null if the
        /// module does not implement IModelEditor.
        /// </summary>
        private IModelEditor GetModelEditor()
        {
            var client = GlobalVars.Client;
            var serverModule = client.GetServerModuleByName("SIM");
            if (serverModule == default)
            {
                client.StartServer("SIM");
                serverModule = client.GetServerModuleByName("SIM");
            }

            return serverModule as IModelEditor;
        }
        
        /// <summary>
        /// Stores an empty map on the model choice when the edited map equals the default, so only
        /// a customised map is kept; a message then tells listeners that the component's pin
        /// mapping changed.
        /// </summary>
        private void SetModelPortMap(ISch_Implementation implementation)
        {
            var mapAsString = implementation.GetState_MapAsString();
            if (mapAsString == defaultPortMap)
            {
                mapAsString = string.Empty;
            }
            ModelChoice.SetMapAsString(mapAsString);
            Messenger.Default.Send(new ComponentPinMappingModifiedMessage(LibraryComponent.Component));
        }

        /// <summary>
        /// Compares the edited schematic parameters with the snapshot by case-insensitive name,
        /// while values are compared case-sensitively. For a snapshot {A=1, B=2} and edited {a=1,
        /// B=3, C=4}, A is unchanged, B is reported Changed with value 3, C is Added and returned
        /// in movedToComponentParameters, and nothing is Removed.
        /// </summary>
        private void SetComponentModelParameters(ISch_Component schComponent, out Dictionary<string, string> movedToComponentParameters)
        {
            var currentParameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var parameter in GetSchParameters(schComponent))
            {
                var name = parameter.GetState_Name();
                var value = parameter.GetState_Text();
                if (!currentParameters.ContainsKey(name))
                {
                    currentParameters.Add(name, value);
                }
            }

            var addedParameters = currentParameters.Where(x => !parametersBeforeEdit.ContainsKey(x.Key));
            var removedParameters = parametersBeforeEdit.Where(x => !currentParameters.ContainsKey(x.Key));
            var changedParameters = 
                currentParameters.Where(x => parametersBeforeEdit.TryGetValue(x.Key, out var value) && value != x.Value);

            movedToComponentParameters = addedParameters.ToDictionary(x => x.Key, x => x.Value);
            var changeList = addedParameters.Select(x => new ComponentParameterListChangedMessage.Parameter
                {
                    Name = x.Key,
                    Value = x.Value,
                    ChangeType = ComponentParameterListChangedMessage.ChangeType.Added
                })
                .ToList();
            changeList.AddRange(removedParameters.Select(x => new ComponentParameterListChangedMessage.Parameter
            {
                Name = x.Key,
                Value = x.Value,
                ChangeType = ComponentParameterListChangedMessage.ChangeType.Removed
            }));
            changeList.AddRange(changedParameters.Select(x => new ComponentParameterListChangedMessage.Parameter
            {
                Name = x.Key,
                Value = x.Value,
                ChangeType = ComponentParameterListChangedMessage.ChangeType.Changed
            }));

            // One message carries all added, removed and changed entries, in that order.
            Messenger.Default.Send(new ComponentParameterListChangedMessage(LibraryComponent.Component, changeList));
        }
        
        /// <summary>
        /// Rewrites the sim file from the implementation: the name, type SIM, and the first data
        /// file link's location, or an empty name when there is no link. It then writes the
        /// implementation's parameters, followed by the added component parameters.
        /// </summary>
        private void SetImplementationFileParameters(IImplementationFile implementationFile, ISch_Implementation implementation, Dictionary<string, string> movedToComponentParameters)
        {
            var modelFilename = implementation.GetState_DatafileLinkCount() == 0 
                ? string.Empty 
                : implementation.GetState_SchDatafileLink(0).GetState_Location();
            
            implementationFile.SetModelName(implementation.GetState_ModelName());
            implementationFile.SetModelType("SIM");
            implementationFile.SetModelFilename(modelFilename);
            // Clearing first means parameters deleted in the editor do not survive in the file.
            implementationFile.ClearParameters();

            foreach (var parameter in GetSchParameters(implementation))
            {
                implementationFile.SetParameterValueByName(parameter.GetState_Name(), parameter.GetState_Text());
            }

            // These are written after the implementation's own parameters, so for a shared name
            // this value is the last one set.
            foreach (var parameter in movedToComponentParameters)
            {
                implementationFile.SetParameterValueByName(parameter.Key, parameter.Value);
            }
        }

        /// <summary>
        /// Yields first-level parameter children only; the loop stops at the first object that is
        /// not a parameter, including null.
        /// </summary>
        private IEnumerable<ISch_Parameter> GetSchParameters(ISch_BasicContainer container)
        {
            var iterator = container.SchIterator_Create();
            iterator.SetState_IterationDepth(TIterationDepth.eIterateFirstLevel);
            iterator.AddFilter_ObjectSet(new TObjectSet(TObjectId.eParameter));
            try
            {
                for (var schObject = iterator.FirstSchObject();
                     schObject is ISch_Parameter parameter;
                     schObject = iterator.NextSchObject())
                {
                    yield return parameter;
                }
            }
            finally
            {
                // Because this is in an iterator's finally block, the iterator is destroyed both
                // when enumeration ends and when a foreach over the result stops early and
                // disposes it.
                container.SchIterator_Destroy(ref iterator);
            }
        }
        
        private void ExtractModelForServer(IServerDocument document)
        {
            // Asks the SIM module to extract the model for server use, passing the document's
            // first view.
            Utils.MessageRouterSendCommandToModule("SIM:ExtractModelForServer", string.Empty, document.GetView(0));
        }

        private void UpdateDocumentDisplayName(IServerDocument2 document, string displayName)
        {
            document.SetDisplayName(displayName);
            UpdateDocumentInProjectTree(document);
        }

        private void UpdateDocumentInProjectTree(IServerDocument document)
        {
            // Broadcasts a document notification with code 1, named here as the document-modified
            // code, after the display name change.
            const int documentModifiedNotificationCode = 1;
            var notification = new DocumentNotification(documentModifiedNotificationCode, document);
            GlobalVars.Client?.BroadcastNotification(notification);
        }
        
        private void SaveDocument(IServerDocument document)
        {
            // Saving goes through a WorkspaceManager command whose parameter string names this
            // document's file.
            Utils.MessageRouterSendCommandToModule("WorkspaceManager:SaveObject", $"ObjectKind=DocumentList|SaveMode=Standard|Document1={document.GetFileName()}", GlobalVars.Client?.GetCurrentView());
        }
        
        private void DestroyComponent(ISch_Component schComponent)
        {
            // DestroySchObject takes its argument by ref as ISch_BasicContainer, so the component
            // is first assigned to a local of that type.
            ISch_BasicContainer container = schComponent;
            SCH.GlobalVars.SchServer?.DestroySchObject(ref container);
        }
        
        #region From models external readers and writers
        
        /// <summary>
        /// Helpers shared by all instances; each one selects a single field of the sim model file
        /// at a given path.
        /// </summary>
        private static readonly SimComponentNameReaderWriter nameReaderWriter = new();
        private static readonly SimComponentDescriptionReaderWriter descriptionReaderWriter = new();
        private static readonly SimComponentModelFilenameReaderWriter modelFilenameReaderWriter = new();

        /// <summary>
        /// Base for reading or writing one field of a sim model file: subclasses only choose the
        /// field, while GetValue and SetValue handle opening and closing.
        /// </summary>
        private abstract class SimComponentFieldReaderWriter
        {
            public abstract string GetField(IImplementationFile simModelFile);
            public abstract void SetField(IImplementationFile simModelFile, string value);

            /// <summary>
            /// Reuses a document already open in the client; otherwise it opens the file as
            /// SimModel for this read only and closes it afterwards, leaving an already open
            /// document open.
            /// </summary>
            public string GetValue(string filePath)
            {
                var document = GlobalVars.Client.GetDocumentByPath(filePath);
                var isDocumentAlreadyOpen = document != null;
                if (!isDocumentAlreadyOpen)
                {
                    document = GlobalVars.Client.OpenDocument("SimModel", filePath);
                }

                var simModelFile = (document as ISimModelImplementationDocument)?.GetSimModelFile();
                var value = GetField(simModelFile);
                if (!isDocumentAlreadyOpen)
                {
                    GlobalVars.Client.CloseDocument(document);
                }
                return value;
            }

            /// <summary>
            /// An already open document is only marked modified and is not saved here; a document
            /// opened by this call is saved back to its path and closed at once.
            /// </summary>
            public void SetValue(string filePath, string value)
            {
                var document = GlobalVars.Client.GetDocumentByPath(filePath);
                var isDocumentAlreadyOpen = document != null;
                if (document == null)
                {
                    document = GlobalVars.Client.OpenDocument("SimModel", filePath);
                }

                var simModelFile = (document as ISimModelImplementationDocument)?.GetSimModelFile();
                SetField(simModelFile, value);

                if (isDocumentAlreadyOpen)
                {
                    document.SetModified(true);
                }
                else
                {
                    simModelFile.SaveToFile(filePath);
                    GlobalVars.Client.CloseDocument(document);
                }
            }
        }

        private class SimComponentNameReaderWriter : SimComponentFieldReaderWriter
        {
            public override string GetField(IImplementationFile simModelFile)
            {
                return simModelFile.GetModelName();
            }

            public override void SetField(IImplementationFile simModelFile, string value)
            {
                simModelFile.SetModelName(value);
            }
        }

        private class SimComponentDescriptionReaderWriter : SimComponentFieldReaderWriter
        {
            public override string GetField(IImplementationFile simModelFile)
            {
                return simModelFile.GetDescription();
            }

            public override void SetField(IImplementationFile simModelFile, string value)
            {
                simModelFile.SetDescription(value);
            }
        }

        private class SimComponentModelFilenameReaderWriter : SimComponentFieldReaderWriter
        {
            public override string GetField(IImplementationFile simModelFile)
            {
                return simModelFile.GetModelFilename();
            }

            public override void SetField(IImplementationFile simModelFile, string value)
            {
                simModelFile.SetModelFilename(value);
            }
        }
        
        #endregion
    }
}
