/*
 * Wraps Google Analytics reporting of screens, events and exceptions. Each call does nothing when
 * GoogleAnalyticsV3.instance is null, and it swallows any exception so a failed report does not
 * reach the caller. The string constants are screen titles for the numbered updater stages, which
 * the updater sends as its flow reaches each stage.
 */
using System.Diagnostics;


namespace Ixvirex
{
    class GunsRush_Analytics
    {
        /// <summary>
        /// These are stage titles passed to SentGoogleAnalyticScreen. The last one is sent when the
        /// update check begins.
        /// </summary>
        public const string GRUpdater_Progress_GetMD5Url = "[GRUpdater]流程1:取得遊戲MD5網址";
        public const string GRUpdater_Progress_CheckVersion = "[GRUpdater]流程2:檢查遊戲版本";
        public const string GRUpdater_Progress_DownloadFile = "[GRUpdater]流程3:下載遊戲";
        public const string GRUpdater_Progress_DecompressFile = "[GRUpdater]流程4:解壓縮遊戲";
        public const string GRUpdater_Progress_CheckResultFile = "[GRUpdater]流程5:檢查解壓縮結果";
        public const string GRUpdater_Progress_PlayGame = "[GRUpdater]流程6:執行遊戲";
        public const string GRUpdater_Progress_OtherTip = "執行檔跑橘條";

        /// <summary>
        /// Because of Conditional, the compiler removes calls to this method, and to
        /// SentGoogleAnalyticException, unless RELEASE_ONLY is defined. Screen and exception
        /// reports therefore vanish in other builds, while SentGoogleAnalyticEvent has no such
        /// attribute and runs in any build.
        /// </summary>
        [Conditional("RELEASE_ONLY")]
        public static void SentGoogleAnalyticScreen(string screen_title)
        {
            try
            {
                if (GoogleAnalyticsV3.instance != null)
                {
                    GoogleAnalyticsV3.instance.LogScreen(screen_title);
                }
            }
            catch
            {
            }
        }

        public static void SentGoogleAnalyticEvent(string eventCategory, string eventAction, string eventLabel, long value)
        {
            try
            {
                if (GoogleAnalyticsV3.instance != null)
                {
                    GoogleAnalyticsV3.instance.LogEvent(eventCategory, eventAction, eventLabel, value);
                }
            }
            catch
            {
            }
        }

        [Conditional("RELEASE_ONLY")]
        public static void SentGoogleAnalyticException(string exceptionContent, bool isCrashed)
        {
            try
            {
                if (GoogleAnalyticsV3.instance != null)
                {
                    GoogleAnalyticsV3.instance.LogException(exceptionContent, isCrashed);
                }

            }
            catch
            {

            }
        }
    }
}
