using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Windows;
using System.Xml.Linq;
using DorviNia.singleton;
using MidatorApi.Net;
using MidatorApi.Net.Method;
using MidatorApi.Net.Model;
using TaldeFen.model;
using TaldeFen.ui;
using TaldeFen.utils;

using Forms = System.Windows.Forms;

namespace TaldeFen
{
    /// <summary>
    /// Starts the program as one instance, puts up the tray icon, signs the user in and leads
    /// the windows from choosing photos through the upload to its finish.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public partial class App : IServiceContract
    {
        private const string ChannelUri = "net.pipe://localhost/IxviRia";

#if DEBUG
        private const bool DebugBuild = true;
#else
        private const bool DebugBuild = false;
#endif

        private static readonly string DataFolder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SelroTec");

        private AppInfo _appInfo;
        private Logger _logger;
        private Forms.NotifyIcon _notifyIcon;
        private Forms.ToolStripMenuItem _logItem;
        private List<string> _startFiles;
        private User _user;
        private API _api;
        private Status _status;
        private AlbumSelect _albumSelect;
        private UploadWindow _uploadWindow;
        private RootDirectory _root;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // A running instance has been handed the arguments already; one that started at the
            // same time holds the URI, so this host can't open, and is handed them then.
            if (InstanceMutex.IsInstanceRunning(ChannelUri, e.Args) ||
                (!InstanceMutex.StartService(this, ChannelUri) && InstanceMutex.IsInstanceRunning(ChannelUri, e.Args)))
            {
                Shutdown();
                return;
            }

            // Logger writes its file into the data folder as soon as it is first touched.
            Directory.CreateDirectory(DataFolder);
            _appInfo = new AppInfo(Path.Combine(DataFolder, "settings.ini"));
            _appInfo.Load();
            Utils.ResourceManager = Locale.ResourceManager;
            _logger = new Logger(this);
            InitNotifyIcon();

            if (CheckUpdate())
            {
                return;
            }
            _startFiles = e.Args.ToList();
            SignIn(true);
        }

        public void Signal(string[] args)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_user != null && args.Length > 0)
                {
                    ParsePhotoList(args.ToList());
                }
            }));
        }

        private void InitNotifyIcon()
        {
            var menu = new Forms.ContextMenuStrip();
            menu.Items.Add(Locale.aboutItem, null, (sender, e) => new About(DebugBuild).ShowDialog());
            _logItem = new Forms.ToolStripMenuItem(Locale.showLog, null, (sender, e) => ChangeLogMenu());
            menu.Items.Add(_logItem);
            menu.Items.Add(Locale.updateItem, null, (sender, e) => CheckUpdate());
            menu.Items.Add(Locale.exitItem, null, (sender, e) => ExitProgram());

            _notifyIcon = new Forms.NotifyIcon
            {
                Icon = SystemIcons.Application,
                Text = Locale.title,
                ContextMenuStrip = menu,
                Visible = true
            };
            _notifyIcon.DoubleClick += (sender, e) =>
            {
                if (_user != null)
                {
                    ShowStatusWindow();
                }
            };
        }

        private void ExitProgram()
        {
            _appInfo.Save();
            if (InstanceMutex.Host != null)
            {
                InstanceMutex.Host.Close();
            }
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            Shutdown();
        }

        /// <summary>
        /// Automatic sign-in applies only at start, so that logging out shows the window.
        /// </summary>
        private void SignIn(bool atStart)
        {
            _appInfo.UploadAutomatically = _startFiles.Count > 0;
            var user = new User();
            var loginWindow = new LoginWindow(_appInfo, user);
            if (atStart && _appInfo.SignInAutomatically)
            {
                loginWindow.DoLogin();
            }
            if (!user.Logged)
            {
                loginWindow.ShowDialog();
            }
            // Cancelled: the user signed in before, if any, stays.
            if (!user.Logged)
            {
                if (atStart)
                {
                    ExitProgram();
                }
                else
                {
                    ShowStatusWindow();
                }
                return;
            }

            _user = user;
            _appInfo.Save();
            _api = new API(_appInfo.ApiUrl) { SessionId = _user.SessionId };
            _status = new Status(this, _user.UserName, loginWindow.UserAccountInfo.VideoAllowed);
            _status.Show();
            if (_startFiles.Count > 0)
            {
                ParsePhotoList(_startFiles);
                _startFiles.Clear();
            }
        }

        public void ChangeUser()
        {
            _status.Hide();
            SignIn(false);
        }

        /// <summary>
        /// One folder is uploaded as it is, named after itself; anything else is gathered under a
        /// directory named "default".
        /// </summary>
        public void ParsePhotoList(List<string> paths)
        {
            string albumName;
            if (paths.Count == 1 && Utils.IsDirectory(paths[0]))
            {
                _root = Utils.AddDirectory(new DirectoryInfo(paths[0]));
                albumName = _root.Name;
            }
            else
            {
                List<RootDirectory> directories = paths.Where(Utils.IsDirectory)
                    .Select(path => Utils.AddDirectory(new DirectoryInfo(path))).ToList();
                List<IPhoto> photos = paths.Where(path => !Utils.IsDirectory(path) && (path.IsImage() || path.IsVideo()))
                    .Select(path => new Photo(new FileInfo(path))).Cast<IPhoto>().ToList();
                _root = new RootDirectory("default", directories, photos);
                albumName = "";
            }

            if (_root.PhotoNum == 0)
            {
                new Alert().DoModal(Locale.noPhotosFoundMessage);
                ShowStatusWindow();
                return;
            }
            _albumSelect = new AlbumSelect(this, _api.GetAlbums(), _root.Directories.Count == 0, albumName,
                string.Format(Locale.photoStats, _root.PhotoNum));
            _albumSelect.Show();
        }

        public void FolderSelected(string directoryId, string folderId, DirectoryType type, string name,
            XElement selectedFolder, bool resize)
        {
            _albumSelect.Hide();
            Upload.Canceled = false;
            _uploadWindow = new UploadWindow(this, _api);
            _uploadWindow.Show();
            _uploadWindow.StartUpload(_root, directoryId, folderId, type, name, selectedFolder, resize);
        }

        public void UploadFinished(int uploaded, int failed, int exist)
        {
            _uploadWindow.Hide();
            new Finish(this, _api.GetAlbumUrl(_root.AlbumId), uploaded, failed, exist).Show();
        }

        public void UploadCanceled()
        {
            _uploadWindow.Hide();
            ShowStatusWindow();
        }

        public void ShowStatusWindow()
        {
            _status.Show();
        }

        public void ChangeLogMenu()
        {
            if (_logger.IsVisible)
            {
                _logger.Hide();
                _logItem.Text = Locale.showLog;
            }
            else
            {
                _logger.Show();
                _logItem.Text = Locale.hideLog;
            }
        }

        /// <summary>
        /// Downloads a newer version, when the update URL offers one, and hands it to Update.exe.
        /// True when the program is shutting down for the update.
        /// </summary>
        private bool CheckUpdate()
        {
            if (string.IsNullOrEmpty(_appInfo.UpdateUrl))
            {
                return false;
            }
            var check = new UpdateCheck(_appInfo.UpdateUrl);
            if (!check.Check(Assembly.GetExecutingAssembly().GetName().Version.ToString()))
            {
                return false;
            }

            string zipPath = Path.Combine(DataFolder, "update.zip");
            var progress = new UpdateProgress();
            using (var client = new WebClient())
            {
                client.DownloadProgressChanged += (sender, e) => progress.Update(e.ProgressPercentage);
                client.DownloadFileCompleted += (sender, e) => progress.Close();
                client.DownloadFileAsync(new Uri(check.UpdateUrl), zipPath);
                progress.ShowDialog();
                // The window was closed before the download ended.
                if (client.IsBusy)
                {
                    client.CancelAsync();
                    return false;
                }
            }

            // A failed download leaves no file, or a part of it.
            string hash = "";
            if (File.Exists(zipPath))
            {
                using (var sha512 = SHA512.Create())
                using (var stream = File.OpenRead(zipPath))
                {
                    hash = BitConverter.ToString(sha512.ComputeHash(stream)).Replace("-", "");
                }
            }
            if (!hash.Equals(check.Sha512, StringComparison.OrdinalIgnoreCase))
            {
                new Alert().DoModal(Locale.updateCheck);
                File.Delete(zipPath);
                return false;
            }

            string appFolder = AppDomain.CurrentDomain.BaseDirectory;
            Process.Start(new ProcessStartInfo(Path.Combine(appFolder, "Update.exe"), "\"" + zipPath + "\"")
            {
                WorkingDirectory = appFolder
            });
            ExitProgram();
            return true;
        }
    }
}
