/*
 * Downloads one file asynchronously to a local path, retrying failed attempts, and forwards
 * percentage progress to Event_Progress. Start begins a WebClient download, then yields 0 on each
 * step until the completion callback sets mCompleted and Result. The wait only ends if the caller
 * keeps enumerating.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace MainFlow
{
    public class DownloadMainFile : FlowBase
    {
        const int kMaxTry = 3;

        public Action<int> Event_Progress;

        string mURL;
        string mPath;
        bool mCompleted;

        public DownloadMainFile(string _url, string _folderPath, string _fileName)
        {
            // The fixed relative path is appended straight onto _url, so _url must end with a
            // separator. Likewise, _folderPath must end with one, because the file name is joined
            // to it directly.
            mURL = string.Format("{0}MainProgram/win/gunsrush_standalone.unity3d", _url);
            mPath = string.Format("{0}{1}", _folderPath, _fileName);

            mProcess = Start();
        }

        protected override IEnumerator<int> Start()
        {
            mErrorMessage = "下載失敗, 請稍後再試\nDownload failed. Try again later.";

            string url = mURL;
            string filepath = mPath;
            int count = 0;
            // count runs from 0 to kMaxTry, allowing up to four attempts. A true Result set by the
            // completion callback stops the loop early.
            while (!Result && count <= kMaxTry)
            {
                try
                {
                    Uri uri = new Uri(url);
                    WebClient webClient = new WebClient();
                    webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(myWebClient_DownloadFileCompleted);
                    webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(myWebClient_DownloadProgressChanged);
                    // This call only starts the transfer. Errors raised while starting are caught
                    // below, while errors during the transfer arrive through the completion
                    // callback.
                    webClient.DownloadFileAsync(uri, filepath);
                }
                catch (Exception e)
                {
                    WebException we = e as WebException;
                    if (we != null)
                    {
                        string code = string.Empty;
                        if (we.Status == WebExceptionStatus.ProtocolError && we.Response != null)
                        {
                            HttpWebResponse webResponse = we.Response as HttpWebResponse;
                            if (webResponse != null)
                            {
                                code = webResponse.StatusCode.ToString();
                            }
                        }
                        mErrorLog = string.Format("<GRUpdater>Error occur in 下載主程式: {0} ({1}: {2})", we.Message, we.Status.ToString(), code);
                    }
                    else
                    {
                        mErrorLog = string.Format("<GRUpdater>Error occur in 下載主程式: {0}", e.Message);
                    }
                    // A failure while setting up is retried at once, without yielding.
                    ++count;
                    continue;
                }

                while (!mCompleted)
                {
                    yield return 0;
                }

                if (Result)
                {
                    yield break;
                }
                // mCompleted is cleared so the next attempt waits for its own completion rather
                // than the previous one.
                mCompleted = false;
                ++count;
            }
        }
        void myWebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            int progress = e.ProgressPercentage;
            if (Event_Progress != null)
            {
                Event_Progress(progress);
            }
        }
        void myWebClient_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            // The client disposes itself here. A null Error marks success, any error message goes
            // to mErrorLog, and setting mCompleted releases the wait loop in Start.
            if (e.Error != null)
            {
                mErrorLog = string.Format("<GRUpdater>Error occur in 下載主程式: {0}", e.Error.Message);
            }
            Result = e.Error == null;
            mCompleted = true;
        }
    }
}
