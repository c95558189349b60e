/*
 * Event data reporting an integer progress value for a named file.
 */
using System;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.Services
{
    public class TransferProgressChangedEventArgs : EventArgs
    {
        public TransferProgressChangedEventArgs(string fileName, int progress)
        {
            // A null or empty file name is rejected.
            Argument.Check(() => fileName).IsNotNullOrEmpty();

            FileName = fileName;
            Progress = progress;
        }

        public string FileName { get; set; }
        public int Progress { get; set; }
    }
}
