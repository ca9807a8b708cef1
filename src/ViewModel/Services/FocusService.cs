using System.Windows;

namespace SingleComponentEditor.ViewModel.Services
{
    // Gives the keyboard focus back to the editor's view; the view sets itself as Target when it is shown.
    internal class FocusService : IFocusService
    {
        public object Target { get; set; }

        public void SetFocus()
        {
            if (Target != null)
            {
                FocusTarget();
            }
        }

        /// <summary>
        /// A target that is not a UIElement is silently ignored.
        /// </summary>
        private void FocusTarget()
        {
            (Target as UIElement)?.Focus();
        }
    }
}
