/*
 * Fetches a JSON document with HTTP GET and collects the version strings it lists into
 * RequireVersions. All attempts run synchronously within a single enumeration step, because the
 * retry loop never yields. Result becomes true once at least one non-empty version has been read.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;

namespace MainFlow
{
    public class LoadOnlineVersion : FlowBase
    {
        string mURL;

        List<string> mRequireVersions = new List<string>();
        public List<string> RequireVersions
        {
            get { return mRequireVersions; }
        }

        public LoadOnlineVersion(string _url)
        {
            mURL = _url;

            mProcess = Start();
        }
        protected override IEnumerator<int> Start()
        {
            mErrorMessage = "連線失敗, 請稍後再試\nConnection failed. Try again later.";

            HttpWebRequest request = null;
            string url = mURL;
            int count = 0;
            // count runs from 0 to 3, allowing up to four attempts. After a run of failures,
            // mErrorLog holds only the most recent cause.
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

                        JSONObject json = new JSONObject(message);
                        // The first top-level element is turned back into text and parsed again as
                        // its own list. For example, if it holds "1.0" and "1.1", both are added
                        // as entries.
                        JSONObject fileList = new JSONObject(Convert.ToString(json.list[0]));
                        foreach (System.Object file in fileList.list)
                        {
                            string version = Convert.ToString(file);
                            // Empty entries are skipped, so a list containing only empty strings
                            // counts as a failed attempt.
                            if (!string.IsNullOrEmpty(version))
                            {
                                mRequireVersions.Add(version);
                            }
                        }

                        if (mRequireVersions.Count > 0)
                        {
                            Result = true;
                            yield break;
                        }
                        else
                        {
                            mErrorLog = "<GRUpdater>ver.php版號是空的";
                            ++count;
                            continue;
                        }
                    }
                }
                catch (Exception e)
                {
                    // This covers network errors, non-success responses and a reply with no first
                    // element. Each of these uses up one attempt.
                    mErrorLog = string.Format("<GRUpdater>連線{0}回應異常: {1}", url, e.Message);
                    ++count;
                }
            }
        }
    }
}
