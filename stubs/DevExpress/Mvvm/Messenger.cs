// Stand-in for DevExpress.Mvvm's messenger: delivers sent messages to the recipients registered for their type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DevExpress.Mvvm
{
    public enum ActionReferenceType
    {
        WeakReference,
        StrongReference
    }

    public interface IMessenger
    {
        void Register<TMessage>(object recipient, Action<TMessage> action);
        void Send<TMessage>(TMessage message);
        void Unregister<TMessage>(object recipient);
    }

    public class Messenger : IMessenger
    {
        private static readonly Lazy<IMessenger> defaultMessenger = new Lazy<IMessenger>(() => new Messenger());
        private readonly List<Subscription> subscriptions = new List<Subscription>();
        private readonly ActionReferenceType referenceType;

        /// <summary>
        /// The isMultiThreadSafe argument is ignored in this stub, which always locks its
        /// subscription list, unlike DevExpress, where passing false turns that locking off.
        /// </summary>
        public Messenger(bool isMultiThreadSafe = true, ActionReferenceType actionReferenceType = ActionReferenceType.StrongReference)
        {
            referenceType = actionReferenceType;
        }

        public static IMessenger Default => defaultMessenger.Value;

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            var weak = referenceType == ActionReferenceType.WeakReference && recipient != null && ReferenceEquals(action.Target, recipient);
            var subscription = new Subscription
            {
                MessageType = typeof(TMessage),
                Recipient = new WeakReference(recipient),
                StrongRecipient = weak ? null : recipient,
                Action = weak ? null : action,
                Method = action.Method
            };
            lock (subscriptions)
            {
                subscriptions.Add(subscription);
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            var actions = new List<Action<TMessage>>();
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => s.IsDead);
                foreach (var s in subscriptions.Where(s => s.MessageType == typeof(TMessage)))
                {
                    var target = s.Recipient.Target;
                    var action = s.Action as Action<TMessage>
                                 ?? (target == null ? null : (Action<TMessage>)Delegate.CreateDelegate(typeof(Action<TMessage>), target, s.Method));
                    if (action != null)
                    {
                        actions.Add(action);
                    }
                }
            }
            foreach (var action in actions)
            {
                action(message);
            }
        }

        public void Unregister<TMessage>(object recipient)
        {
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => s.IsDead || (s.MessageType == typeof(TMessage) && ReferenceEquals(s.Recipient.Target, recipient)));
            }
        }

        private class Subscription
        {
            public Type MessageType;
            public WeakReference Recipient;
            public object StrongRecipient;
            public Delegate Action;
            public MethodInfo Method;

            public bool IsDead => Action == null && !Recipient.IsAlive;
        }
    }
}
