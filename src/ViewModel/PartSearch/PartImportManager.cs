/*
 * Runs the import-from-part dialog modally and collects what the user chose into a PartImportData.
 * It returns false and a null result when the dialog is cancelled. Otherwise it reads the chosen
 * name, description, source info and the checked parameters, symbols, footprints, simulations and
 * datasheets from the dialog's view model once the dialog has closed.
 */
using SingleComponentEditor.Model;
using SingleComponentEditor.Model.PartSearch;
using SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog;
using SingleComponentEditor.WpfView;

namespace SingleComponentEditor.ViewModel.PartSearch
{
   internal class PartImportManager
   {
      public bool GetImportData(ComponentModel componentModel, PartModel part, out PartImportData importInfo)
      {
         importInfo = null;
         var importViewModel = new ImportFromPartViewModel(componentModel, part);
         var importDialog = new WpfView.ImportFromPartDialog(importViewModel);

         var importDialogWindowResult = importDialog.ShowDialog();
         // Only an explicit false counts as cancellation; a null dialog result is treated like
         // acceptance.
         if (importDialogWindowResult == false)
         {
            return false;
         }

         var partDetails = importViewModel.PartDetails;
         var choosedName = importViewModel.ChoosedName;
         var chooseDescription = importViewModel.ChooseDescription;
         var sourceInfo = importViewModel.SourceInfo;
         var checkedParameters = importViewModel.CheckedParameters;
         var checkedSymbols = importViewModel.CheckedSymbols;
         var checkedFootprints = importViewModel.CheckedFootprints;
         var checkedSimulations = importViewModel.CheckedSimulations;
         var checkedDatasheets = importViewModel.CheckedDatasheets;
         importInfo = new PartImportData()
         {
            PartDetails = partDetails,
            Name = choosedName,
            Description = chooseDescription,
            SourceInfo = sourceInfo,
            Parameters = checkedParameters,
            Symbols = checkedSymbols,
            Footprints = checkedFootprints,
            Simulations = checkedSimulations,
            DataSheets = checkedDatasheets
         };
         return true;
      }
   }
}
