/*
 * Normalizes an svnbin URL and derives a version tag from it: the lower-case hex MD5 of the URL's
 * UTF-8 bytes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Ixvirex
{
    public static class SVNBIN
    {
        // svnbin 網址 => 資源網址, 以單一個 / 結尾
        public static string GetURL(string _svnbinUrl)
        {
            // " a/b// " becomes "a/b/": whitespace and every trailing slash are removed, then
            // exactly one is added, so a second call changes nothing.
            return _svnbinUrl.Trim().TrimEnd('/') + "/";
        }

        // 資源網址的 MD5 即為此版本的 MD5 版號
        public static string GetMD5(string _assetUrl)
        {
            if (string.IsNullOrEmpty(_assetUrl))
            {
                return string.Empty;
            }

            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(_assetUrl));
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
