/*
 * Checks three Shared helpers. For the Dependency container it covers transient, singleton and
 * instance bindings and the construction of unbound classes; for AsyncQueue, ordered execution on
 * its own thread and shutdown; for ResultMapping, the translation of result codes and HRESULTs
 * into messages. The nested types serve as binding targets for the container test.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Shared;
using Xunit;

namespace Tests
{
    public class SharedTests
    {
        public interface IGreeter { string Name { get; } }

        public class Greeter : IGreeter { public string Name { get { return "greeter"; } } }

        /// <summary>
        /// Has an empty constructor and a two-parameter one. The container test expects the
        /// two-parameter one to be chosen, with IGreeter resolved through its binding and Greeter
        /// built directly.
        /// </summary>
        public class Consumer
        {
            public Consumer() { }

            public Consumer(IGreeter greeter, Greeter concrete) { Greeter = greeter; Concrete = concrete; }

            public IGreeter Greeter { get; private set; }

            public Greeter Concrete { get; private set; }
        }

        public interface ISingle { }

        public class Single : ISingle { }

        public interface IValue { }

        public class Value : IValue { }

        [Fact]
        public void DependencyResolvesTypesInstancesAndUnboundClasses()
        {
            // false gives a new Greeter on each Resolve, while the true binding below hands back
            // one shared Single.
            Dependency.RegisterType<IGreeter, Greeter>(false);
            Assert.NotSame(Dependency.Resolve<IGreeter>(), Dependency.Resolve<IGreeter>());

            Dependency.RegisterType<ISingle, Single>(true);
            Assert.Same(Dependency.Resolve<ISingle>(), Dependency.Resolve<ISingle>());

            var first = new Value();
            Dependency.RegisterInstance<IValue>(first);
            Assert.Same(first, Dependency.Resolve<IValue>());
            var second = new Value();
            // ReregisterInstance replaces the earlier instance binding, so Resolve now returns
            // second.
            Dependency.ReregisterInstance<IValue>(second);
            Assert.Same(second, Dependency.Resolve<IValue>());

            // no binding: the constructor with the most parameters, each resolved from the container
            var consumer = Dependency.Resolve<Consumer>();
            Assert.IsType<Greeter>(consumer.Greeter);
            Assert.NotNull(consumer.Concrete);
            // IDisposable is an interface with no binding, so there is nothing to construct and
            // Resolve must throw.
            Assert.Throws<InvalidOperationException>(() => Dependency.Resolve<IDisposable>());
        }

        [Fact]
        public void AsyncQueueRunsWorkInOrderOnItsThreadUntilShutdown()
        {
            var queue = new AsyncQueue("test queue");
            var ran = new List<string>();
            var threads = new List<string>();
            // Each item sleeps 20 ms, then records its sender and the name of its thread. The
            // failing item queued between a and b must not stop the queue, so only a and b are
            // recorded, both on the thread named after the queue.
            AsyncItemDelegate work = sender => { Thread.Sleep(20); ran.Add((string)sender); threads.Add(Thread.CurrentThread.Name); };
            queue.QueueWork(work, "a", "first");
            queue.QueueWork(s => { throw new InvalidOperationException(); }, null, "failing");
            var last = queue.QueueWork(work, "b", "second");

            // Waiting on the last item is enough because the assertions expect items to run in
            // queue order.
            Assert.True(last.WaitForComplete(5000));
            Assert.Equal(new[] { "a", "b" }, ran);
            Assert.Equal(new[] { "test queue", "test queue" }, threads);

            // Queued before Shutdown, this item must be complete once Shutdown returns; work
            // queued after Shutdown must never run, checked here with a 200 ms wait.
            var afterShutdown = queue.QueueWork(work, "c", "queued before shutdown");
            queue.Shutdown();
            Assert.Equal(AsyncItemState.Complete, afterShutdown.ItemState);
            Assert.False(queue.QueueWork(work, "d", "never runs").WaitForComplete(200));
        }

        [Fact]
        public void ResultMappingGivesTheMessageOfEachCode()
        {
            // Different codes may share a message: a sharing violation is expected to read as
            // access denied.
            Assert.Equal(Shared.Properties.Resources.ErrAccessDenied, ResultMapping.LocalizedResultString(ResultCode.E_SHARING_VIOLATION));
            Assert.Equal(Shared.Properties.Resources.ErrPhoneBusy, ResultMapping.LocalizedResultString(ResultCode.E_ZUNE_DEVICE_BUSY));
            Assert.Equal(Shared.Properties.Resources.ErrFileNotFound, ResultMapping.LocalizedResultString(ResultCode.E_NOT_FOUND));
            Assert.Equal(ResultCode.E_DISK_FULL, ResultMapping.ResultFromHResult(unchecked((int)0x80070070)));
            // 0x80070070 maps to E_DISK_FULL, while 0x80004005 is expected to have no specific
            // message, so its text must carry the code's hex digits.
            Assert.Contains("80004005", ResultMapping.LocalizedResultString(ResultMapping.ResultFromHResult(unchecked((int)0x80004005))));
        }
    }
}
