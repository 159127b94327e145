/*
 * Main signed-in window that shows the user name and lets the user pick files in a dialog or drop
 * them onto the window. The chosen file paths are passed to App for parsing. Whether videos are
 * offered is fixed at construction and decides both the dialog filter and the extension list used
 * for media checks. Closing is cancelled and turned into a hide, and Show refreshes the name label
 * each time the window reappears.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TaldeFen.utils;

using Forms = System.Windows.Forms; // explicitly indicate System.Windows.Forms

namespace TaldeFen.ui
{
    /// <summary>
    /// Interaction logic for status.xaml
    /// </summary>
    public partial class Status : Window
    {
        private App _app;
        public string UserName { get; set; }
        private string _imageFiles = "";
        private string _videoFiles = "";
        /// <summary>
        /// Set from the constructor argument and read by the upload dialog to decide whether the
        /// video filter is added.
        /// </summary>
        private bool videoAllowed = false;
        private readonly string[] videoExtensions = new string[] {".avi", ".asf", ".asf", ".flv", ".mp4", ".mpg", ".mpeg", ".wmv", ".qt", ".mov", ".dat", ".3gp", ".3g2", ".dvr-ms", ".hdmov", ".m4v", ".mjpg", ".rm", ".rmvb", ".ts", ".cpi", ".mts", ".m2ts", ".divx", ".mkv"};
        private readonly string[] imageExtensions = new string[] { ".jpeg", ".jpg", ".gif", ".png", ".bmp", ".tif", ".tiff" };
        /// <summary>
        /// Static, so every Status instance shares the list built by the most recently constructed
        /// one.
        /// </summary>
        private static string[] _mediaExtensions;

        public Status(App app, string userName, bool videoAllowed)
        {
            _app = app;
            UserName = userName;
            InitializeComponent();
            UpdateUI();
            nameLabel.Content = UserName;
            this.videoAllowed = videoAllowed;
            if (videoAllowed)
            {
                // With video allowed, the combined array holds the 25 video entries first and the
                // 7 image entries from index 25, 32 in all; otherwise the field refers to the
                // image array itself.
                _mediaExtensions = new string[videoExtensions.Length + imageExtensions.Length];
                videoExtensions.CopyTo(_mediaExtensions, 0);
                imageExtensions.CopyTo(_mediaExtensions, videoExtensions.Length);
            }
            else
            {
                _mediaExtensions = imageExtensions;
            }
        }

        private void UploadButtonClick(object sender, RoutedEventArgs e)
        {
            // The filter pairs each description with its patterns using '|', e.g. "<image
            // text>|*.jpeg;...|<video text>|*.avi;...". The descriptions come from UpdateUI, which
            // the constructor already ran, and FilterIndex 1 selects the image pair first.
            string filter = _imageFiles + "|*.jpeg;*.jpg;*.gif;*.png;*.bmp;*.tif;*.tiff";
            if (videoAllowed)
            {
                filter += "|" + _videoFiles + "|*.avi;*.asf;*.asf;*.flv;*.mp4;*.mpg;*.mpeg;*.wmv;*.qt;*.mov;*.dat;*.3gp;*.3g2;*.dvr-ms;*.hdmov;*.m4v;*.mjpg;*.rm;*.rmvb;*.ts;*.cpi;*.mts;*.m2ts;*.divx;*.mkv";
            }

            var dialog = new Forms.OpenFileDialog
            {
                Filter = filter,
                FilterIndex = 1,
                Multiselect = true,
                AutoUpgradeEnabled = true
            };

            Forms.DialogResult result = dialog.ShowDialog();
            if (result == Forms.DialogResult.OK)
            {
                string[] filenames = dialog.FileNames;
                List<string> photosList = filenames.ToList<string>();

                if (photosList.Count > 0)
                {
                    _app.ParsePhotoList(photosList);
                }

                // The window hides after any confirmed selection; a cancelled dialog leaves it
                // open.
                Hide();
            }
        }

        private void HyperlinkRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void LogoutButtonClick(object sender, RoutedEventArgs e)
        {
            _app.ChangeUser();
        }

        public void UpdateUI()
        {
            Utils.UpdateVisualComponents(this, canvas1);
            Utils.UpdateVisualComponents(this, stackPanel1);
            groupBox1.Header = Utils.ResourceManager.GetString(groupBox1.Uid);
            _videoFiles = Locale.videoFiles;
            _imageFiles = Locale.imageFiles;
            this.Title = Locale.title;
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
            (System.Windows.Threading.DispatcherOperationCallback)delegate
            {
                this.Hide();
                return null;
            }, null);
            e.Cancel = true;
        }

        /// <summary>
        /// Declared with new, so it runs only when called through a Status reference; calling Show
        /// on a Window reference skips the label refresh.
        /// </summary>
        public new void Show()
        {
            nameLabel.Content = UserName;
            base.Show();
        }

        private void WindowDrop(object sender, DragEventArgs e)
        {
            // GetData returns null when the drag carries no file list, and the drop is then
            // ignored.
            string[] filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (filenames == null)
            {
                return;
            }
            var photosList = filenames.ToList<string>();

            if (photosList.Count > 0)
            {
                _app.ParsePhotoList(photosList);
            }
        }

        /// <summary>
        /// Checks if the specified file is supported media file
        /// </summary>
        private static bool IsMediaFile(string path)
        {
            // GetExtension keeps the leading dot, so "photo.JPG" gives ".JPG", which matches
            // ".jpg" ignoring case; a path without an extension gives "" and the method returns
            // false.
            return _mediaExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
        }
    }
}
