using System;

namespace WindowsPhonePCApp.Services
{
    public interface IUpdateService : IDisposable
    {
        void NotifyUserAccepted();

        void NotigyUserDenied();

        void StartUpdateListener();

        void StopUpdateListener();
    }
}
