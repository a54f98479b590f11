/*
 * Runs a client update on a background thread. The form either works out which files are out of
 * date, by comparing a downloaded version list with the local one, or takes a list from the
 * caller. It then shows the list, moves existing copies aside, totals their sizes and downloads
 * them one after another. A single WebClient chains each download from the completion handler of
 * the previous one, and a shared token carries the progress state. UI work is marshalled through
 * Invoke. The form ends by raising UpdateSuccessful after writing the server list locally, or
 * UpdateCanceled after an error or cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Xml;
using System.IO;
using System.Threading;

namespace Tempest.Client {
    public partial class UpdateForm : Form {
        private Thread downloadThread;
        /// <summary>
        /// GetFilesNeeded sets this field, and AllDownloadsComplete saves it as the local version
        /// file.
        /// </summary>
        private XmlDocument serverVersionFile;
        private WebClient downloader;
        private bool updated;

        public bool Updated {
            get { return updated; }
        }

        public event EventHandler UpdateSuccessful;
        public event EventHandler UpdateCanceled;

        public UpdateForm() {
            this.InitializeComponent();
            // Cancel stays the result unless AllDownloadsComplete switches it to OK.
            this.DialogResult = DialogResult.Cancel;
            this.updated = false;
            this.progressBar.Minimum = 0;
            // This range matches the 0 to 10000 scale computed in UpdateProgressBar, giving
            // hundredths of a percent.
            this.progressBar.Maximum = 10000;
            this.OnLoad(new EventArgs());
        }

        private void cancelButton_Click(object sender, EventArgs e) {
            this.CancelUpdate();
        }

        private void CancelUpdate() {
            if (this.downloader != null) {
                // The handlers come off before CancelAsync, so the cancelled download neither
                // reports an error nor starts the next file. A new delegate for the same method
                // and target compares equal, so the removal works.
                downloader.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(downloader_DownloadProgressChanged);
                downloader.DownloadFileCompleted -= new AsyncCompletedEventHandler(downloader_DownloadFileCompleted);

                if (downloader.IsBusy) {
                    downloader.CancelAsync();
                }
            }
            if (this.downloadThread != null) {
                // Both thread entry points catch the resulting ThreadAbortException and ignore it.
                this.downloadThread.Abort();
            }
            // UpdateCanceled is raised on the UI thread. If the caller is already on that thread,
            // Invoke runs the delegate at once.
            this.Invoke((MethodInvoker)delegate {
                if (this.UpdateCanceled != null) {
                    this.UpdateCanceled(this, new EventArgs());
                }
            });
        }

        public void StartDownload() {
            this.downloadThread = new Thread(new ThreadStart(this.StartDownloadAll));
            this.downloadThread.Start();
        }

        public void StartDownload(List<string> filesNeeded) {
            this.downloadThread = new Thread(new ParameterizedThreadStart(this.StartDownloadFiles));
            this.downloadThread.Start(filesNeeded);
        }

        private void StartDownloadAll() {
            try {
                List<string> filesNeeded = this.GetFilesNeeded();
                // An empty list goes straight to the success path, which rewrites the local
                // version file.
                if (filesNeeded.Count == 0) {
                    this.AllDownloadsComplete();
                } else {
                    this.ListFilesForUpdate(filesNeeded);
                    this.RenameFiles(filesNeeded);
                    long downloadSize = this.GetTotalDownloadSize(filesNeeded);
                    this.DownloadFiles(filesNeeded, downloadSize);
                }
            } catch (ThreadAbortException) {
                // pass
            } catch (Exception e) {
                // Errors from the worker thread are shown on the UI thread, and DownloadError then
                // cancels the update.
                this.Invoke((MethodInvoker)delegate {
                    this.DownloadError(e);
                });
            }
        }

        private void StartDownloadFiles(object o) {
            try {
                // This is the same pipeline as StartDownloadAll, with the caller's list in place
                // of the computed one.
                List<string> filesNeeded = (List<string>)o;
                if (filesNeeded.Count == 0) {
                    this.AllDownloadsComplete();
                } else {
                    this.ListFilesForUpdate(filesNeeded);
                    this.RenameFiles(filesNeeded);
                    long downloadSize = this.GetTotalDownloadSize(filesNeeded);
                    this.DownloadFiles(filesNeeded, downloadSize);
                }
            } catch (ThreadAbortException) {
                // pass
            } catch (Exception e) {
                this.Invoke((MethodInvoker)delegate {
                    this.DownloadError(e);
                });
            }
        }

        public List<string> GetFilesNeeded() {
            // This makes a network call on the calling thread, and it stores the server list for
            // later saving.
            this.serverVersionFile = this.DownloadVersionFile();
            XmlDocument localVersionFile = this.GetLocalVersionFile();
            XmlNodeList filesListNodes = this.serverVersionFile.GetElementsByTagName("files");
            // A missing files element and an empty files element both count as a corrupt server
            // list.
            if (filesListNodes.Count < 1) {
                throw new Exception("The master version list appears corrupted. Please report this error to the Tempest administrators. Thank you!");
            }
            XmlNode serverFilesNode = filesListNodes[0];
            if (!serverFilesNode.HasChildNodes) {
                throw new Exception("The master version list appears corrupted. Please report this error to the Tempest administrators. Thank you!");
            }
            Dictionary<string, string> localFiles = this.BuildLocalVersionList(localVersionFile);
            return this.GetOutOfDateFiles(serverFilesNode, localFiles);
        }

        private void RenameFiles(List<string> files) {
            foreach (string file in files) {
                try {
                    if (File.Exists(Program.GetLocalAppFile(file))) {
                        string oldFile = Program.GetLocalAppFile(file + ".old");
                        if (File.Exists(oldFile)) {
                            // A leftover .old file from an earlier run would block File.Move, so
                            // it is deleted first.
                            File.Delete(oldFile); // clean up last time
                        }
                        // The current copy is moved aside so that the download can be written
                        // under the original name.
                        File.Move(Program.GetLocalAppFile(file), oldFile);
                    }
                } catch (IOException) {
                    // A locked file is reported through DownloadError. The loop still goes on to
                    // the remaining files.
                    this.DownloadError(new Exception("Tempest was unable to write the updated executable. Please close any other running instances of Tempest and try again."));
                }
            }
        }

        private void ListFilesForUpdate(List<string> files) {
            this.Invoke((MethodInvoker)delegate {
                StringBuilder builder = new StringBuilder();
                foreach (string file in files) {
                    builder.AppendLine(file);
                }
                this.filesListBox.Text = builder.ToString();
            });
        }

        private XmlDocument DownloadVersionFile() {
            using (WebClient downloader = new WebClient()) {
                try {
                    string str = downloader.DownloadString(Program.WebVersionFilePath);
                    XmlDocument file = new XmlDocument();
                    // With no resolver, the parser does not fetch external DTDs or entities named
                    // in the server text.
                    file.XmlResolver = null;
                    file.LoadXml(str);
                    return file;
                }
                catch (WebException) {
                    // Network and parse failures are rethrown as exceptions whose messages are
                    // shown to the user.
                    throw new Exception("Tempest was unable to retrieve the list of current file versions. Please check your internet connection and try again.");
                } catch (XmlException) {
                    throw new Exception("The master version list appears corrupted. Please report this error to the Tempest administrators. Thank you!");
                }
            }
        }

        private XmlDocument GetLocalVersionFile() {
            try {
                XmlDocument file = new XmlDocument();
                file.Load(Program.VersionFilePath);
                return file;
            } catch (XmlException) {
                // A missing, unreadable or malformed local file gives null, which
                // BuildLocalVersionList treats as an empty list.
                return null;
            } catch (DirectoryNotFoundException) {
                return null;
            } catch (UnauthorizedAccessException) {
                return null;
            } catch (FileNotFoundException) {
                return null;
            }
        }

        private Dictionary<string, string> BuildLocalVersionList(XmlDocument localVersionFile) {
            Dictionary<string, string> localFiles = new Dictionary<string, string>();

            XmlNode localFilesNode = null;
            if (localVersionFile != null) {
                XmlNodeList filesListNodes = localVersionFile.GetElementsByTagName("files");
                if (filesListNodes.Count > 0) {
                    localFilesNode = filesListNodes[0];
                }
            }
            if (localFilesNode != null && localFilesNode.HasChildNodes) {
                // The map goes from file name to version. A missing version attribute maps to the
                // empty string, a child with no name is skipped, and a repeated name keeps its
                // last version.
                foreach (XmlNode file in localFilesNode.ChildNodes) {
                    XmlAttribute fileName = file.Attributes["name"];
                    XmlAttribute fileVersion = file.Attributes["version"];
                    if (fileName != null) {
                        localFiles[fileName.Value] = (fileVersion != null ? fileVersion.Value : "");
                    }
                }
            }
            return localFiles;
        }

        private List<string> GetOutOfDateFiles(XmlNode serverFilesNode, Dictionary<string, string> localFiles) {
            List<string> outOfDateFiles = new List<string>();
            foreach (XmlNode file in serverFilesNode.ChildNodes) {
                XmlAttribute filenameAttribute = file.Attributes["name"];
                XmlAttribute versionAttribute = file.Attributes["version"];
                if (filenameAttribute != null) {
                    // A server entry with no version is downloaded on every update.
                    if (versionAttribute == null) {
                        outOfDateFiles.Add(filenameAttribute.Value);
                    } else {
                        string localFileName = Path.Combine(Program.AppDataPath, filenameAttribute.Value);
                        // A file missing under AppDataPath is downloaded, whatever the local list
                        // says about it.
                        if (!File.Exists(localFileName)) {
                            outOfDateFiles.Add(filenameAttribute.Value);
                        } else {
                            string localVersion = null;
                            if (!localFiles.TryGetValue(filenameAttribute.Value, out localVersion)) {
                                outOfDateFiles.Add(filenameAttribute.Value);
                            } else if (localVersion != versionAttribute.Value) {
                                outOfDateFiles.Add(filenameAttribute.Value);
                            }
                        }
                    }
                }
            }
            return outOfDateFiles;
        }

        private long GetTotalDownloadSize(List<string> files) {
            long downloadSize = 0;
            try {
                foreach (string file in files) {
                    // Each file gets its own request, used only to read the response length before
                    // it is closed.
                    WebRequest req = WebRequest.Create(Program.GetWebsiteAppFile(file));
                    req.Credentials = CredentialCache.DefaultCredentials;
                    WebResponse resp = req.GetResponse();
                    downloadSize += resp.ContentLength;
                    resp.Close();
                }
            } catch (WebException) {
                throw new Exception("Tempest was unable to retrieve files for update. Please check your internet connection and try again.");
            }
            return downloadSize;
        }

        private void DownloadFiles(List<string> files, long downloadSize) {
            if (files.Count < 1) {
                return;
            }

            // A single token travels with every chained download, so the byte totals build up
            // across files.
            AsyncDownloadToken token = new AsyncDownloadToken(downloadSize) { Files = files, NextFileToDownload = 0 };
            this.downloader = new WebClient();
            this.downloader.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloader_DownloadProgressChanged);
            this.downloader.DownloadFileCompleted += new AsyncCompletedEventHandler(downloader_DownloadFileCompleted);
            Uri fileToDownload = new Uri(Program.GetWebsiteAppFile(files[0]));
            string localFile = Program.GetLocalAppFile(files[0]);
            // This sets the label to the first file's name before its download begins.
            this.PostDownloadComplete(token);
            this.downloader.DownloadFileAsync(fileToDownload, localFile, token);
        }

        #region Token class

        /// <summary>
        /// FileProgress holds the bytes received so far for the current file. TotalBytesDownloaded
        /// holds the bytes of files already finished. Their sum over DownloadSize gives the overall
        /// progress.
        /// </summary>
        class AsyncDownloadToken {
            private readonly long downloadSize;

            public AsyncDownloadToken(long downloadSize) {
                this.downloadSize = downloadSize;
            }

            public int NextFileToDownload {
                get;
                set;
            }

            public List<string> Files {
                get;
                set;
            }

            public long FileProgress {
                get;
                set;
            }

            public long TotalBytesDownloaded {
                get;
                set;
            }

            public long DownloadSize {
                get { return this.downloadSize; }
            }
        }

        #endregion

        #region Download complete handlers

        private void downloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            AsyncDownloadToken token;
            if ((token = (e.UserState as AsyncDownloadToken)) != null) {
                // This lock serialises the token updates done in this handler.
                lock (token) {
                    token.FileProgress = e.BytesReceived;
                    // For example, with 2,000,000 bytes in total, 500,000 finished and 250,000
                    // received for the current file, the bar gets 10000 * 750000 / 2000000 = 3750.
                    this.UpdateProgressBar(token.FileProgress + token.TotalBytesDownloaded, token.DownloadSize);
                }
            }
        }

        private void downloader_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
            if (e.Error != null) {
                this.DownloadError(e.Error);
            } else {
                AsyncDownloadToken token;
                if ((token = (e.UserState as AsyncDownloadToken)) != null) {
                    // this file completed, so add it to the running total
                    token.TotalBytesDownloaded += token.FileProgress;
                    // move on to the next file
                    token.NextFileToDownload++;
                    if (token.NextFileToDownload >= token.Files.Count) {
                        // we're all done now
                        this.AllDownloadsComplete();
                    } else {
                        this.PostDownloadComplete(token);
                        // The same WebClient is reused for the next file, with the same token
                        // passed back as UserState.
                        WebClient downloader = (sender as WebClient);
                        Uri fileToDownload = new Uri(Program.GetWebsiteAppFile(token.Files[token.NextFileToDownload]));
                        string localFile = Program.GetLocalAppFile(token.Files[token.NextFileToDownload]);
                        downloader.DownloadFileAsync(fileToDownload, localFile, token);
                    }
                }
            }
        }
        #endregion

        #region Cross-thread callbacks

        private void UpdateProgressBar(long bytesDownloaded, long downloadSize) {
            if (!this.IsHandleCreated) {
                return; // a late report for a form that is already closed is dropped
            }
            this.Invoke((MethodInvoker)delegate {
                // Progress is clamped to 0 through 10000. A zero total shows 0 rather than
                // dividing by zero.
                int progress = downloadSize > 0 ? (int)Math.Max(0L, Math.Min((10000L * bytesDownloaded) / downloadSize, 10000L)) : 0;
                this.progressBar.Value = progress;
                this.progressBar.Refresh();
            });
        }

        private void PostDownloadComplete(AsyncDownloadToken token) {
            this.Invoke((MethodInvoker)delegate {
                // The label shows the file at NextFileToDownload, so callers advance the index
                // before calling this.
                this.progressLabel.Text = "Downloading " + token.Files[token.NextFileToDownload];
            });
        }

        private void AllDownloadsComplete() {
            try {
                // write new version file
                using (FileStream fs = File.Open(Program.VersionFilePath, FileMode.Create)) {
                    XmlTextWriter writer = new XmlTextWriter(fs, null);
                    writer.Formatting = Formatting.Indented;
                    this.serverVersionFile.WriteContentTo(writer);
                    writer.Close();
                }
            } catch (Exception) {
                // no big deal, it's just a config file
                this.Invoke((MethodInvoker)delegate {
                    // A failed write only warns, and success is still reported below.
                    MessageBox.Show("Tempest updated successfully, but was unable to write the new version list. If the problem persists, please contact technical support.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                });
            }

            // report success
            this.Invoke((MethodInvoker)delegate {
                // On a form shown with ShowDialog, setting DialogResult closes the form.
                this.DialogResult = DialogResult.OK;
                this.updated = true;
                if (this.UpdateSuccessful != null) {
                    this.UpdateSuccessful(this, new EventArgs());
                }
            });
        }

        private void DownloadError(Exception e) {
            this.Invoke((MethodInvoker)delegate {
                // The message and the cancel run together on the UI thread, so UpdateCanceled
                // follows every reported error.
                MessageBox.Show("Tempest encountered an error while trying to update:\n" + e.Message);
                CancelUpdate();
            });
        }

        #endregion
    }
}
