/*
 * Runs the online update steps end to end against a local HTTP server. The shared class fixture
 * starts that server on a free loopback port and installs it as the default web proxy, so requests
 * to the example hosts are answered from local files. Each step is run to completion like an
 * enumerator, and then its Result and outputs are checked. The tests cover the updater setting
 * version, the asset URL for online and test servers, the client version, download progress and
 * unpacking, the test batch file, and how unserved URLs fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CompressProject;
using MainFlow;
using Xunit;

namespace Ixvirex.Tests
{
    // The update steps in CheckForUpdates' order, against the update servers' stand-in, reached as the HTTP proxy.
    public class UpdateStepsTests : IClassFixture<UpdateStepsTests.Server>, IDisposable
    {
        // the URLs that MainWindow names
        const string UPDATER_SETTING_VER_URL = "http://updates.example/gunsrush/ver.php?updater_setting_ver";
        /// <summary>
        /// The server appends the query after an underscore to choose the local file, so each query
        /// names a different answer.
        /// </summary>
        const string VER_URL = "http://updates.example/gunsrush/ver.php?client_version";
        const string BUNDLE_PARAM_URL = "http://updates.example/gunsrush/ClientCheckCopy.php";

        public class Server : IDisposable
        {
            HttpListener mListener;

            public Server()
            {
                // Binding to port 0 lets the OS pick a free port, which is read back from the
                // endpoint. Stopping the probe frees that port for the HTTP listener.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                mListener = UpdateServer.Program.Start(port);
                // Sets the process-wide default proxy, so WebRequest calls that use it reach this
                // server whatever host they name.
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
            }

            public void Dispose()
            {
                // Closing the listener makes GetContext in the serve loop throw, which ends the
                // background thread.
                mListener.Close();
            }
        }

        /// <summary>
        /// Only some tests create this folder, so Dispose checks that it exists before deleting it.
        /// </summary>
        string mFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public void Dispose()
        {
            if (Directory.Exists(mFolder))
            {
                Directory.Delete(mFolder, true);
            }
        }

        // as MainWindow drives a step: enumerate until done, then read Result
        internal static T Run<T>(T _flow) where T : FlowBase
        {
            // Each MoveNext advances the step and the yielded values are ignored. The 1 ms sleep
            // keeps the loop from spinning hard.
            IEnumerator<int> e = _flow.GetEnumerator();
            while (e.MoveNext())
            {
                Thread.Sleep(1);
            }
            // Returns the same step, so callers can read its outputs inline, as OnlineAssetURL
            // does.
            return _flow;
        }

        static string OnlineAssetURL()
        {
            // Uses online mode with an empty server name; other tests use the returned asset URL
            // as their base.
            return Run(new LoadSvnbinParam(true, "", BUNDLE_PARAM_URL)).AssetURL;
        }

        [Fact]
        public void UpdaterSettingVersion_IsTheServedOne()
        {
            LoadUpdaterSettingVersion process = Run(new LoadUpdaterSettingVersion(UPDATER_SETTING_VER_URL));
            Assert.True(process.Result);
            Assert.Equal("3", process.Version);
        }

        [Fact]
        public void BundleParam_GivesAssetURL_OnlineAndForATestServer()
        {
            Assert.Equal("http://svnbin.example/r120/", OnlineAssetURL());

            // In test mode the server name replaces the revision segment, so "qa" gives a URL
            // ending in /qa/.
            LoadSvnbinParam test = Run(new LoadSvnbinParam(false, "qa", BUNDLE_PARAM_URL));
            Assert.True(test.Result);
            Assert.Equal("http://svnbin.example/qa/", test.AssetURL);
        }

        [Fact]
        public void ClientVersion_IsAmongTheRequiredOnes()
        {
            LoadOnlineVersion online = Run(new LoadOnlineVersion(VER_URL));
            LoadSvnbinClientVersion client = Run(new LoadSvnbinClientVersion(OnlineAssetURL()));
            Assert.True(online.Result);
            Assert.True(client.Result);
            // The svnbin client version must be one of the versions that the online version page
            // requires.
            Assert.Contains(client.SvnbinVersion, online.RequireVersions);
        }

        [Fact]
        public void MainFile_DownloadsWithProgress_AndUnpacksIntoTheGameFolder()
        {
            Directory.CreateDirectory(mFolder);
            int progress = 0;
            DownloadMainFile download = new DownloadMainFile(OnlineAssetURL(), mFolder, "MD5File");
            // Keeps the highest value reported. The SpinUntil below waits up to 5 seconds for it
            // to reach 100 after Run returns.
            download.Event_Progress = p => progress = Math.Max(progress, p);
            Assert.True(Run(download).Result);
            Assert.True(SpinWait.SpinUntil(() => progress == 100, 5000));

            string gameFolder = mFolder + "Game" + Path.DirectorySeparatorChar;
            // Unpacking the downloaded file shows it is a valid package with gunsrush.exe at its
            // root.
            GZipResult result = CompressProject.GZip.Decompress(mFolder, gameFolder, "MD5File");
            Assert.False(result.Errors, result.ErrorMessage);

            string errLog;
            Assert.NotEmpty(FileCheck.GetFileCRC(gameFolder + "gunsrush.exe", out errLog));
            Assert.Empty(errLog);
        }

        [Fact]
        public void TestServer_BatchFile_IsSavedIntoTheGameFolder()
        {
            string gameFolder = mFolder + "Game" + Path.DirectorySeparatorChar;
            // The step saves the batch under the given name in the game folder, and the content
            // check confirms it names the game executable.
            Assert.True(Run(new DownloadTestBatchFile(gameFolder, "pc_test.bat")).Result);
            Assert.Contains("gunsrush.exe", File.ReadAllText(gameFolder + "pc_test.bat"));
        }

        [Fact]
        public void UnservedURL_FailsWithMessageAndLog()
        {
            const string url = "http://updates.example/gunsrush/missing.php";
            // A 404 from the server must make the step fail, not throw, with a message and a log
            // that names the URL.
            LoadOnlineVersion process = Run(new LoadOnlineVersion(url));
            Assert.False(process.Result);
            Assert.False(string.IsNullOrEmpty(process.ErrorMessage));
            Assert.Contains(url, process.ErrorLog);

            // a package that isn't served fails the download
            Directory.CreateDirectory(mFolder);
            // The server answers 404 for the missing package, and the step's log carries that
            // status code.
            DownloadMainFile download = Run(new DownloadMainFile("http://svnbin.example/missing/", mFolder, "MD5File"));
            Assert.False(download.Result);
            Assert.Contains("404", download.ErrorLog);
        }
    }
}
