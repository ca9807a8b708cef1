using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Navigation;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using SingleComponentEditor.Infrastructure.Interfaces;
using SingleComponentEditor.ViewModel;
using SingleComponentEditor.ViewModel.Common;
using SingleComponentEditor.ViewModel.Messages;
using SingleComponentEditor.ViewModel.ModelEditor;
using IDragDropObject = DXP.IDragDropObject;

namespace SingleComponentEditor.WpfView
{
    // The code-behind turns the WPF controls' events into the arguments that the view models' commands take.
    public partial class ComponentEditorView
    {
        public ComponentEditorView()
        {
            InitializeComponent();

            // The editor asks for the grid's unfinished edit before it saves or releases.
            Loaded += (sender, e) => Messenger.Default.Register<CommitEditsMessage>(this, message => parametersGrid.CommitEdit(DataGridEditingUnit.Row, true));
            Unloaded += (sender, e) => Messenger.Default.Unregister<CommitEditsMessage>(this);
        }

        private static T ViewModel<T>(object sender) => (T)((FrameworkElement)sender).DataContext;

        // Parts suggested by the supply chain for the name being typed.
        private async void OnNameChanged(object sender, TextChangedEventArgs e)
        {
            var name = (TextBox)sender;
            if (name.IsKeyboardFocused && suggestions.Tag is ISuggestionProvider provider)
            {
                suggestions.ItemsSource = await provider.GetSuggestionsAsync(name.Text);
            }
        }

        private void OnComponentTypeSelected(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is ComponentTypeViewModel componentType)
            {
                ViewModel<ComponentViewModel>(sender).ComponentType = componentType;
            }
        }

        private void OnParameterCellsSelected(object sender, SelectedCellsChangedEventArgs e)
        {
            var grid = (DataGrid)sender;
            var editor = ViewModel<ParametersEditorViewModel>(grid);
            var rows = grid.SelectedCells.GroupBy(cell => cell.Item).OrderBy(row => grid.Items.IndexOf(row.Key)).ToList();
            editor.SelectedParameterCells = rows.Select(row => new SelectedRowCells
            {
                Row = row.Key,
                ColumnIndexes = row.Select(cell => grid.Columns.IndexOf(cell.Column)).OrderBy(index => index).ToArray()
            }).ToList();
            editor.SelectedParameters.Clear();
            foreach (var row in rows)
            {
                editor.SelectedParameters.Add((IParameterViewModel)row.Key);
            }
        }

        private void OnParameterEditStarting(object sender, DataGridBeginningEditEventArgs e)
        {
            var args = new ShowingEditorEventArgs { Row = e.Row.Item, Column = new GridColumn { FieldName = e.Column.SortMemberPath } };
            ViewModel<ParametersEditorViewModel>(sender).ShowingParameterEditorCommand.Execute(args);
            e.Cancel = args.Cancel;
        }

        private void OnParametersPaste(object sender, ExecutedRoutedEventArgs e)
        {
            var grid = (DataGrid)sender;
            var args = new PastingFromClipboardEventArgs { Source = new GridControl { View = { IsEditing = ((IEditableCollectionView)grid.Items).IsEditingItem } } };
            ViewModel<ParametersEditorViewModel>(grid).PastingParametersCommand.Execute(args);
            e.Handled = args.Handled;
        }

        private void OnDatasheetsDragOver(object sender, DragEventArgs e)
        {
            ViewModel<ParametersEditorViewModel>(sender).DragDatasheetsCommand.Execute(e);
        }

        private void OnDatasheetsDrop(object sender, DragEventArgs e)
        {
            ((ICommand)ViewModel<ParametersEditorViewModel>(sender).DropDatasheetsCommand).Execute(e);
        }

        private void OnNavigateToUrl(object sender, RequestNavigateEventArgs e)
        {
            ((ICommand)((Hyperlink)sender).Tag).Execute(e);
            e.Handled = true;
        }

        // Vault items dragged from the host come as its drag-drop object.
        private void OnModelsDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(typeof(IDragDropObject)) is IDragDropObject dragDropObject)
            {
                ViewModel<ModelChoicesEditorViewModel>(sender).OnDragOver(dragDropObject);
            }
        }

        private void OnModelsDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(typeof(IDragDropObject)) is IDragDropObject dragDropObject)
            {
                ViewModel<ModelChoicesEditorViewModel>(sender).OnDragDrop(dragDropObject);
            }
        }

        // The preview is a Windows Forms control, shown only inside a WindowsFormsHost, whose Child can't be bound.
        // The tiles are rebuilt on every refresh, and a control has one parent: a tile's host holds it only while it is loaded.
        private void OnPreviewHostLoaded(object sender, RoutedEventArgs e)
        {
            var host = (WindowsFormsHost)sender;
            host.Child = ViewModel<ModelEditorViewModel>(host).PreviewHost;
        }

        private void OnPreviewHostUnloaded(object sender, RoutedEventArgs e)
        {
            ((WindowsFormsHost)sender).Child = null;
        }

        // The add menus' items are MenuItems that the view model builds once, and an element has one parent:
        // a tile's submenus hold them only while the tile is loaded, as the tiles are rebuilt on every refresh.
        private void OnAddMenusLoaded(object sender, RoutedEventArgs e)
        {
            foreach (var menu in ((Menu)sender).Items.OfType<MenuItem>())
            {
                menu.ItemsSource = (IEnumerable)menu.Tag;
            }
        }

        private void OnAddMenusUnloaded(object sender, RoutedEventArgs e)
        {
            foreach (var menu in ((Menu)sender).Items.OfType<MenuItem>())
            {
                menu.ItemsSource = null;
            }
        }
    }
}
