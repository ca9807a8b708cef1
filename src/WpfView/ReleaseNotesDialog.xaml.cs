using System.Windows;
using SingleComponentEditor.ViewModel;

namespace SingleComponentEditor.WpfView
{
    public partial class ReleaseNotesDialog : Window
    {
        public ReleaseNotesDialog()
        {
            InitializeComponent();
        }

        private void OnExpanded(object sender, RoutedEventArgs e)
        {
            ((ReleaseNotesViewModel)DataContext).Expand();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
