/*
 * Reads a version string from a URL with a single HTTP GET and no retries, storing the whole
 * response body in Version.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;

namespace MainFlow
{
    public class LoadUpdaterSettingVersion: FlowBase
    {
        string mURL;

        private string mVersion;
        public string Version
        {
            get { return mVersion; }
        }

        public LoadUpdaterSettingVersion( string _url)
        {
            mURL = _url;

            mProcess = Start();
        }
        protected override IEnumerator<int> Start()
        {
            mErrorMessage = "連線失敗, 請稍後再試\nConnection failed. Try again later.";

            HttpWebRequest request = null;
            string url = mURL;
            try
            {
                request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "GET";
            }
            catch (Exception e)
            {
                mErrorLog = string.Format("<GRUpdater>建立連線{0}失敗: {1}", url, e.Message);
                // An address that cannot be used ends the flow at once with Result false.
                yield break;
            }

            // Only WebException is caught, so any other failure while reading propagates out of
            // MoveNext to the caller.
            try
            {
                using (WebResponse webResponse = request.GetResponse())
                {
                    StreamReader reader = new StreamReader(webResponse.GetResponseStream());
                    string message = reader.ReadToEnd();
                    reader.Close();
                    webResponse.Close();

                    // Whitespace and line breaks in the body stay part of Version, so callers
                    // comparing it must allow for them.
                    mVersion = message;
                    // An empty body still counts as success.
                    Result = true;
                    yield break;
                }
            }
            catch (WebException e)
            {
                mErrorLog = string.Format("<GRUpdater>連線{0}回應異常: {1}", url, e.Message);
                yield break;
            }
        }
    }
}
