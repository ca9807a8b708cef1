/*
 * View models for release and revision dialogs. Template choices share a base that compares items
 * by name and displays that name, and a "None" entry has a null GUID. The release notes view model
 * takes its title and lifecycle-keeping support from the preparer worker. It fills in revision
 * details only when the advanced section is expanded.
 */
using System;
using SingleComponentEditor.WpfView;
using Altium.Controls.Wpf.Dialogs;
using SingleComponentEditor.Model.Releaser.Preparers;


namespace SingleComponentEditor.ViewModel
{
   internal abstract class NameGuidViewModel : DevExpress.Mvvm.BindableBase
   {
      public abstract string Name { get; }

      public abstract string Guid { get; }

      public override string ToString()
      {
         return Name;
      }

      /// <summary>
      /// Equality uses Name alone, so items with different GUIDs but the same name are equal;
      /// GetHashCode also hashes only Name, which keeps the two consistent.
      /// </summary>
      public override bool Equals(object obj)
      {
         return obj is NameGuidViewModel item && Name == item.Name;
      }

      public override int GetHashCode()
      {
         return DXP.Utils.GetFxHashCode(Name);
      }
   }

   internal class TemplateViewModel : NameGuidViewModel
   {
      private readonly Model.TemplateModel model;

      public TemplateViewModel(Model.TemplateModel model)
      {
         this.model = model;
      }

      public override string Name => model.Name;

      public override string Guid => model.RevisionGuid;
   }

   /// <summary>
   /// Equals any other item named "None", since equality ignores GUIDs.
   /// </summary>
   internal class TemplateNoneViewModel : NameGuidViewModel
   {
      private const string NoneName = "None";

      public override string Name => NoneName;
      public override string Guid => null;
   }

   internal class ReleaseNotesViewModel : ViewModelBase
   {
      private const string TitlePrefix = "Edit Revision for Item ";

      private readonly PreparerAsyncWorker worker;
      public bool AdvancedOpen { get; private set; }

      public string Title { get; }
      public string ReleaseNotes { get; set; }
      public string ComponentName { get; set; }
      public string RevisionName { get; private set; }
      public string Description { get; set; }
      public bool TextIsFocused { get; set; } = true;
      public bool KeepLifecycleState { get; set; }
      public bool KeepLifecycleStateSupport { get; set; }

      public ReleaseNotesViewModel(PreparerAsyncWorker worker, string componentName)
      {
         this.worker = worker;
         ComponentName = componentName;
         Title = TitlePrefix + componentName;
         // Keeping the lifecycle state is offered only when the component already has a revision
         // and the vault reports the feature.
         KeepLifecycleStateSupport = worker.Component.HasRevision && worker.Vault.IsFeatureSupported("KeepLifecycleStateSupport");
      }

      /// <summary>
      /// Expand the dialog, be prepared to wait for the revision
      /// </summary>
      public void Expand()
      {
         if (AdvancedOpen)
         {
            return;
         }
         // Blocks until the worker delivers the revision. A null result leaves AdvancedOpen false,
         // so a later Expand call tries again.
         var newRevision = worker.WaitRevision();
         if (newRevision == null)
         {
            return;
         }
         ComponentName = newRevision.GetName();
         RevisionName = newRevision.GetHRID();
         Description = newRevision.GetDescription();
         AdvancedOpen = true;
         OnPropertyChanged(nameof(RevisionName));
         OnPropertyChanged(nameof(Description));
         OnPropertyChanged(nameof(ComponentName));
      }
   }
}
