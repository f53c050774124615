/*
 * Builds the address of a version file from the asset base URL and fetches it with HTTP GET. The
 * first element of the parsed JSON is kept as SvnbinVersion. Up to four attempts run back to back
 * within one enumeration step, because the loop never yields.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;

namespace MainFlow
{
    public class LoadSvnbinClientVersion : FlowBase
    {
        string mAssetURL;
        
        string mSvnbinVersion;
        public string SvnbinVersion
        {
            get { return mSvnbinVersion; }
        }

        public LoadSvnbinClientVersion(string _assetURL)
        {
            mAssetURL = _assetURL;
            mProcess = Start();
        }
        protected override IEnumerator<int> Start()
        {
            mErrorMessage = "連線失敗, 請稍後再試\nConnection failed. Try again later.";
            
            HttpWebRequest request = null;
            // The relative path is appended directly, so mAssetURL must end with a separator.
            string url = string.Format("{0}MainProgram/win/gunsrush_standalone_ver.txt", mAssetURL);
            int count = 0;
            // A true Result stops the loop on success, and count running from 0 to 3 bounds the
            // number of tries.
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
                        // The reader is closed before parsing, and the using block still disposes
                        // the response afterwards.
                        StreamReader reader = new StreamReader(webResponse.GetResponseStream());
                        string message = reader.ReadToEnd();
                        reader.Close();
                        webResponse.Close();

                        JSONObject json = new JSONObject(message);

                        // Only the first element is read. If it is empty, an error log is set and
                        // the attempt counts as failed.
                        string version = Convert.ToString(json.list[0]);
                        if (!string.IsNullOrEmpty(version))
                        {
                            mSvnbinVersion = version;
                            Result = true;
                            yield break;
                        }
                        else
                        {
                            mErrorLog = "<GRUpdater>gunsrush_standalone_ver.txt內容是空的";
                            ++count;
                            continue;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure to connect, read or parse, including a document with no first
                    // element, uses up one attempt and overwrites mErrorLog.
                    mErrorLog = string.Format("<GRUpdater>連線{0}回應異常: {1}", url, e.Message);
                    ++count;
                }
            }
        }
    }
}
