/*
 * Base view model for a checkable import aspect, such as a parameter or model offered by the
 * import dialog. It tracks whether the check state was set by the user or by code. A setter call
 * always marks it manual, and SetChecked overrides that mark afterwards.
 */
using Altium.Controls.Wpf.Dialogs;
using SCH;
using SingleComponentEditor.Infrastructure.Interfaces;

namespace SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog;

public abstract class AspectItemBase : ViewModelBase, IAspectItemBase
{
   public abstract ImportAspectItemAction? Action { get; }
   private bool isChecked;

   public bool IsChecked
   {
      get => isChecked;
      set
      {
         // Action is announced as well, so bindings re-read it after the check state changes.
         SetAndNotifyChangedProperties(ref isChecked, value, nameof(IsChecked), nameof(Action));
         IsManuallyChecked = true;
      }
   }

   public bool IsManuallyChecked { get; private set; }

   /// <summary>
   /// A null isManualSet counts as a programmatic change, so the manual flag ends up false.
   /// </summary>
   public void SetChecked(bool isChecked, bool? isManualSet = null)
   {
      IsChecked = isChecked;
      if (isManualSet.HasValue)
      {
         IsManuallyChecked = isManualSet.Value;
      }
      else
      {
         IsManuallyChecked = false;
      }
   }

   public bool IsEnabled { get; set; } = true;
}
