namespace SingleComponentEditor.WpfView.ComponentModels
{
    public partial class RenameComponentModel
    {
        public RenameComponentModel()
        {
            InitializeComponent();
        }
    }
}
