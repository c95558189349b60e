/*
 * Wraps a delegate and its sender as a unit of work with a unique id and a manual-reset event, so
 * other threads can wait until the work has run or been canceled.
 */
namespace Shared {
    public enum AsyncItemState {Created = 0, Active = 1, Complete = 2, Canceled = 3};

    public delegate void AsyncItemDelegate(object sender);

    public interface IAsyncItem {
       void DoWork();
       void Cancel();
       bool WaitForComplete(int millisecondsTimeout = -1);
       AsyncItemState ItemState { get; }
       string Name { get; }
       long Id { get; }
    }

    public class AsyncItem : IAsyncItem {
       public AsyncItem(AsyncItemDelegate workDelegate, object sender, string name) {
          WorkDelegate = workDelegate;
          Sender = sender;
          Name = name;
          // Interlocked.Increment on the shared static counter gives each instance a distinct id
          // even when items are created on several threads; the first id is 1.
          Id = System.Threading.Interlocked.Increment(ref NextId);
          ItemState = AsyncItemState.Created;
          CompleteEvent = new System.Threading.ManualResetEvent(false);
       }

       public AsyncItemState ItemState { get; internal set; }
       protected object Sender { get; set; }
       public string Name { get; protected set; }
       public long Id { get; protected set; }
       protected AsyncItemDelegate WorkDelegate { get; set; }
       protected System.Threading.ManualResetEvent CompleteEvent { get; set; }

       public virtual void DoWork() {
          WorkDelegate(Sender);
          // The event is set only after the delegate returns. Being manual-reset, it stays set, so
          // every current and later WaitForComplete returns true.
          CompleteEvent.Set();
       }

       public virtual void Cancel() {
          CompleteEvent.Set();
       }

       public bool WaitForComplete(int millisecondsTimeout = -1) {
          return CompleteEvent.WaitOne(millisecondsTimeout);
       }

       private static long NextId;
    }
}
