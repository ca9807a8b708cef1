using System.Windows;
using SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog;

namespace SingleComponentEditor.WpfView
{
    public partial class ImportFromPartDialog : Window
    {
        private readonly ImportFromPartViewModel viewModel;

        internal ImportFromPartDialog(ImportFromPartViewModel viewModel)
        {
            this.viewModel = viewModel;
            DataContext = viewModel;
            viewModel.CancelRequested += Close;
            InitializeComponent();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            viewModel.SaveOptions();
            DialogResult = true;
        }
    }
}
