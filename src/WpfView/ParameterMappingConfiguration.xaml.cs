using System.Windows;

namespace SingleComponentEditor.WpfView
{
    public partial class ParameterMappingConfiguration : Window
    {
        public ParameterMappingConfiguration()
        {
            InitializeComponent();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
