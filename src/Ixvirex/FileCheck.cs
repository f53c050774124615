/*
 * Decides whether a file needs refreshing by comparing its CRC-32 with an expected value. Errors
 * come back through an out string rather than as exceptions.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Checksum;

namespace Ixvirex
{
    public static class FileCheck
    {
        // 檔案的 CRC-32, 8 位大寫16進位; 失敗時回傳空字串, 錯誤寫入 _errLog
        public static string GetFileCRC(string _path, out string _errLog)
        {
            _errLog = string.Empty;
            try
            {
                Crc32 crc = new Crc32();
                // Reads in fixed 81920-byte chunks so memory use doesn't grow with file size, and
                // hashes only the first count bytes of each read.
                byte[] buffer = new byte[81920];
                using (FileStream stream = File.OpenRead(_path))
                {
                    int count;
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        crc.Update(new ArraySegment<byte>(buffer, 0, count));
                    }
                }
                // X8 pads to eight digits, so a CRC of 0x1A2B becomes 00001A2B.
                return crc.Value.ToString("X8");
            }
            catch (Exception e)
            {
                _errLog = e.Message;
                return string.Empty;
            }
        }

        // 檔案不存在或 CRC 不符時需要更新
        public static bool IsNeedUpdate(string _path, string _crc, out string _errLog)
        {
            _errLog = string.Empty;
            if (!File.Exists(_path))
            {
                return true;
            }
            // The comparison ignores case, so a lower-case saved CRC still matches. A read failure
            // gives an empty string, which differs from any non-empty _crc and so reports that an
            // update is needed.
            return !string.Equals(GetFileCRC(_path, out _errLog), _crc, StringComparison.OrdinalIgnoreCase);
        }
    }
}
