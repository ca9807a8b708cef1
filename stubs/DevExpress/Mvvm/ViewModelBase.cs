// Stand-in for DevExpress.Mvvm's ViewModelBase: parent view model and services found through the parent chain, and a
// bindable XxxCommand for each method marked [Command] (CanXxx, where it exists, tells whether it can run).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using DevExpress.Mvvm.DataAnnotations;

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

        /// <summary>
        /// Only the service itself is taken here, without the key or yieldToParent arguments of
        /// DevExpress's RegisterService overloads.
        /// </summary>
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

    public abstract class ViewModelBase : BindableBase, ISupportParentViewModel, ISupportServices, ICustomTypeDescriptor
    {
        private object parentViewModel;
        private IServiceContainer serviceContainer;
        private readonly Dictionary<string, DelegateCommand<object>> commands = new Dictionary<string, DelegateCommand<object>>();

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

        // What a binding reads: the type's own properties and one command property per [Command] method.
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            var commandProperties = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(method => method.IsDefined(typeof(CommandAttribute), true))
                .Select(method => new CommandPropertyDescriptor(method));
            return new PropertyDescriptorCollection(TypeDescriptor.GetProperties(this, attributes, true).Cast<PropertyDescriptor>().Concat(commandProperties).ToArray());
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() => ((ICustomTypeDescriptor)this).GetProperties(null);

        AttributeCollection ICustomTypeDescriptor.GetAttributes() => TypeDescriptor.GetAttributes(this, true);

        string ICustomTypeDescriptor.GetClassName() => TypeDescriptor.GetClassName(this, true);

        string ICustomTypeDescriptor.GetComponentName() => TypeDescriptor.GetComponentName(this, true);

        TypeConverter ICustomTypeDescriptor.GetConverter() => TypeDescriptor.GetConverter(this, true);

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() => TypeDescriptor.GetDefaultProperty(this, true);

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents() => TypeDescriptor.GetEvents(this, true);

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(this, attributes, true);

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) => this;

        private DelegateCommand<object> GetCommand(MethodInfo method)
        {
            if (!commands.TryGetValue(method.Name, out var command))
            {
                // Only a method named Can plus the command method's name is found here, since this
                // stub's attribute cannot name another CanExecute method.
                var canExecute = GetType().GetMethod("Can" + method.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // Each generated command is a DelegateCommand<object> that passes the raw
                // parameter to the method. DevExpress generates a command typed to the method's
                // parameter.
                command = new DelegateCommand<object>(parameter => Invoke(method, parameter),
                    canExecute == null ? null : parameter => (bool)Invoke(canExecute, parameter));
                commands[method.Name] = command;
            }
            return command;
        }

        private object Invoke(MethodInfo method, object parameter)
        {
            try
            {
                return method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { parameter });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private class CommandPropertyDescriptor : PropertyDescriptor
        {
            private readonly MethodInfo method;

            public CommandPropertyDescriptor(MethodInfo method) : base(method.Name + "Command", null)
            {
                this.method = method;
            }

            public override Type ComponentType => method.DeclaringType;

            public override bool IsReadOnly => true;

            public override Type PropertyType => typeof(DelegateCommand<object>);

            public override object GetValue(object component) => ((ViewModelBase)component).GetCommand(method);

            public override bool CanResetValue(object component) => false;

            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value) => throw new NotSupportedException();

            public override bool ShouldSerializeValue(object component) => false;
        }
    }
}
