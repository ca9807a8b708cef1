using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DevExpress.Mvvm;

namespace SingleComponentEditor.ViewModel
{
    public abstract class ViewModelBase : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Public access to the parent view model through the ISupportParentViewModel interface.
        /// </summary>
        public new object ParentViewModel
        {
            get => ((ISupportParentViewModel)this).ParentViewModel;
            set => ((ISupportParentViewModel)this).ParentViewModel = value;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Returns true only when the value changed and notification was raised for the calling
        /// property.
        /// </summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref field, value, propertyName);
        }

        /// <summary>
        /// Notifies the listed property names instead of the caller. On equal values, by the
        /// default comparer, nothing is raised and it returns false.
        /// </summary>
        protected bool SetAndNotifyChangedProperties<T>(ref T field, T value, params string[] propertyNames)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            RaisePropertiesChanged(propertyNames);
            return true;
        }
    }
}
