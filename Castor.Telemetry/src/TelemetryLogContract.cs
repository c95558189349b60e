namespace Castor.Telemetry
{
    /// <summary>
    /// Explicit numbers keep each member's value if members are reordered.
    /// </summary>
    public enum TelemetryEvents
    {
        Install = 0,

        Crash = 1,

        Startup = 2,

        SubmitFeedback = 3,

        ServerCrash = 4,

        UninstallFeedback = 5
    }

    /// <summary>
    /// Implicit values run 0 to 5 by position; reordering renumbers them.
    /// </summary>
    public enum InstallFrom
    {
        DownloadView, // install from download view

        MustHave, // install by must have

        InstallSelected, // install from checkbox selected all

        Detail, // install from website detail

        Regular, // install from regular catalog

        Search // Install from search
    }
}
