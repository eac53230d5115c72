// Stand-in for Prism (Prism.Events), written for this project from its callers; not the maker's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Prism.Events
{
    /// <summary>
    /// There is no BackgroundThread member, unlike Prism's ThreadOption.
    /// </summary>
    public enum ThreadOption
    {
        /// <summary>The handler runs on the publisher's thread.</summary>
        PublisherThread,

        /// <summary>The handler is posted to the UI thread's SynchronizationContext.</summary>
        UIThread,
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>One event object per event type; UIThread handlers go to the SynchronizationContext
    /// current on the thread that made the aggregator.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType { SynchronizationContext = _uiContext };
                    _events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
        public SynchronizationContext SynchronizationContext { get; set; }
    }

    /// <summary>Disposing the token ends its subscription.</summary>
    public sealed class SubscriptionToken : IDisposable
    {
        private Action _unsubscribe;

        public SubscriptionToken(Action unsubscribe)
        {
            _unsubscribe = unsubscribe;
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref _unsubscribe, null)?.Invoke();
        }
    }

    /// <summary>
    /// Unlike Prism's PubSubEvent, there is no Unsubscribe or Contains. A subscription ends only
    /// when its token is disposed or its target is collected.
    /// </summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);

        /// <summary>The handler's target is held weakly, so the subscription ends when its owner is collected.</summary>
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            // There is no overload taking a filter or keepSubscriberReferenceAlive, so every
            // handler with a target is held weakly, unlike Prism, where that choice is offered.
            var subscription = new Subscription(action, threadOption);
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }
            return new SubscriptionToken(() =>
            {
                lock (_subscriptions)
                {
                    _subscriptions.Remove(subscription);
                }
            });
        }

        public void Publish(TPayload payload)
        {
            List<Subscription> current;
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => !s.IsAlive);
                current = _subscriptions.ToList();
            }
            foreach (var subscription in current)
            {
                var action = subscription.GetAction();
                if (action == null) continue;
                switch (subscription.ThreadOption)
                {
                    // With no context captured, a UIThread handler falls through and runs on the
                    // publisher's thread. Prism's Subscribe instead throws
                    // InvalidOperationException for UIThread when the aggregator was not made on
                    // the UI thread.
                    case ThreadOption.UIThread when SynchronizationContext != null:
                        SynchronizationContext.Post(_ => action(payload), null);
                        break;
                    default:
                        action(payload);
                        break;
                }
            }
        }

        private sealed class Subscription
        {
            private readonly WeakReference _target;
            private readonly MethodInfo _method;
            private readonly Action<TPayload> _staticAction;

            public Subscription(Action<TPayload> action, ThreadOption threadOption)
            {
                ThreadOption = threadOption;
                if (action.Target == null)
                {
                    _staticAction = action;
                }
                else
                {
                    _target = new WeakReference(action.Target);
                    _method = action.Method;
                }
            }

            public ThreadOption ThreadOption { get; }

            public bool IsAlive => _staticAction != null || _target.IsAlive;

            public Action<TPayload> GetAction()
            {
                if (_staticAction != null) return _staticAction;
                var target = _target.Target;
                return target == null ? null : (Action<TPayload>)_method.CreateDelegate(typeof(Action<TPayload>), target);
            }
        }
    }
}
