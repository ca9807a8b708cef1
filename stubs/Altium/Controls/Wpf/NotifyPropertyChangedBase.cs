// Stand-in for Altium.Controls.Wpf's view model helpers: NotifyPropertyChangedBase and ObservableCollectionEx<T>.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Altium.Controls.Wpf
{
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }

    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        private int suppressDepth;
        private bool changedWhileSuppressed;

        public ObservableCollectionEx()
        {
        }

        public ObservableCollectionEx(IEnumerable<T> items) : base(items)
        {
        }

        public void ReplaceAll(IEnumerable<T> items)
        {
            var list = new List<T>(items);
            Clear();
            foreach (var item in list)
            {
                Add(item);
            }
        }

        public void ReplaceAllSuppressChangeEvents(IEnumerable<T> items)
        {
            using (DeclareSuppressChangeEventsBlock())
            {
                ReplaceAll(items);
            }
        }

        public IDisposable DeclareSuppressChangeEventsBlock()
        {
            suppressDepth++;
            return new SuppressBlock(this);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (suppressDepth > 0)
            {
                changedWhileSuppressed = true;
                return;
            }
            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (suppressDepth > 0)
            {
                changedWhileSuppressed = true;
                return;
            }
            base.OnPropertyChanged(e);
        }

        private void EndSuppress()
        {
            if (--suppressDepth > 0 || !changedWhileSuppressed)
            {
                return;
            }
            changedWhileSuppressed = false;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private sealed class SuppressBlock : IDisposable
        {
            private ObservableCollectionEx<T> owner;

            public SuppressBlock(ObservableCollectionEx<T> owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                owner?.EndSuppress();
                owner = null;
            }
        }
    }
}
