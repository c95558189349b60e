/*
 * Provides two queues shared between threads. Each locks on its own item collection and uses
 * Monitor waits and pulses to block consumers on an empty queue. BoundedBlockingQueue also blocks
 * producers on a full queue, wakes every waiter on each change and lets Dispose release them all.
 * ConcurrentBlockingCircularQueue never blocks a producer and drops the oldest item instead.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace WindowsPhonePCApp.Utility
{
    /// <summary>
    /// A queue of limited size shared between threads: Enqueue waits while it is full, Dequeue while it is empty.
    /// Dispose wakes the waiting callers, which then throw ObjectDisposedException.
    /// </summary>
    public class BoundedBlockingQueue<T> : IDisposable
    {
        /// <summary>
        /// Also the monitor object: every method locks it before touching the items or the disposed
        /// flag.
        /// </summary>
        private readonly LinkedList<T> items = new LinkedList<T>();
        private readonly int capacity;
        private bool disposed;

        public BoundedBlockingQueue(int capacity)
        {
            Argument.Check(() => capacity).IsGreaterThan(0);

            this.capacity = capacity;
        }

        public void Enqueue(T item)
        {
            lock (items)
            {
                // This is a loop rather than an if because another producer may refill the queue
                // between a wake and reacquiring the lock, so the count is rechecked. Disposal
                // also ends the wait.
                while (items.Count >= capacity && !disposed)
                {
                    Monitor.Wait(items);
                }

                // The check runs after the wait, so a producer blocked on a full queue throws once
                // Dispose runs instead of adding its item.
                ThrowIfDisposed();
                items.AddLast(item);
                // PulseAll is needed because producers and consumers wait on the same monitor, and
                // a single Pulse could wake another producer while a consumer sleeps.
                Monitor.PulseAll(items);
            }
        }

        public T Dequeue()
        {
            lock (items)
            {
                while (items.Count == 0 && !disposed)
                {
                    Monitor.Wait(items);
                }

                // After Dispose a dequeue throws even when items remain, so the leftover items are
                // never handed out.
                ThrowIfDisposed();
                var item = items.First.Value;
                items.RemoveFirst();
                Monitor.PulseAll(items);
                return item;
            }
        }

        public bool Remove(T item)
        {
            lock (items)
            {
                // LinkedList.Remove drops only the first item equal to the argument.
                var removed = items.Remove(item);
                // Pulses even when nothing was removed; when something was, the freed slot lets a
                // blocked Enqueue proceed.
                Monitor.PulseAll(items);
                return removed;
            }
        }

        public void Dispose()
        {
            lock (items)
            {
                disposed = true;
                Monitor.PulseAll(items);
            }
        }

        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }
    }

    /// <summary>
    /// A queue of limited size shared between threads: Enqueue drops the oldest item when it is full, Dequeue waits while it is empty.
    /// </summary>
    public class ConcurrentBlockingCircularQueue<T>
    {
        private readonly Queue<T> items = new Queue<T>();
        private readonly int capacity;

        public ConcurrentBlockingCircularQueue(int capacity)
        {
            Argument.Check(() => capacity).IsGreaterThan(0);

            this.capacity = capacity;
        }

        public void Enqueue(T item)
        {
            lock (items)
            {
                // Example: with capacity 2 holding a and b, enqueueing c drops a and leaves b and
                // c.
                if (items.Count >= capacity)
                {
                    items.Dequeue();
                }

                items.Enqueue(item);
                // A single Pulse is enough here, because only consumers ever wait on this monitor.
                Monitor.Pulse(items);
            }
        }

        public T Dequeue()
        {
            lock (items)
            {
                // There is no disposal, so only an Enqueue releases a waiting consumer.
                while (items.Count == 0)
                {
                    Monitor.Wait(items);
                }

                return items.Dequeue();
            }
        }
    }
}
