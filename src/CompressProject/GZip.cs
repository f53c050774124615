/*
 * Unpacks a gzip-compressed tar file into a destination folder and reports failure through a
 * GZipResult instead of throwing. Any exception while opening, decompressing or extracting sets
 * Errors and keeps the message.
 */
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;

namespace CompressProject
{
    public static class GZip
    {
        // 將 _srcFolder + _fileName (gzip 壓縮的 tar) 解壓縮到 _destFolder, 覆蓋舊檔
        public static GZipResult Decompress(string _srcFolder, string _destFolder, string _fileName)
        {
            GZipResult result = new GZipResult();
            try
            {
                // Creates the destination and any missing parents first, so extracting into a new
                // folder works; an existing folder is kept.
                Directory.CreateDirectory(_destFolder);
                // The path is plain concatenation, so _srcFolder must end with a separator.
                using (FileStream fileStream = File.OpenRead(_srcFolder + _fileName))
                using (GZipInputStream gzipStream = new GZipInputStream(fileStream))
                using (TarArchive archive = TarArchive.CreateInputTarArchive(gzipStream, Encoding.UTF8))
                {
                    archive.ExtractContents(_destFolder);
                }
            }
            catch (Exception e)
            {
                result.Errors = true;
                result.ErrorMessage = e.Message;
            }
            return result;
        }
    }
}
