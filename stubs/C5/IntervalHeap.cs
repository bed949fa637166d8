// Stand-in for the C5 collection library: only the priority-queue members this project calls
// (IntervalHeap<T>, IPriorityQueue<T>, IPriorityQueueHandle<T>). A binary min-heap with handles;
// items that compare equal leave in the order they were added.
using System;
using System.Collections;
using System.Collections.Generic;

namespace C5
{
    /// <summary>Identifies one entry of a priority queue, so that entry can be deleted later.</summary>
    public interface IPriorityQueueHandle<T>
    {
    }

    /// <summary>A queue that hands out its smallest item first.</summary>
    public interface IPriorityQueue<T> : IEnumerable<T>
    {
        int Count { get; }
        bool Add(ref IPriorityQueueHandle<T> handle, T item);
        T DeleteMin();
        T Delete(IPriorityQueueHandle<T> handle);
    }

    /// <summary>Priority queue ordered by the default comparer of T (smallest first).</summary>
    public class IntervalHeap<T> : IPriorityQueue<T>
    {
        private sealed class Handle : IPriorityQueueHandle<T>
        {
            internal IntervalHeap<T> Owner;
            internal int Index = -1;
            internal long Sequence;
            internal T Item;
        }

        /// <summary>
        /// Only the default comparer is used here; C5 also accepts a comparer in its constructor.
        /// </summary>
        private readonly IComparer<T> _Comparer = Comparer<T>.Default;
        private readonly List<Handle> _Nodes = new List<Handle>();
        private long _NextSequence;
        private int _Version;

        public int Count { get { return _Nodes.Count; } }

        /// <summary>Adds the item; a null handle gets a new handle for the entry.</summary>
        public bool Add(ref IPriorityQueueHandle<T> handle, T item)
        {
            Handle node;
            if (handle == null)
            {
                node = new Handle();
                handle = node;
            }
            else
            {
                node = handle as Handle;
                // A handle still in use throws InvalidOperationException here, where C5 throws
                // InvalidPriorityQueueHandleException.
                if (node == null || node.Owner != null)
                    throw new InvalidOperationException("The handle is already in use.");
            }
            node.Owner = this;
            node.Item = item;
            node.Sequence = _NextSequence++;
            node.Index = _Nodes.Count;
            _Nodes.Add(node);
            SiftUp(node.Index);
            _Version++;
            return true;
        }

        public T DeleteMin()
        {
            // An empty queue throws InvalidOperationException here, where C5 throws
            // NoSuchItemException.
            if (_Nodes.Count == 0)
                throw new InvalidOperationException("The priority queue is empty.");
            return RemoveAt(0);
        }

        /// <summary>Removes the entry of the handle and returns its item.</summary>
        public T Delete(IPriorityQueueHandle<T> handle)
        {
            Handle node = handle as Handle;
            // A foreign or deleted handle throws ArgumentException here, where C5 throws
            // InvalidPriorityQueueHandleException.
            if (node == null || node.Owner != this)
                throw new ArgumentException("The handle does not belong to an entry of this queue.", "handle");
            return RemoveAt(node.Index);
        }

        public IEnumerator<T> GetEnumerator()
        {
            int version = _Version;
            for (int i = 0; i < _Nodes.Count; i++)
            {
                if (version != _Version)
                    throw new InvalidOperationException("The priority queue was modified during enumeration.");
                yield return _Nodes[i].Item;
            }
            if (version != _Version)
                throw new InvalidOperationException("The priority queue was modified during enumeration.");
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private T RemoveAt(int index)
        {
            Handle removed = _Nodes[index];
            int last = _Nodes.Count - 1;
            if (index != last)
            {
                Place(_Nodes[last], index);
                _Nodes.RemoveAt(last);
                if (index > 0 && Less(_Nodes[index], _Nodes[(index - 1) / 2]))
                    SiftUp(index);
                else
                    SiftDown(index);
            }
            else
            {
                _Nodes.RemoveAt(last);
            }
            removed.Owner = null;
            removed.Index = -1;
            T item = removed.Item;
            removed.Item = default(T);
            _Version++;
            return item;
        }

        private bool Less(Handle a, Handle b)
        {
            int c = _Comparer.Compare(a.Item, b.Item);
            return c < 0 || (c == 0 && a.Sequence < b.Sequence);
        }

        private void Place(Handle node, int index)
        {
            _Nodes[index] = node;
            node.Index = index;
        }

        private void SiftUp(int index)
        {
            Handle node = _Nodes[index];
            while (index > 0)
            {
                int parent = (index - 1) / 2;
                if (!Less(node, _Nodes[parent]))
                    break;
                Place(_Nodes[parent], index);
                index = parent;
            }
            Place(node, index);
        }

        private void SiftDown(int index)
        {
            Handle node = _Nodes[index];
            int count = _Nodes.Count;
            while (true)
            {
                int child = 2 * index + 1;
                if (child >= count)
                    break;
                if (child + 1 < count && Less(_Nodes[child + 1], _Nodes[child]))
                    child++;
                if (!Less(_Nodes[child], node))
                    break;
                Place(_Nodes[child], index);
                index = child;
            }
            Place(node, index);
        }
    }
}
