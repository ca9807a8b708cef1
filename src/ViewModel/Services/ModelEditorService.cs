using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SingleComponentEditor.ViewModel.ModelEditor;

namespace SingleComponentEditor.ViewModel.Services
{
    // Finds the model tile under the mouse: the nearest element up the visual tree whose data context is a model editor.
    internal class ModelEditorService : IModelEditorService
    {
        public IModelEditorViewModel GetEditorUnderCursor()
        {
            // DirectlyOver is null when the pointer is over no element of this application, giving
            // null.
            var element = Mouse.DirectlyOver as DependencyObject;
            while (element != null)
            {
                if (element is FrameworkElement { DataContext: IModelEditorViewModel editor })
                {
                    return editor;
                }
                // VisualTreeHelper.GetParent throws for non-Visual elements such as content
                // elements, so those walk up the logical tree instead.
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return null;
        }
    }
}
