/*
 * Builds a tree of view models from a flat list in which each model names its parent by id. The
 * recursion starts from models whose parent id equals rootKey; with the default null, these are
 * the models that have a null parent id. Each model's id then becomes the key for its children.
 * The result is lazy, so subtrees are generated, and the full list rescanned, each time they are
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace SingleComponentEditor.ViewModel
{
   public class TreeItemViewModel<TModel>
   {
      public TModel Model { get; }
      public IEnumerable<TreeItemViewModel<TModel>> Children { get; }

      public TreeItemViewModel(TModel model, IEnumerable<TreeItemViewModel<TModel>> children = null)
      {
         Model = model;
         Children = children;
      }
   }

   internal static class TreeItemViewModelFactory
   {
      public static IEnumerable<TViewModel> GenerateTree<TModel, TViewModel>(IEnumerable<TModel> models,
         Func<TModel, string> idSelector, Func<TModel, string> parentIdSelector,
         Func<TModel, IEnumerable<TViewModel>, TViewModel> viewModelFactory, string rootKey = null)
      {
         // string.Equals matches null with null, e.g. models with parent ids null, "A" and "A"
         // yield one root whose two children come from the recursive call with key "A".
         var rootModels = models.Where(c => string.Equals(parentIdSelector(c), rootKey));
         foreach (var model in rootModels)
         {
            var childrenViewModels = GenerateTree(models, idSelector, parentIdSelector, viewModelFactory, idSelector(model));
            yield return viewModelFactory(model, childrenViewModels);
         }
      }
   }
}
