// Stand-in for the modelling framework: subscriptions, written from their callers in the WPF shell (005).
using System;

namespace Eco.Subscription
{
    /// <summary>What a handle or service calls when the thing subscribed to changes.</summary>
    public interface ISubscriber
    {
        void Receive(object sender, EventArgs e);
    }

    /// <summary>
    /// Raises Receive when a subscription made through AsISubscriber fires. CancelAllSubscriptions
    /// makes every subscriber handed out so far deaf; AsISubscriber then hands out a new one.
    /// </summary>
    public class EventSubscriber
    {
        Link _current;

        public event EventHandler Receive;

        public ISubscriber AsISubscriber
        {
            get { return _current ?? (_current = new Link(this)); }
        }

        public void CancelAllSubscriptions()
        {
            if (_current != null)
                _current.Active = false;
            _current = null;
        }

        class Link : ISubscriber
        {
            readonly EventSubscriber _owner;
            internal bool Active = true;

            internal Link(EventSubscriber owner) { _owner = owner; }

            public void Receive(object sender, EventArgs e)
            {
                if (Active && _owner.Receive != null)
                    _owner.Receive(sender, e);
            }
        }
    }
}
