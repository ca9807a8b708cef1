/*
 * Backs the dialog that assigns unmapped part parameters to unused component template parameters.
 * When a mapping row changes, it calls UpdateAvailableTemplateParameters. That method rebuilds the
 * choice list as "-None-" plus every template name not already chosen by some row, so a template
 * taken by one row is no longer offered. After the dialog is confirmed, the caller runs Save,
 * which appends the new mappings to the library's Import Parameters option section when
 * UpdateGlobalOptionsOnSave is true, and then reads GetAssignedParameters to apply them.
 */
using Altium.Controls.Wpf;
using ComponentLib;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using DXP;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Model;
using SingleComponentEditor.Properties;

namespace SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog
{
    public class ParameterMappingConfigurationViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Always placed first in the choice list, ahead of the real template names.
        /// </summary>
        public const string EmptyTemplateDisplayValue = "-None-";

        public bool UpdateGlobalOptionsOnSave { get; set; } = true;

        public ObservableCollectionEx<ParameterMappingData> MappingsCollection { get; }
        public ObservableCollectionEx<string> AvailableTemplatesCollection { get; } = new ObservableCollectionEx<string>();

        private const string IntLibServerName = "IntegratedLibrary";
        private const string IntLibIniFileName = "LibraryBrowser.INI";

        private const string SectionImportParameters = "Import Parameters";
        private const string KeyImportParametersParameterName = "ParameterName";
        private const string KeyImportParametersParameterAlias = "ParameterAlias";
        private const string KeyImportParametersVisible = "Visible";
        private const string KeyImportParametersExclude = "Exclude";
        private const string KeyImportParametersSuffix = "Suffix";

        /// <summary>
        /// While true, callbacks from rows being constructed do nothing, because MappingsCollection
        /// and availableTemplates are not yet assigned at that point.
        /// </summary>
        bool isInitializing;
        private List<string> availableTemplates;

        public ParameterMappingConfigurationViewModel(List<ParameterItemViewModel> unmappedParameters, List<IComponentTemplateParameter> unusedTemplateParameters)
        {
            isInitializing = true;
            MappingsCollection = new ObservableCollectionEx<ParameterMappingData>(
               unmappedParameters.Select(par => new ParameterMappingData(par, ()=> UpdateAvailableTemplateParameters())));
            isInitializing = false;

            availableTemplates = unusedTemplateParameters.Select(par => par.GetName()).ToList();

            // The first real build, run once both collections exist.
            UpdateAvailableTemplateParameters();
        }

        public void Save()
        {
            // Save mapped params if requested
            if (UpdateGlobalOptionsOnSave)
            {
                IOptionsWriter optionsWriter = null;
                IOptionsManager optionsManager = DXP.IClientHelper.GetOptionsManager(DXP.GlobalVars.Client);
                // Without an options manager, nothing is written and no error is reported.
                if (optionsManager != null)
                {
                    optionsWriter = IOptionsManagerHelper.GetOptionsWriter(optionsManager, IntLibServerName);
                    SaveAssignedParameters(optionsWriter);
                }
            }
        }

        /// <returns>List of new mappings</returns>
        public List<ParameterMappingData> GetAssignedParameters()
        {
            // A null or empty template means the row was left unassigned. For example, rows B→"C"
            // and D→"" return only B.
            return MappingsCollection.Where(mapping => !string.IsNullOrEmpty(mapping.TemplateParameter)).ToList();            
        }

        private void UpdateAvailableTemplateParameters()
        {
            if (!isInitializing)
            {
                var templateParams = new List<string> { EmptyTemplateDisplayValue };
                // string.Equals here is ordinal and case-sensitive. For example, with templates
                // [C, E] and a row set to C, the list becomes ["-None-", "E"].
                templateParams.AddRange(availableTemplates.Where(templ => !MappingsCollection.Any(map => string.Equals(map.TemplateParameter, templ))));
                AvailableTemplatesCollection.ReplaceAll(templateParams);
            }
        }


        
        private void SaveAssignedParameters(IOptionsWriter optionsWriter)
        {
            if (optionsWriter == null)
                return;
            var assignedParameters = GetAssignedParameters();
            // The existing preference count becomes the next index, so new entries append. With 3
            // saved already, the first new keys are ParameterName3, ParameterAlias3 and so on.
            int savedParametersCount = SupplierHelper.SupplierManager.GetImportParameterPreferencesCount();

            foreach (var parameter in assignedParameters)
            {
                SaveParameter(optionsWriter, parameter, ref savedParametersCount);
            }
            (VaultHelper.ServerOptionsModule as IServerOptions)?.ReloadOptions();
        }

        private void SaveParameter(IOptionsWriter optionsWriter, ParameterMappingData mappingData, ref int savedParametersCount)
        {
            // do not save parameter with same key name
            var providerName = mappingData.ParameterItem.PartParameter.GetName();
            // Skips a provider name that already has a preference; the index is not advanced, so
            // the saved keys stay contiguous.
            if (SCH.ISupplierManagerHelper.FindImportParameterPreferences(SupplierHelper.SupplierManager, providerName) != null)
                return;

            // The row's Name was taken from PartParameter.GetName(), so it matches the name
            // checked above.
            optionsWriter.WriteString(SectionImportParameters, KeyImportParametersParameterName + savedParametersCount, mappingData.ParameterItem.Name);
            optionsWriter.WriteString(SectionImportParameters, KeyImportParametersParameterAlias + savedParametersCount, mappingData.TemplateParameter);
            // Each new entry is written as visible, not excluded and without a suffix.
            optionsWriter.WriteBoolean(SectionImportParameters, KeyImportParametersVisible + savedParametersCount, true);
            optionsWriter.WriteBoolean(SectionImportParameters, KeyImportParametersExclude + savedParametersCount, false);
            optionsWriter.WriteBoolean(SectionImportParameters, KeyImportParametersSuffix + savedParametersCount, false);
            // Incremented only after a full write, so the next entry gets the next free index.
            savedParametersCount++;
        }
    }
}
