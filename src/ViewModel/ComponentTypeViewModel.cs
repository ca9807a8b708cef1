/*
 * View models for component type tree nodes, reading each node's name and GUID from its tag model.
 * The "None" subclass has no model or children, which gives a selectable empty choice with a null
 * GUID.
 */
using System.Collections.Generic;
using DXP;


namespace SingleComponentEditor.ViewModel
{
   internal class ComponentTypeViewModel : TreeItemViewModel<IULB_Tag>
   {
      public ComponentTypeViewModel(IULB_Tag model, IEnumerable<ComponentTypeViewModel> children) : base(model, children)
      {
      }

      public virtual string Name => Model.GetHRID();
      public virtual string Guid => Model.GetGUID();
   }

   internal class ComponentTypeNoneViewModel : ComponentTypeViewModel
   {
      private const string NoneName = "None";

      /// <summary>
      /// Both model and children are null, so the overridden Name and Guid must never touch Model.
      /// </summary>
      public ComponentTypeNoneViewModel() : base(null, null) { }

      public override string Name => NoneName;
      public override string Guid => null;
   }
}
