namespace Shared {
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Runs queued work items in order on one named worker thread.
    /// </summary>
    public class AsyncQueue {
       private readonly Queue<AsyncItem> items = new Queue<AsyncItem>();
       private readonly Thread thread;
       private bool shuttingDown;

       public AsyncQueue(string name) {
          // A background thread, so a queue that is never shut down does not keep the process
          // alive.
          thread = new Thread(Run) { Name = name, IsBackground = true };
          thread.Start();
       }

       public IAsyncItem QueueWork(AsyncItemDelegate workDelegate, object sender, string name) {
          var item = new AsyncItem(workDelegate, sender, name);
          lock (items) {
             items.Enqueue(item);
             // Pulse under the same lock that Run waits on, so a worker about to wait cannot miss
             // the new item.
             Monitor.Pulse(items);
          }
          return item;
       }

       /// <summary>
       /// Ends the worker thread once the work queued so far is done.
       /// </summary>
       public void Shutdown() {
          lock (items) {
             shuttingDown = true;
             Monitor.Pulse(items);
          }
          // Joining its own thread would block forever, so a Shutdown called from a work item only
          // sets the flag.
          if (thread != Thread.CurrentThread) {
             thread.Join();
          }
       }

       private void Run() {
          while (true) {
             AsyncItem item;
             lock (items) {
                while (items.Count == 0) {
                   // The flag is checked only once the queue is empty, so every item queued before
                   // Shutdown still runs.
                   if (shuttingDown) {
                      return;
                   }
                   Monitor.Wait(items);
                }
                item = items.Dequeue();
             }
             // State changes happen outside the lock, so QueueWork is never held up by a running
             // item.
             item.ItemState = AsyncItemState.Active;
             try {
                item.DoWork();
                item.ItemState = AsyncItemState.Complete;
             } catch {
                // a failed item must neither end the thread nor leave its waiters hanging
                item.ItemState = AsyncItemState.Canceled;
                item.Cancel();
             }
          }
       }
    }
}
