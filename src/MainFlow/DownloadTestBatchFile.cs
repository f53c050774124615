/*
 * Downloads a fixed remote batch file into the game folder in one blocking step, creating the
 * folder first if needed. Result is true only if the download finished without throwing.
 */
using System.Collections.Generic;
using System.Net;
using System.IO;

namespace MainFlow
{
    public class DownloadTestBatchFile : FlowBase
    {
        const string downloadFileURL = "http://downloads.example/public/standalone_test/pc_test.bat";

        string mGameFolder;
        string mFileName;

        public DownloadTestBatchFile(string _gameFolder, string _fileName)
        {
            mGameFolder = _gameFolder;
            mFileName = _fileName;

            mProcess = Start();
        }
        protected override IEnumerator<int> Start()
        {
            if(!Directory.Exists(mGameFolder))
            {
                Directory.CreateDirectory(mGameFolder);
            }

            // The parts are joined with a backslash, so mGameFolder needs no trailing separator.
            string downloadPath = string.Format(@"{0}\{1}",mGameFolder, mFileName);

            // Any exception is swallowed below, leaving Result false and both ErrorLog and
            // ErrorMessage unset.
            try
            {
                using (WebClient web = new WebClient())
                {
                    web.DownloadFile(downloadFileURL, downloadPath);
                }
                Result = true;
            }
            catch
            {

            }
            yield break;
        }
    }
}
