// Stand-in for the SimplySim engine's core helpers: the dispatcher, events and paths.
using System;
using System.Collections.Generic;

namespace SimplySim.Threading
{
    /// <summary>
    /// Runs scheduled work at the start of the next world step, in the order it was scheduled.
    /// </summary>
    public class Dispatcher
    {
        private List<Action> _queue = new List<Action>();

        public void Schedule(Action action)
        {
            _queue.Add(action);
        }

        internal void RunQueued()
        {
            List<Action> queued = _queue;
            _queue = new List<Action>();
            foreach (Action action in queued)
                action();
        }
    }
}

namespace SimplySim.Events
{
    public class EventArgs<T> : EventArgs
    {
        private T _item;

        public EventArgs(T item)
        {
            _item = item;
        }

        public T Item
        {
            get { return _item; }
        }
    }

    public abstract class EventFilter<T>
    {
        public abstract bool Accepts(T item);
    }

    /// <summary>
    /// An event whose handlers each see only the items their filter accepts.
    /// </summary>
    public class FilteredEvent<T>
    {
        private List<KeyValuePair<EventFilter<T>, EventHandler<EventArgs<T>>>> _handlers = new List<KeyValuePair<EventFilter<T>, EventHandler<EventArgs<T>>>>();

        public void Subscribe(EventFilter<T> filter, EventHandler<EventArgs<T>> handler)
        {
            _handlers.Add(new KeyValuePair<EventFilter<T>, EventHandler<EventArgs<T>>>(filter, handler));
        }

        internal void Raise(object sender, T item)
        {
            foreach (KeyValuePair<EventFilter<T>, EventHandler<EventArgs<T>>> handler in _handlers.ToArray())
            {
                if (handler.Key.Accepts(item))
                    handler.Value(sender, new EventArgs<T>(item));
            }
        }
    }
}

namespace SimplySim.IO
{
    public class Path
    {
        private string _path;

        public Path(string path)
        {
            _path = path;
        }

        /// <summary>
        /// The full, clean path, with Windows separators turned into '/'.
        /// </summary>
        public string GetAbsolute()
        {
            return System.IO.Path.GetFullPath(_path.Replace('\\', '/'));
        }
    }
}
