/*
 * Passes update signals between processes through three named system-wide events and shows the
 * update dialog on the UI thread. StartUpdateListener must run before NotifyUserAccepted,
 * NotifyUserDenied or StopUpdateListener, because the event handle fields are assigned only there.
 * A background task waits until another process signals a new version or the listener is
 * cancelled, and each signal posts an UpdateDialogViewModel dialog through the dispatcher. The
 * user's answer then goes back to the other side by setting the accepted or denied event.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using WindowsPhonePCApp.Utility;
using WindowsPhonePCApp.ViewModels;

namespace WindowsPhonePCApp.Services
{
    public sealed class UpdateService : IUpdateService
    {
        private readonly Dispatcher dispatcher;
        private readonly IViewService viewService;
        /// <summary>
        /// Created once in the constructor and shared by the worker loop, the task start and
        /// StopUpdateListener.
        /// </summary>
        private CancellationTokenSource cancel;

        private EventWaitHandle globalEventUpdateAccepted;

        private EventWaitHandle globalEventUpdateDenied;

        private EventWaitHandle globalEventNewVersionDetected;

        public UpdateService(Dispatcher dispatcher, IViewService viewService)
        {
            Argument.Check(() => dispatcher).IsNotNull();
            Argument.Check(() => viewService).IsNotNull();
            
            this.dispatcher = dispatcher;
            this.viewService = viewService;

            this.cancel = new CancellationTokenSource();
        }

        public void NotifyUserAccepted()
        {
            this.globalEventUpdateAccepted.Set();
        }

        public void NotifyUserDenied()
        {
            this.globalEventUpdateDenied.Set();
        }

        public void StopUpdateListener()
        {
            this.cancel.Cancel();

            this.globalEventUpdateAccepted.Close();
            this.globalEventUpdateDenied.Close();
            this.globalEventNewVersionDetected.Close();
        }

        public void StartUpdateListener()
        {
            // The "Global\" prefix places these named kernel events in the machine-wide namespace,
            // so another process opening the same names shares them. Manual reset means a set
            // event stays signalled until Reset is called.
            this.globalEventUpdateAccepted = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\EventUpdateAccepted");
            this.globalEventUpdateDenied = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\EventUpdateDenied");
            this.globalEventNewVersionDetected = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\EventNewVersionDetected");

            Task.Factory.StartNew(() => 
                {
                    while (!this.cancel.IsCancellationRequested)
                    {
                        // WaitAny returns the index of the handle that fired. Index 1 is the
                        // cancellation token's handle, so cancellation ends the loop without
                        // showing a dialog.
                        if (WaitHandle.WaitAny(new[] { this.globalEventNewVersionDetected, this.cancel.Token.WaitHandle }) == 1)
                        {
                            break;
                        }
                        // Without this reset the manual-reset event would stay signalled, and
                        // WaitAny would return at once on every pass, opening dialog after dialog.
                        this.globalEventNewVersionDetected.Reset();

                        // BeginInvoke queues the dialog on the UI thread and returns at once, so
                        // the worker goes straight back to waiting.
                        this.dispatcher.BeginInvoke(
                            new Action(
                                () =>
                                this.viewService.ShowDialog<UpdateDialogViewModel>()));
                    }
                }, this.cancel.Token);
        }

        public void Dispose()
        {
            this.globalEventUpdateAccepted?.Close();
            this.globalEventUpdateDenied?.Close();
            this.globalEventNewVersionDetected?.Close();
            this.cancel.Dispose();
        }
    }
}
