/*
 * Tests the update steps that work offline. xUnit creates a new class instance for every test, so
 * each test gets its own temporary folder, which the constructor creates and Dispose deletes with
 * its contents. The tests cover deleting the game folder twice, unpacking a small gzip tar both
 * into a new folder and over existing files, a corrupt package, CRC checks before and after a
 * change or deletion, asset URL normalization and hashing, and a repeatable device id.
 */
using System;
using System.IO;
using System.Text;
using CompressProject;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using MainFlow;
using Xunit;

namespace Ixvirex.Tests
{
    // The steps that touch only this machine: game files, checksums, the package, the asset URL and the device id.
    public class LocalStepsTests : IDisposable
    {
        /// <summary>
        /// The trailing separator lets paths be built by concatenation, which is how
        /// GZip.Decompress joins its source folder and file name.
        /// </summary>
        string mFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public LocalStepsTests()
        {
            Directory.CreateDirectory(mFolder);
        }

        public void Dispose()
        {
            // Directory.Delete throws on a missing folder, hence the existence check.
            if (Directory.Exists(mFolder))
            {
                Directory.Delete(mFolder, true);
            }
        }

        [Fact]
        public void DeleteLocalFiles_RemovesTheGameFolder_AndPassesWhenThereIsNone()
        {
            string gameFolder = mFolder + "Game" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(gameFolder + "Data");
            File.WriteAllText(gameFolder + "Data" + Path.DirectorySeparatorChar + "level.txt", "1");

            // the folder with its files, then no folder
            for (int run = 0; run < 2; ++run)
            {
                // UpdateStepsTests.Run drives the step's enumerator to completion before Result is
                // read.
                Assert.True(UpdateStepsTests.Run(new DeleteLocalFiles(gameFolder)).Result);
                Assert.False(Directory.Exists(gameFolder));
            }
        }

        [Fact]
        public void Decompress_UnpacksIntoANewFolder_AndOverwrites()
        {
            // Writes a one-entry package as tar inside gzip. The using blocks must close before
            // decompressing so that the file is complete.
            using (Stream file = File.Create(mFolder + "MD5File"))
            using (TarOutputStream tar = new TarOutputStream(new GZipOutputStream(file), Encoding.UTF8))
            {
                byte[] data = Encoding.UTF8.GetBytes("game");
                TarEntry entry = TarEntry.CreateTarEntry("Data/gunsrush.exe");
                // A tar header records the entry's size, so it is set before the data is written.
                entry.Size = data.Length;
                tar.PutNextEntry(entry);
                tar.Write(data, 0, data.Length);
                tar.CloseEntry();
            }
            string exe = mFolder + "Game" + Path.DirectorySeparatorChar + "Data" + Path.DirectorySeparatorChar + "gunsrush.exe";

            Assert.False(CompressProject.GZip.Decompress(mFolder, mFolder + "Game", "MD5File").Errors);
            // Changing the file between the two runs shows that the second extraction overwrites
            // it rather than skipping it.
            File.WriteAllText(exe, "changed");
            Assert.False(CompressProject.GZip.Decompress(mFolder, mFolder + "Game", "MD5File").Errors);
            Assert.Equal("game", File.ReadAllText(exe));
        }

        [Fact]
        public void Decompress_OfACorruptPackage_GivesErrors()
        {
            // Plain text is not gzip data, so Decompress must catch the resulting exception and
            // report it instead of letting it escape.
            File.WriteAllText(mFolder + "MD5File", "not a package");
            GZipResult result = CompressProject.GZip.Decompress(mFolder, mFolder + "Game", "MD5File");
            Assert.True(result.Errors);
            Assert.False(string.IsNullOrEmpty(result.ErrorMessage));
        }

        [Fact]
        public void IsNeedUpdate_FollowsTheSavedCRC()
        {
            string exe = mFolder + "gunsrush.exe";
            File.WriteAllText(exe, "game");
            string errLog;
            string crc = FileCheck.GetFileCRC(exe, out errLog);

            Assert.Matches("^[0-9A-F]{8}$", crc);
            // Passing the saved CRC in lower case checks that the comparison ignores case.
            Assert.False(FileCheck.IsNeedUpdate(exe, crc.ToLowerInvariant(), out errLog));
            File.WriteAllText(exe, "game 2");
            Assert.True(FileCheck.IsNeedUpdate(exe, crc, out errLog));
            File.Delete(exe);
            // A missing file returns true before any CRC is computed, so errLog stays empty.
            Assert.True(FileCheck.IsNeedUpdate(exe, crc, out errLog));
            Assert.True(string.IsNullOrEmpty(errLog));
        }

        [Fact]
        public void GetFileCRC_OfAMissingFile_SetsErrLog()
        {
            string errLog;
            // Opening a missing file fails inside GetFileCRC, which returns an empty string and
            // keeps the exception message.
            Assert.Equal(string.Empty, FileCheck.GetFileCRC(mFolder + "gunsrush.exe", out errLog));
            Assert.False(string.IsNullOrEmpty(errLog));
        }

        [Fact]
        public void AssetURL_EndsInOneSlash_AndGivesTheMD5Version()
        {
            // Surrounding spaces are trimmed and one slash is added; feeding the result back in
            // leaves it unchanged.
            string url = SVNBIN.GetURL(" http://svnbin.example/r120 ");
            Assert.Equal("http://svnbin.example/r120/", url);
            Assert.Equal(url, SVNBIN.GetURL(url));

            // MD5 gives 16 bytes, which is 32 lower-case hex digits. The same URL always hashes
            // alike, another revision path hashes differently, and empty input returns empty at
            // once.
            Assert.Matches("^[0-9a-f]{32}$", SVNBIN.GetMD5(url));
            Assert.Equal(SVNBIN.GetMD5(url), SVNBIN.GetMD5(url));
            Assert.NotEqual(SVNBIN.GetMD5(url), SVNBIN.GetMD5("http://svnbin.example/r121/"));
            Assert.Equal(string.Empty, SVNBIN.GetMD5(string.Empty));
        }

        [Fact]
        public void DeviceID_IsStable()
        {
            string id = DeviceID.GetDeviceID();
            Assert.False(string.IsNullOrEmpty(id));
            Assert.Equal(id, DeviceID.GetDeviceID());
        }
    }
}
