/*
 * Deletes a directory tree, then polls one enumeration step at a time until the directory is gone.
 * Result is set true on success, and also when the directory never existed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MainFlow
{
    public class DeleteLocalFiles : FlowBase
    {
        string mPath;

        public DeleteLocalFiles( string _path )
        {
            mPath = _path;

            mProcess = Start();
        }

        protected override IEnumerator<int> Start()
        {
            bool hasException = false;

            if (Directory.Exists(mPath))
            {
                try
                {
                    // This is a recursive delete. A locked or denied file throws here, which ends
                    // the flow with Result still false.
                    Directory.Delete(mPath, true);
                }
                catch (Exception e)
                {
                    hasException = true;
                    mErrorMessage = "存取被拒, 請關閉開啟中的檔案,稍後再嘗試\nAccess denied. Something being used by another, try again later.";
                    mErrorLog = e.Message;
                    yield break;
                }

                int count = 0;
                // The directory can still exist after Delete returns, so each step checks again.
                // Counts 0 to 59 are yielded, and on the sixty-first check the flow gives up with
                // Result false.
                while(!hasException && Directory.Exists(mPath))
                {
                    if(count >= 60)
                    {
                        mErrorMessage = "發生不明錯誤, 請重新執行\nError! Try again.";
                        mErrorLog = "刪除檔案等待太久無回應";
                        yield break;
                    }
                    yield return count;
                    ++count;
                }

                Result = !hasException;
            }
            else
            {
                Result = true;
            }
        }
    }
}
