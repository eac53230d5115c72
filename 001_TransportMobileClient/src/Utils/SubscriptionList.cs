using System;
using System.Collections.Generic;

namespace TransportMobileClient.Utils
{
    /// <summary>
    /// Holds event subscriptions so a view model can drop them all at once. Positions stay fixed:
    /// RemoveAt disposes one subscription without shifting the others.
    /// </summary>
    public class SubscriptionList
    {
        private readonly List<IDisposable?> _subscriptions;

        private SubscriptionList(IEnumerable<IDisposable> subscriptions)
        {
            _subscriptions = new List<IDisposable?>(subscriptions);
        }

        public static SubscriptionList New(params IDisposable[] subscriptions) => new(subscriptions);

        public void RemoveAt(int index)
        {
            _subscriptions[index]?.Dispose();
            _subscriptions[index] = null;
        }

        public void RemoveAll()
        {
            for (var i = 0; i < _subscriptions.Count; i++)
                RemoveAt(i);
        }
    }
}
