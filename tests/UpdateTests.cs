/*
 * Tests the updater form against a site folder served by the harness. Each test puts files and a
 * version.xml into a new temp folder and writes a local version file. It then serves the folder
 * and drives the form. Pump waits for a flag set by a form event, with a limit of 10000. Files the
 * tests write locally are deleted after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Tempest.Client;
using Xunit;

namespace Tempest.Tests
{
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty site folder.
        /// </summary>
        private readonly string site = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        /// <summary>
        /// File.Delete does not throw for a missing file, so each test may leave any subset of
        /// these names behind.
        /// </summary>
        public void Dispose()
        {
            foreach (string name in new[] { "a.txt", "b.txt", "a.txt.old", "b.txt.old" })
                File.Delete(Program.GetLocalAppFile(name));
        }

        /// <summary>
        /// Writes into the folder that ServeSite exposes, so the content becomes downloadable.
        /// </summary>
        private void Publish(string name, string content)
        {
            File.WriteAllText(Path.Combine(site, name), content);
        }

        [Fact]
        public void UpdaterDownloadsWhatTheFolderLacksAndKeepsTheSiteList()
        {
            Publish("a.txt", "first");
            Publish("b.txt", "second");
            Harness.WriteVersions(Path.Combine(site, "version.xml"), "a.txt", "1", "b.txt", "1");
            // The local list names only settings.xml, so both a.txt and b.txt count as missing and
            // must be downloaded.
            Harness.WriteVersions(Program.VersionFilePath, "settings.xml", "1");
            using (Harness.ServeSite(site))
            using (UpdateForm form = new UpdateForm())
            {
                bool done = false;
                form.UpdateSuccessful += (sender, e) => done = true;
                form.Show();
                // Called with no file list, unlike the next test, which passes the list it
                // computed.
                form.StartDownload();
                Assert.True(Harness.Pump(() => done, 10000));
                Assert.Equal("second", File.ReadAllText(Program.GetLocalAppFile("b.txt")));
                Assert.Contains("b.txt", form.Controls.Find("filesListBox", true)[0].Text);
                // An empty result after success shows that the local version list was updated to
                // match the site.
                Assert.Empty(form.GetFilesNeeded());
            }
        }

        [Fact]
        public void ChangedVersionIsDownloadedAgain()
        {
            Publish("a.txt", "new");
            // A stale local copy at version 1 against site version 2 means a.txt is needed even
            // though it exists.
            File.WriteAllText(Program.GetLocalAppFile("a.txt"), "old");
            Harness.WriteVersions(Program.VersionFilePath, "a.txt", "1");
            Harness.WriteVersions(Path.Combine(site, "version.xml"), "a.txt", "2");
            using (Harness.ServeSite(site))
            using (UpdateForm form = new UpdateForm())
            {
                List<string> needed = form.GetFilesNeeded();
                Assert.Equal(new[] { "a.txt" }, needed);
                bool done = false;
                form.UpdateSuccessful += (sender, e) => done = true;
                form.Show();
                form.StartDownload(needed);
                Assert.True(Harness.Pump(() => done, 10000));
                Assert.Equal("new", File.ReadAllText(Program.GetLocalAppFile("a.txt")));
                XmlDocument local = new XmlDocument();
                local.Load(Program.VersionFilePath);
                // After the download, the local entry carries the site's version.
                Assert.Equal("2", ((XmlElement)local.GetElementsByTagName("file")[0]).GetAttribute("version"));
            }
        }

        [Fact]
        public void FilesNeededFollowTheSiteList()
        {
            File.WriteAllText(Program.GetLocalAppFile("a.txt"), "a");
            File.WriteAllText(Program.GetLocalAppFile("b.txt"), "b");
            Harness.WriteVersions(Program.VersionFilePath, "a.txt", "1", "b.txt", "1");
            // b.txt has no version, c.txt is not in the folder, a.txt is up to date.
            Harness.WriteVersions(Path.Combine(site, "version.xml"), "a.txt", "1", "b.txt", null, "c.txt", "1");
            // The expected order follows the site list, and the up-to-date a.txt is left out.
            using (Harness.ServeSite(site))
            using (UpdateForm form = new UpdateForm())
                Assert.Equal(new[] { "b.txt", "c.txt" }, form.GetFilesNeeded());
        }

        [Fact]
        public void UnreachableOrCorruptedSiteIsReported()
        {
            using (UpdateForm form = new UpdateForm())
            {
                // No site is served yet, so the fetch itself fails.
                Assert.Contains("unable to retrieve the list", Assert.Throws<Exception>(() => form.GetFilesNeeded()).Message);
                // A files root with no file entries still counts as corrupted.
                File.WriteAllText(Path.Combine(site, "version.xml"), "<?xml version=\"1.0\"?><files></files>");
                using (Harness.ServeSite(site))
                    Assert.Contains("master version list appears corrupted", Assert.Throws<Exception>(() => form.GetFilesNeeded()).Message);
                // A document with another root element is also reported as corrupted.
                File.WriteAllText(Path.Combine(site, "version.xml"), "<?xml version=\"1.0\"?><list />");
                using (Harness.ServeSite(site))
                    Assert.Contains("master version list appears corrupted", Assert.Throws<Exception>(() => form.GetFilesNeeded()).Message);
            }
        }

        [Fact]
        public void CancelStopsTheUpdate()
        {
            using (UpdateForm form = new UpdateForm())
            {
                bool canceled = false;
                form.UpdateCanceled += (sender, e) => canceled = true;
                form.Show();
                // The click happens before any download starts, and the event is checked at once,
                // with no pumping.
                Harness.Button(form, "Cancel").PerformClick();
                Assert.True(canceled);
                Assert.False(form.Updated);
            }
        }
    }
}
