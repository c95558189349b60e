/*
 * Fixed settings for telemetry: endpoints, client name, batch sizes and entry expiry.
 */
namespace Castor.Telemetry
{
    internal class Constants
    {
        public const string HostUrl = "http://www.bing.com/dict/xls.aspx?Type=Event.ClientInst";

        public const string IpQueryUrl = "http://ipquery.example/getrequestip";

        public const string TelemetryClientName = "WPAssist";

        public const int EventsPerSubmit = 10;

        /// <summary>
        /// Ten events per post, two posts: 20 stored entries trigger a submit.
        /// </summary>
        public const int SubmitsPerLog = 2;

        public const int ExpiredHours = 240;
    }
}
