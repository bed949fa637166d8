using System;
using C5;

namespace SOLRELIO.Data
{
    /// <summary>
    /// A queued entry with its priority (lower runs first) and its handle in the priority queue.
    /// </summary>
    public class Prio<T> : IComparable<Prio<T>>
    {
        public T data;
        private readonly int _Priority;

        public Prio(T data, int priority)
        {
            this.data = data;
            _Priority = priority;
        }

        public IPriorityQueueHandle<Prio<T>> Handle { get; set; }

        public int CompareTo(Prio<T> other)
        {
            return other == null ? -1 : _Priority.CompareTo(other._Priority);
        }
    }
}
