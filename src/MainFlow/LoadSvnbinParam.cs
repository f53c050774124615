/*
 * Queries a parameter endpoint with HTTP GET and extracts one address from its JSON reply. That
 * address is passed through Ixvirex.SVNBIN.GetURL to set AssetURL. Up to four attempts run within
 * a single enumeration step, with no yield between them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;

namespace MainFlow
{
    public class LoadSvnbinParam : FlowBase
    {
        bool mIsOnline;
        string mTestServer;
        string mURL;

        public string AssetURL { get; private set; }
        
        public LoadSvnbinParam(bool _isOnline, string _testServer, string _url)
        {
            mIsOnline = _isOnline;
            mTestServer = _testServer;
            mURL = _url;
            mProcess = Start();
        }
        protected override IEnumerator<int> Start()
        {
            mErrorMessage = "連線失敗, 請稍後再試\nConnection failed. Try again later.";
            
            HttpWebRequest request = null;
            // When not online, the test server name is appended after a question mark as the test
            // query parameter.
            string url = mIsOnline ? mURL : string.Format("{0}?test={1}", mURL, mTestServer);
            int count = 0;
            while (!Result && count <= 3)
            {
                try
                {
                    request = WebRequest.Create(url) as HttpWebRequest;
                    request.Method = "GET";
                }
                catch (Exception e)
                {
                    mErrorLog = string.Format("<GRUpdater>建立連線{0}失敗: {1}", url, e.Message);
                    ++count;
                    continue;
                }

                try
                {
                    using (HttpWebResponse webResponse = request.GetResponse() as HttpWebResponse)
                    {
                        StreamReader reader = new StreamReader(webResponse.GetResponseStream());
                        string message = reader.ReadToEnd();
                        reader.Close();
                        webResponse.Close();

                        // The reply's second top-level element is turned back into text and parsed
                        // again, and its first element is taken as the address. A reply with fewer
                        // than two elements throws and costs an attempt.
                        JSONObject jsonSvnbin = new JSONObject(Convert.ToString(new JSONObject(message).list[1]));
                        string svnbinUrl = Convert.ToString(jsonSvnbin.list[0]);
                        if (!string.IsNullOrEmpty(svnbinUrl))
                        {
                            // AssetURL is set only on success and stays null otherwise.
                            AssetURL = Ixvirex.SVNBIN.GetURL(svnbinUrl);
                            Result = true;
                            yield break;
                        }
                        else
                        {
                            mErrorLog = "<GRUpdater>svnbin網址是空的";
                            ++count;
                            continue;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception, including one thrown by GetURL, is recorded here and counts
                    // as one attempt.
                    mErrorLog = string.Format("<GRUpdater>連線{0}回應異常: {1}", url, e.Message);
                    ++count;
                }
            }
        }
    }
}
