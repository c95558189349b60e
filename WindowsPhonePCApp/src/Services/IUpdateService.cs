/*
 * Declares an update listener to start and stop, and the user's answer.
 */
using System;

namespace WindowsPhonePCApp.Services
{
    public interface IUpdateService : IDisposable
    {
        void NotifyUserAccepted();

        void NotifyUserDenied();

        void StartUpdateListener();

        void StopUpdateListener();
    }
}
