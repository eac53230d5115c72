/*
 * Gives each event type its own Prism PubSubEvent<TEvent> channel on the shared event aggregator,
 * and sends every publish and subscribe for that type through it.
 */
using Prism.Events;
using System;

namespace TransportMobileClient.Events
{
    internal class Events : IEvents
    {
        private readonly IEventAggregator _eventAggregator;

        public Events(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }
        public void Publish<TEvent>(TEvent ev) where TEvent : IEvent => _eventAggregator.GetEvent<PubSubEvent<TEvent>>().Publish(ev);

        /// <summary>
        /// Handlers receive default(TEvent), which is null when TEvent is a class.
        /// </summary>
        public void Publish<TEvent>() where TEvent : IEvent => _eventAggregator.GetEvent<PubSubEvent<TEvent>>().Publish(default);

        public IDisposable Subscribe<TEvent>(Action<TEvent> handler) where TEvent : IEvent => _eventAggregator.GetEvent<PubSubEvent<TEvent>>().Subscribe(handler);

        /// <summary>
        /// Same as Subscribe, except Prism calls the handler on the UI thread.
        /// </summary>
        public IDisposable SubscribeUI<TEvent>(Action<TEvent> handler) where TEvent : IEvent => _eventAggregator.GetEvent<PubSubEvent<TEvent>>().Subscribe(handler, ThreadOption.UIThread);
    }
}
