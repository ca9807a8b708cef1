// Stand-in for DevExpress.Mvvm's ViewModelBase: parent view model and services found through the parent chain.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Mvvm
{
    public interface ISupportParentViewModel
    {
        object ParentViewModel { get; set; }
    }

    public interface ISupportServices
    {
        IServiceContainer ServiceContainer { get; }
    }

    public interface IServiceContainer
    {
        void RegisterService(object service);
        T GetService<T>() where T : class;
    }

    public class ServiceContainer : IServiceContainer
    {
        private readonly List<object> services = new List<object>();
        private readonly object owner;

        public ServiceContainer(object owner)
        {
            this.owner = owner;
        }

        public void RegisterService(object service)
        {
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }
            services.Remove(service);
            services.Insert(0, service);
        }

        public T GetService<T>() where T : class
        {
            var local = services.OfType<T>().FirstOrDefault();
            if (local != null)
            {
                return local;
            }
            var parent = (owner as ISupportParentViewModel)?.ParentViewModel as ISupportServices;
            return parent == null || ReferenceEquals(parent, owner) ? null : parent.ServiceContainer.GetService<T>();
        }
    }

    public abstract class ViewModelBase : BindableBase, ISupportParentViewModel, ISupportServices
    {
        private object parentViewModel;
        private IServiceContainer serviceContainer;

        protected object ParentViewModel
        {
            get => parentViewModel;
            set
            {
                if (ReferenceEquals(value, this))
                {
                    throw new InvalidOperationException("A view model cannot be its own parent.");
                }
                parentViewModel = value;
            }
        }

        object ISupportParentViewModel.ParentViewModel
        {
            get => ParentViewModel;
            set => ParentViewModel = value;
        }

        protected IServiceContainer ServiceContainer => serviceContainer ??= new ServiceContainer(this);

        IServiceContainer ISupportServices.ServiceContainer => ServiceContainer;

        protected T GetService<T>() where T : class
        {
            return ServiceContainer.GetService<T>();
        }
    }
}
