/*
 * Names the states an install task can be in: paused, downloading, transferring, failed or device
 * not ready.
 */
using System.Windows;

namespace WindowsPhonePCApp.Models
{
    public enum InstallTaskState { Pausing, Paused, WaitForDownload, Downloading, DownloadCompleted, WaitForTransfer, Transferring, TransferCompleted, DownloadFailed, TransferFailed, DeviceNotReady }
}
