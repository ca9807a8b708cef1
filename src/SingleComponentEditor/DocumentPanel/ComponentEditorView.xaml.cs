namespace SingleComponentEditor.WpfView
{
    public partial class ComponentEditorView
    {
        public ComponentEditorView()
        {
            InitializeComponent();
        }
    }
}
