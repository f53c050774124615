// Stand-in for the Google Analytics plug-in (GoogleAnalyticsV3) that the updater reports to.
// No network: every call writes one line with its arguments to System.Diagnostics.Trace.
using System.Diagnostics;

namespace Ixvirex
{
    public class GoogleAnalyticsV3
    {
        public static GoogleAnalyticsV3 instance;

        public void Awake()
        {
            instance = this;
        }

        public void StartSession()
        {
            Trace.WriteLine("GoogleAnalyticsV3 StartSession");
        }

        public void LogScreen(string _title)
        {
            Trace.WriteLine(string.Format("GoogleAnalyticsV3 LogScreen: {0}", _title));
        }

        public void LogEvent(string _category, string _action, string _label, long _value)
        {
            Trace.WriteLine(string.Format("GoogleAnalyticsV3 LogEvent: {0}, {1}, {2}, {3}", _category, _action, _label, _value));
        }

        public void LogException(string _description, bool _isFatal)
        {
            Trace.WriteLine(string.Format("GoogleAnalyticsV3 LogException: {0}, {1}", _description, _isFatal));
        }
    }
}
