/*
 * Holds the overwrite mode and the blank-fill and skip-part-choice options for a part import.
 */
using SingleComponentEditor.ViewModel.Common;

namespace SingleComponentEditor.ViewModel.PartSearch
{
   internal class PartImportSettings
   {
      public PartProviderOverwriteModeDialogResult Mode { get; set; }

      public bool IsFillOnlyExistingBlankParameters { get; set; }

      public bool IsSkipPartChoices { get; set; }
   }
}
