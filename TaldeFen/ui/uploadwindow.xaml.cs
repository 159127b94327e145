/*
 * Uploads a tree of RootDirectory objects to the remote service one photo at a time, and reports
 * progress and totals to the App. StartUpload sets the ids on the root and calls UploadDirectory.
 * UploadDirectory finds or creates the folder and album, drops photos whose CRC32 the server
 * already holds, and starts one photo upload. UploadCompleted counts the result and calls
 * UploadNext, which picks the next unsent photo or moves to another directory, using _directories
 * to return to parents. Pause, cancel and a 30-second retry timer gate this continuation through
 * _isPaused, _isCanceled and _isWorking.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MidatorApi.Net;
using MidatorApi.Net.Method;
using MidatorApi.Net.Model;
using MidatorApi.Net.Utils;
using System.Windows;
using System.Windows.Threading;
using TaldeFen.model;
using TaldeFen.utils;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Timer = System.Timers.Timer;

namespace TaldeFen.ui
{
    /// <summary>
    /// Interaction logic for UploadWindow.xaml
    /// </summary>
    public partial class UploadWindow
    {
        private readonly API _api;
        private RootDirectory _currentDirectory;
        /// <summary>
        /// Holds the ancestors of the current directory: each is pushed when descending into a
        /// child and popped to resume it later.
        /// </summary>
        private readonly Stack<RootDirectory> _directories;
        /// <summary>
        /// Written by IsSuccess for each response and read right afterwards by UploadCompleted.
        /// </summary>
        private bool _isRetryAllowed = true;
        /// <summary>
        /// Remote tree XML that is searched for an existing folder (folder_name and folder_id
        /// attributes) and an existing album (albums/album with name and id).
        /// </summary>
        private XElement _selectedDirectory;
        /// <summary>
        /// Photo count of the root directory. It is the maximum of the overall bar and the "of N"
        /// in the status text.
        /// </summary>
        private int _count;
        private readonly App _app;
        private bool _isPaused;
        private bool _isCanceled;
        /// <summary>
        /// True from the start of UploadPhoto until UploadCompleted, so a resume does not start a
        /// second transfer.
        /// </summary>
        private bool _isWorking;
        private readonly string _fileLabel;
        private readonly string _ofLabel;
        private bool _resize;
        private int _retryCount;
        private Timer _retryTimer;
        /// <summary>
        /// These three totals go to App.UploadFinished. _exist counts photos skipped because the
        /// server already had their CRC.
        /// </summary>
        private int _uploaded;
        private int _failed;
        private int _exist;

        public UploadWindow(App app, API api)
        {
            _app = app;
            _api = api;
            _directories = new Stack<RootDirectory>();

            InitializeComponent();
            UpdateUI();
            _fileLabel = Locale.fileLabel;
            _ofLabel = Locale.ofLabel;
        }

        private void UpdateUI()
        {
            Utils.UpdateVisualComponents(this, uploadWindow, 0);
            Title = Locale.uploadingTitle;
        }

        public void StartUpload(RootDirectory directory, string folderId, string parentId,
            DirectoryType folderType, string name, XElement selectedDirectory, bool resize)
        {
            _resize = resize;
            _currentDirectory = directory;
            _count = directory.PhotoNum;
            progressBar2.Maximum = _count;
            // Because AlbumId is set, UploadDirectory skips the album lookup by name but still
            // runs the CRC check, since CrcChecked is false.
            if (folderType.Equals(DirectoryType.ALBUM))
            {
                _currentDirectory.AlbumId = folderId;
                _currentDirectory.ParentId = parentId;
            }
            else if (directory.Directories.Count == 0)
            {
                // A leaf directory stores the target as ParentId, and UploadDirectory then copies
                // ParentId into FolderId.
                _currentDirectory.ParentId = folderId;
            }
            else
            {
                // With FolderId set, UploadDirectory neither searches for nor creates a remote
                // folder for the root.
                _currentDirectory.FolderId = folderId;
            }
            // An empty name keeps the directory's own name.
            if (name.Length > 0)
            {
                _currentDirectory.Name = name;
            }
            _selectedDirectory = selectedDirectory;
            UploadDirectory(_currentDirectory);
        }

        private IPhoto GetNextPhoto(IEnumerable<IPhoto> photos)
        {
            // FAILED photos are excluded so they are not picked again. Null means the directory
            // has nothing left to send.
            return photos.FirstOrDefault(item => !item.IsUploaded && item.Status != StatusType.FAILED);
        }

        private RootDirectory GetNextDirectory(RootDirectory dir)
        {
            // Returns the first child that is not yet uploaded, pushing dir so it can be resumed
            // later, and gives the child its parent's FolderId. Example: with root R and children
            // A and B, the first call returns A with [R] on the stack, and the call on A pops R.
            foreach (RootDirectory c in dir.Directories.Where(item => !item.IsUploaded))
            {
                _directories.Push(dir);
                c.ParentId = dir.FolderId;
                return c;
            }
            if (_directories.Count > 0)
            {
                RootDirectory item = _directories.Pop();
                // Only when no child remains is dir marked uploaded, before control returns to its
                // parent.
                dir.IsUploaded = true;
                return item;
            }
            return null;
        }

        private void UploadDirectory(RootDirectory directory)
        {
            Logger.Info("Uploading directory:" + directory.Name + " isUploaded:" + directory.IsUploaded);
            _currentDirectory = directory;
            if (directory.Directories.Count > 0)
            {
                // Only a directory with subdirectories gets its own remote folder. It takes the
                // first node anywhere under the selected XML whose folder_name matches, and
                // creates a folder under ParentId if none matches.
                if (directory.FolderId == null)
                {
                    IEnumerable<XElement> folder = from c in _selectedDirectory.Descendants()
                                                   where
                                                       c.Attribute("folder_name") != null &&
                                                       c.Attribute("folder_name").Value.Equals(directory.Name)
                                                   select c;
                    directory.FolderId = folder.Any()
                        ? folder.First().Attribute("folder_id").Value
                        : _api.CreateFolder(directory.Name, directory.ParentId);
                }
            }
            else
            {
                // A leaf directory puts its album directly into its parent's folder.
                directory.FolderId = directory.ParentId;
            }
            // A parent popped off the stack is not yet marked uploaded, so it comes back here and
            // is used to reach its next child.
            if ((directory.Photos.Count > 0) || (!directory.IsUploaded))
            {
                // A directory named "default" never gets an album looked up or created. Its
                // AlbumId stays as StartUpload left it.
                if ((directory.AlbumId == null) && (!directory.Name.Equals("default")))
                {
                    string album = CheckAlbum(directory.Name);
                    directory.AlbumId = album ?? _api.CreateAlbum(directory.Name, directory.FolderId ?? directory.ParentId);

                    // Only a pre-existing album can already hold these photos, so a newly created
                    // album skips the CRC check.
                    if ((album != null) && (directory.Photos.Count > 0))
                    {
                        directory.Photos = CheckPhotos(directory.Photos, directory.AlbumId);
                    }
                    // Marking the check done means a revisit, such as a parent popped off the
                    // stack, does not read and hash its files again.
                    directory.CrcChecked = true;
                }
                else if (!directory.CrcChecked)
                {
                    if (directory.Photos.Count > 0)
                    {
                        directory.Photos = CheckPhotos(directory.Photos, directory.AlbumId);
                    }
                    directory.CrcChecked = true;
                }

                IPhoto item = GetNextPhoto(directory.Photos);
                if (item != null)
                {
                    // One transfer at a time. The walk continues from UploadCompleted through
                    // UploadNext, not here.
                    UploadPhoto(item, directory.AlbumId);
                    return;
                }

                RootDirectory nextDirectory = GetNextDirectory(directory);
                if (nextDirectory != null)
                {
                    UploadDirectory(nextDirectory);
                    return;
                }

                // No photo and no directory are left anywhere, so the totals are reported.
                _app.UploadFinished(_uploaded, _failed, _exist);
                directory.IsUploaded = true;
                return;
            }

            // A directory with no photos that is already marked uploaded only passes control on.
            RootDirectory dir = GetNextDirectory(directory);
            if (dir != null)
            {
                UploadDirectory(dir);
            }
            else
            {
                _app.UploadFinished(_uploaded, _failed, _exist);
            }
        }

        private List<IPhoto> CheckPhotos(List<IPhoto> photos, string albumId)
        {
            // When the album is empty on the server, nothing can match, so files are not read.
            if (_api.GetAlbumPhotoCount(albumId) > 0)
            {
                Crc32 crc32 = new Crc32();
                string crcURLString = "";
                foreach (IPhoto photo in photos)
                {
                    byte[] photoBytes = File.ReadAllBytes(photo.PhotoFile.FullName);
                    photo.Crc32 = crc32.ComputeChecksum(photoBytes).ToString();
                    // Builds a comma-separated CRC list, e.g. "123,456," before the trailing comma
                    // is removed.
                    crcURLString = crcURLString + photo.Crc32 + ",";
                }
                if (crcURLString.EndsWith(","))
                {
                    crcURLString = crcURLString.Remove(crcURLString.Length - 1);
                }
                Dictionary<string, string> checkedPhotos = _api.BulkCheckCrc32(crcURLString, albumId);
                // A photo is kept when the server's answer for its CRC is null or "no". Any other
                // value counts it as already present.
                List<IPhoto> newPhotos = photos
                    .Select(photo => new { photo, exist = checkedPhotos[photo.Crc32] })
                        .Where(a => a.exist == null || a.exist.Equals("no"))
                            .Select(a => a.photo).ToList();
                // Skipped photos still advance the overall bar. For example, 10 photos with 3 new
                // ones add 7 to both _exist and the bar.
                _exist += photos.Count - newPhotos.Count;
                progressBar2.Value += photos.Count - newPhotos.Count;
                photos = newPhotos;
            }
            return photos;
        }

        private void UploadPhoto(IPhoto photo, string albumId)
        {
            _isWorking = true;
            if (_resize)
            {
                // Resizing may swap PhotoFile to a temporary copy, which is the file then
                // uploaded.
                ResizePhoto(photo);
            }
            NameValueCollection headers = new NameValueCollection { { "album_id", albumId } };
            Upload uploader = new Upload(_api.ApiUrl + "/upload");
            statusLabel.Content = string.Format("{0} {1} {2} {3}: {4}",
                _fileLabel, progressBar2.Value + 1, _ofLabel, _count, photo.PhotoFile.Name);
            // A new Upload is created for each photo, with both handlers attached to it.
            uploader.Progress += UploadProgress;
            uploader.Completed += UploadCompleted;
            uploader.upload(photo, _api.SessionId, headers);
        }

        private static void ResizePhoto(IPhoto photo)
        {
            Bitmap img = new Bitmap(photo.PhotoFile.FullName);
            // Resizing happens only when both sides exceed 1600; for example, 2000x1200 is sent
            // unchanged.
            if ((img.Width <= 1600) || (img.Height <= 1600))
            {
                img.Dispose();
                return;
            }
            // The original bitmap is disposed as soon as the resized one exists, which releases
            // the source file.
            using (Bitmap original = img)
            {
                img = Resizer.ResizeImage(original, 1600, 1600);
            }
            try
            {
                using (img)
                using (Bitmap bm = new Bitmap(img))
                {
                    // Saved as JPEG in the temp folder under the photo's own file name.
                    bm.Save(Path.GetTempPath() + photo.PhotoFile.Name, ImageFormat.Jpeg);
                }
                string oldPath = photo.PhotoFile.FullName;
                photo.PhotoFile = new FileInfo(Path.GetTempPath() + photo.PhotoFile.Name);
                // Copies the metadata of the source file onto the resized temporary file.
                Resizer.CopyMetadata(oldPath, photo.PhotoFile.FullName);
            }
            catch (Exception ex)
            {
                // If saving fails, PhotoFile is not changed yet, so the original file is uploaded.
                Logger.Info("Exception:" + ex.Message);
            }
        }

        private void UploadCompleted(object sender, UploadProgressEventArgs e)
        {
            Logger.Info("Completed upload of " + e.Photo.PhotoFile.Name + " " + e.Result);
            _isWorking = false;
            if (IsSuccess(e.Result))
            {
                e.Photo.IsUploaded = true;
                e.Photo.Status = StatusType.OK;
                _uploaded++;
                // Resets the per-file bar and advances the overall bar.
                progressBar1.Value = 0;
                progressBar2.Value++;
            }
            else if (_isRetryAllowed && !_isCanceled)
            {
                // A failure is retried at most five times across the whole upload, because
                // _retryCount is never reset, each time after a 30-second timer. After that, a
                // failed photo is marked FAILED and the upload moves on.
                if (_retryCount != 5)
                {
                    _isPaused = true;
                    _retryCount++;
                    statusLabel.Content = Locale.waitingForRetry;
                    _retryTimer = new Timer(30000);
                    _retryTimer.Elapsed += TimerElapsed;
                    _retryTimer.Start();
                }
                else
                {
                    e.Photo.Status = StatusType.FAILED;
                    _failed++;
                }
            }
            else
            {
                // Errors that may not be retried, and any failure after a cancel, mark the photo
                // FAILED at once.
                e.Photo.Status = StatusType.FAILED;
                _failed++;
            }

            // While a retry or a user pause is pending, the continuation is left to TimerElapsed
            // or ButtonPauseClick.
            if (!_isPaused && !_isCanceled)
            {
                UploadNext();
            }
            else if (_isCanceled)
            {
                _app.UploadCanceled();
            }
        }

        private void TimerElapsed(object sender, EventArgs e)
        {
            ((Timer)sender).Stop();
            // System.Timers.Timer raises Elapsed on a pool thread, so the state changes and
            // UploadNext run on the window's dispatcher.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // A cancel, or a resume that has already retried, ends the wait.
                if (sender == _retryTimer && !_isCanceled)
                {
                    _retryTimer = null;
                    _isPaused = false;
                    UploadNext();
                }
            }));
        }

        private bool IsSuccess(string response)
        {
            // The checks run in order and the first match decides. A response that matches none of
            // them, such as a normal reply, counts as success.
            bool success = true;
            if (response.Equals(Upload.UploadCanceled))
            {
                success = false;
                _isRetryAllowed = true;
            }
            else if (response.Length == 0)
            {
                success = false;
                _isRetryAllowed = true;
            }
            else if (response.Contains("<message>no file submitted</message>"))
            {
                success = false;
                // A proxy authentication error (407) and a request with no file are never retried.
                _isRetryAllowed = false;
            }
            else if (response.Contains("An established connection was aborted by the software in your host machine"))
            {
                success = false;
                _isRetryAllowed = true;
            }
            else if (response.Contains("An existing connection was forcibly closed by the remote host"))
            {
                success = false;
                _isRetryAllowed = true;
            }
            else if ((response.IndexOf("HTTP/1.0 407") != -1) || (response.IndexOf("HTTP/1.1 407") != -1))
            {
                success = false;
                _isRetryAllowed = false;
            }
            else if ((response.IndexOf("HTTP/1.0 500") != -1) || (response.IndexOf("HTTP/1.1 500") != -1))
            {
                success = false;
                _isRetryAllowed = true;
            }
            else if (response.IndexOf("<error_code>") != -1)
            {
                success = false;
            }
            else if (response.IndexOf("<result>error</result>") != -1)
            {
                success = false;
            }
            return success;
        }

        private void UploadNext()
        {
            IPhoto item = GetNextPhoto(_currentDirectory.Photos);
            if (item != null)
            {
                UploadPhoto(item, _currentDirectory.AlbumId);
            }
            else if (_currentDirectory.Directories.Count > 0)
            {
                RootDirectory dir = GetNextDirectory(_currentDirectory);
                if (dir != null)
                {
                    UploadDirectory(dir);
                }
            }
            else
            {
                // A finished leaf returns straight to its parent from the stack.
                _currentDirectory.IsUploaded = true;
                if (_directories.Any())
                {
                    RootDirectory dir = _directories.Pop();
                    UploadDirectory(dir);
                }
                else
                {
                    // The bar is filled to its maximum, because failed photos never advanced it.
                    progressBar2.Value = progressBar2.Maximum;
                    _app.UploadFinished(_uploaded, _failed, _exist);
                    Logger.Info("Upload Finished");
                }
            }
        }

        private string CheckAlbum(string name)
        {
            string albumId = null;

            // Compares album names exactly and returns the id of the first match, or null so that
            // the caller creates the album.
            if (_selectedDirectory.Element("albums") != null)
            {
                IEnumerable<XElement> albums = _selectedDirectory.Element("albums")?.Elements("album");
                IEnumerable<XElement> album = from c in albums
                                              where
                                                  c.Element("name") != null && c.Element("name").Value.Equals(name)
                                              select c;
                if (album.Any())
                {
                    albumId = album.First().Element("id").Value;
                }
            }

            return albumId;
        }

        private void UploadProgress(object sender, UploadProgressEventArgs e)
        {
            progressBar1.Value = e.Progress;
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            _isCanceled = true;
            // Sets a static flag on Upload, not a flag of this one transfer.
            Upload.Canceled = true;
            // A paused upload gets no further UploadCompleted that could report the cancel, so it
            // is reported here. Otherwise UploadCompleted reports it.
            if (_isPaused)
            {
                _app.UploadCanceled();
            }
            button1.IsEnabled = false;
            button2.IsEnabled = false;
        }

        private void ButtonPauseClick(object sender, RoutedEventArgs e)
        {
            // A pause takes effect when the current transfer completes, because UploadCompleted
            // checks _isPaused.
            _isPaused = !_isPaused;
            if (!_isPaused && !_isCanceled)
            {
                // Resuming starts the next photo only when no transfer is in flight; otherwise
                // UploadCompleted continues the walk. A pending retry is taken now, not again by
                // its timer.
                _retryTimer = null;
                if (!_isWorking)
                {
                    UploadNext();
                }
                button2.Content = Locale.pauseButton;
            }
            else
            {
                button2.Content = Locale.continueButton;
            }
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled. The window is hidden and the status window is shown later, at
            // Background priority.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(delegate
                {
                    Hide();
                     _app.ShowStatusWindow();
                    return null;
                }), null);
            e.Cancel = true;
        }
    }
}
