namespace WindowsPhonePCApp
{
    /// <summary>
    ///     Holds well-known messages used by the application. Mostly public so that test harnesses can access application
    ///     method calls.
    /// </summary>
    class Messages
    {
        /// <summary>
        /// Each message is identified by a GUID string rather than a readable name. Senders and
        /// listeners must use these constants so that the values match exactly.
        /// </summary>
        public const
        string NavigationGoHome = "1006cd5f-a89d-4583-a4dd-a0413dd7945a";

        public const
        string NavigationGoBack = "856D996D-DAF4-4F4E-AFCE-F8936943E81A";

        public const
        string NavigationGoForward = "46241BB6-ABC0-4606-9FFA-41284CB9AC47";

        public const
        string NavigationRefresh = "836C7538-297F-46D9-97D7-130DBC883AEE";

        public const
        string RunDebugScript = "8BB31673-74F9-423B-AA2F-126EE7CD258D";

        public const
        string WindowReady = "2E7DFA46-E981-4EC9-A497-FF6E1A0C44A4";

        public const
        string TaskIsSelectedChanged = "CF0EC49A-7012-4348-9B5C-5A1C9E5615FB";
    }
}
