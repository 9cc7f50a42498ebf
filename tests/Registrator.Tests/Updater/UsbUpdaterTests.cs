/*
 * Builds a stick folder holding an update description and one package. It then checks that
 * UsbUpdater reads the description, checks the package's MD5 sum and copies the package into a
 * folder named by the build version. It also checks that the updater fails when the package is
 * missing or its sum differs. Each test gets its own temp root, which Dispose removes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using DALMELIO.Updater;
using Xunit;

namespace Registrator.Tests.Updater
{
    public class UsbUpdaterTests : IDisposable
    {
        private readonly string root = Directory.CreateTempSubdirectory("usbupd").FullName;

        public void Dispose() => Directory.Delete(root, true);

        /// <summary>
        /// Records each report on the calling thread, so Last holds the final value as soon as
        /// Download returns.
        /// </summary>
        private class SyncProgress : IProgress<int>
        {
            public int Last;
            public void Report(int value) => Last = value;
        }

        /// <summary>
        /// Lower-case hex, the form written into the description.
        /// </summary>
        private static string Md5(byte[] data) => Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();

        private string MakeStick(string apkName, byte[] content, string md5)
        {
            var stick = Directory.CreateDirectory(Path.Combine(root, "stick")).FullName;
            // The description gives build version 7 and one package entry whose url is the file
            // name and whose md5 is the given sum, which need not match the content.
            File.WriteAllText(Path.Combine(stick, "update_info.json"),
                "{\"build_version\": 7, \"build_datetime\": 0, \"apks\": [{\"url\": \"" + apkName + "\", \"version\": 7, \"md5\": \"" + md5 + "\"}]}");
            if (content != null)
                File.WriteAllBytes(Path.Combine(stick, apkName), content);
            return stick;
        }

        [Fact]
        public void Usb_update_copies_the_named_files_with_checked_sums_and_reports_a_missing_one()
        {
            var apk = new byte[] { 1, 2, 3, 4, 5 };
            var stick = MakeStick("app.apk", apk, Md5(apk));
            var dest = Path.Combine(root, "dest");
            var updater = new UsbUpdater(stick, "update_info.json", dest);

            var info = updater.GetUpdateInfo();
            Assert.False(info.IsError);
            Assert.Equal(7, info.Data.BuildVersion);

            var progress = new SyncProgress();
            var result = updater.Download(progress, CancellationToken.None);
            Assert.False(result.IsError, result.Message);
            // The copy lands under dest/7 because the description's build version is 7.
            Assert.Equal(apk, File.ReadAllBytes(Path.Combine(dest, "7", "app.apk")));
            Assert.Equal(100, progress.Last);
            Assert.True(updater.CheckIfAllFilesIsExist());

            File.Delete(Path.Combine(stick, "app.apk"));
            // A fresh destination keeps the earlier copy from standing in for the missing package.
            var missing = new UsbUpdater(stick, "update_info.json", Path.Combine(root, "dest2"));
            missing.GetUpdateInfo();
            Assert.True(missing.Download(progress, CancellationToken.None).IsError);
        }

        [Fact]
        public void A_file_whose_sum_differs_from_the_description_is_refused()
        {
            // The sum written is that of the single byte 1, not of the stored bytes 9, 9.
            var stick = MakeStick("app.apk", new byte[] { 9, 9 }, Md5(new byte[] { 1 }));
            var updater = new UsbUpdater(stick, "update_info.json", Path.Combine(root, "dest"));
            updater.GetUpdateInfo();

            var result = updater.Download(new SyncProgress(), CancellationToken.None);

            Assert.True(result.IsError);
            Assert.Equal(DownloadUpdateError.CheckSumError, result.ErrorCode);
        }
    }
}
