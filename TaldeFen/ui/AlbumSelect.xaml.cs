using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using MidatorApi.Net.Model;
using TaldeFen.model;
using TaldeFen.utils;

namespace TaldeFen.ui
{
    /// <summary>
    /// Interaction logic for AlbumSelect.xaml
    /// </summary>
    public partial class AlbumSelect
    {
        /// <summary>
        /// Parsed album/folder XML. SelectDirectory and TreeViewSelectedItemChanged query it, and
        /// it stays null when the parameterless constructor is used.
        /// </summary>
        private readonly XDocument _doc;
        private readonly App _app;
        /// <summary>
        /// Id handed to FolderSelected as the upload target. Depending on _currentDirectoryType it
        /// holds a folder id or an album id, and it is set to null when the album selection is
        /// cleared.
        /// </summary>
        private string _directoryId;
        private DirectoryType _currentDirectoryType;
        private string _directoryName;
        /// <summary>
        /// Id of the folder picked in the folder tree. It is kept apart from _directoryId, which
        /// may point at an album instead.
        /// </summary>
        private string _folderId;
        /// <summary>
        /// Defaults to true, so the parameterless constructor behaves as album-selection mode.
        /// </summary>
        private readonly bool _isAlbumsRequired = true;

        /// <summary>
        /// XML element of the chosen folder, passed to FolderSelected. It keeps its old value when
        /// a lookup in SelectDirectory finds no match.
        /// </summary>
        private XElement _selectedFolder;

        private readonly BitmapImage _folderIcon =
            new BitmapImage(new Uri("/IxviRia;Component/Resources/folder_icon.png", UriKind.Relative));
        private readonly BitmapImage _albumIcon =
            new BitmapImage(new Uri("/IxviRia;Component/Resources/album_icon.png", UriKind.Relative));
        
        public AlbumSelect()
        {
            InitializeComponent();
            UpdateUI();
        }

        /// <summary>
        /// Needs a non-empty folder list and a top-level folder element whose folder_name is
        /// "Public Home". Both folders[0] and First() throw when either is missing.
        /// </summary>
        public AlbumSelect(App app, string xml, bool isAlbumsRequired, string albumName, string photoStatistics)
        {
            _app = app;
            _isAlbumsRequired = isAlbumsRequired;

            InitializeComponent();
            UpdateUI();

            _doc = XDocument.Parse(xml);

            var folders = Utils.ParseAlbumsXml(_doc.Root);

            photoStatLabel.Content = photoStatistics;

            foreach (var folder in folders)
            {
                // AddFolder is called with false, so each call hides albumSelection. The Visible
                // assignment further down has to come after this loop, or the album selector stays
                // hidden.
                treeView.Items.Add(AddFolder(folder, false));
            }

            // The caption and both ids start from the first parsed folder before the Public Home
            // defaults are applied.
            folderSelectBox.Content = folders[0].Name;
            _directoryId = folders[0].Id;
            _folderId = folders[0].Id;

            var publicHomeFolder = _doc.Root?.Element("folders")?.Elements("folder")
                .Where(c => c.Attribute("folder_name").Value.Equals("Public Home"));
            _selectedFolder = publicHomeFolder.First();

            // Get last added albums
            var lastAlbums = folders.Where(c => c.Name.Equals("Public Home"))
                .Where(c => c.Albums != null)
                .Select(c => c.Albums.OrderByDescending(p => p.Created));

            // in case it is album selection
            if (_isAlbumsRequired)
            { 
                // lastAlbums yields one newest-first album sequence per Public Home folder that
                // has albums. Only the first of these sequences fills the album tree.
                if (lastAlbums.Any())
                {
                    foreach (var album in lastAlbums.First())
                    {
                        treeView1.Items.Add(AddAlbum(album));
                    }
                }

                albumSelection.Visibility = Visibility.Visible;
            }

            // Without an explicit album name, the target name falls back to the folder name
            // "Public Home".
            _directoryName = "Public Home";

            if (albumName.Length > 0)
            {
                textBox2.Text = albumName;
                _directoryName = albumName;
            }
            
            // Replaces the folders[0] id set above with the Public Home folder id, while _folderId
            // keeps the folders[0] id.
            _directoryId = publicHomeFolder.First().Attribute("folder_id").Value;
        }

        /// <summary>
        /// Builds a leaf tree item for an album, converting its id to a string so it matches the
        /// ids read from XML in TreeViewSelectedItemChanged.
        /// </summary>
        public MidatorTreeViewItem AddAlbum(Album album)
        {
            MidatorTreeViewItem item = new MidatorTreeViewItem
            {
                Id = album.Id.ToString(),
                HeaderText = album.Name,
                Icon = _albumIcon
            };

            return item;
        }

        /// <summary>
        /// Recursively builds an expanded item for a folder and its whole subtree. When
        /// isAlbumsRequired is false it also hides albumSelection, and it does so again at every
        /// level.
        /// </summary>
        public MidatorTreeViewItem AddFolder(Folder folder, bool isAlbumsRequired)
        {
            MidatorTreeViewItem item = new MidatorTreeViewItem
            {
                IsExpanded = true,
                Id = folder.Id,
                HeaderText = folder.Name,
                Icon = _folderIcon
            };

            if (folder.Folders != null && folder.Folders.Count > 0)
            {
                foreach (Folder child in folder.Folders)
                {
                    item.Items.Add(AddFolder(child, isAlbumsRequired));
                }
            }

            if (!isAlbumsRequired)
            {
                albumSelection.Visibility = Visibility.Hidden;
            }

            return item;
        }

        /// <summary>
        /// Sets the window title from Locale and passes the canvas to Utils.UpdateVisualComponents
        /// with an offset of 0.
        /// </summary>
        public void UpdateUI()
        {
            Title = Locale.title;
            Utils.UpdateVisualComponents(this, canvas, 0);
        }

        /// <summary>
        /// Only in folder mode does this change the upload target. In album mode _directoryId keeps
        /// its current value, so the XML lookup below matches that id rather than the clicked
        /// folder.
        /// </summary>
        private void SelectDirectory(MidatorTreeViewItem item)
        {
            if (!_isAlbumsRequired)
            {
                _directoryName = item.HeaderText;
                _currentDirectoryType = DirectoryType.FOLDER;
                _directoryId = item.Id;
            }

            var caption = item.HeaderText;

            var current = item;
            // This walks up the parent items to build a path caption, for example "Public
            // Home\Trips\Summer". The loop stops at the first parent that is not a
            // MidatorTreeViewItem, which is the TreeView itself.
            while (current.Parent.GetType() == typeof(MidatorTreeViewItem))
            {
                current = (MidatorTreeViewItem) current.Parent;
                caption = caption.Insert(0, current.HeaderText + "\\");
            }

            folderSelectBox.Content = caption;

            // Searches every element with a folder_id attribute, not just top-level folders, so
            // nested folders are found too.
            var folder = _doc.Root?.Descendants().Where(c =>
                c.Attribute("folder_id") != null && c.Attribute("folder_id").Value.Equals(_directoryId));

            if (folder.Any())
            {
                _selectedFolder = folder.First();
            }
        }

        /// <summary>
        /// Handles selection in the album tree. When NewValue is null it falls back to the previous
        /// item, so the name stays and only the id is cleared.
        /// </summary>
        private void TreeView1SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var item = (e.NewValue != null) ? (MidatorTreeViewItem)e.NewValue : (MidatorTreeViewItem)e.OldValue;
            // Items with children are skipped, so only leaf albums can become the target.
            if (item is null || item.Items.Count > 0) return;
            _directoryName = item.HeaderText;
            _currentDirectoryType = DirectoryType.ALBUM;
            _directoryId = e.NewValue != null ?  item.Id : null;

            textBox2.Text = _directoryName;
            treeView1Popup.IsOpen = false;
        }

        /// <summary>
        /// Handles selection in the folder tree. It hides the tree, rebuilds the album list from
        /// the XML of the chosen folder, and then updates the target through SelectDirectory.
        /// </summary>
        private void TreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            treeView.Visibility = Visibility.Hidden;

            var item = (MidatorTreeViewItem) e.NewValue;
            _folderId = item.Id;

            var elements = _doc.Root?.Element("folders")?.Descendants("folder").Where(c =>
                c.Attribute("folder_id").Value.Equals(item.Id));

            // Sorting uses the created text as a plain string, so newest-first holds only if that
            // text sorts lexically. Albums without created get a null key.
            var lastAlbums = elements.Elements("albums").Elements("album").OrderByDescending(p => p.Element("created")?.Value);
            
            // Clearing the list first means albums from the previously chosen folder never remain
            // listed.
            treeView1.Items.Clear();

            if (lastAlbums.Count() != 0)
            {
                foreach (var album in lastAlbums)
                {
                    MidatorTreeViewItem albumItem = new MidatorTreeViewItem
                    {
                        Id = album.Element("id")?.Value,
                        HeaderText = album.Element("name")?.Value,
                        Icon = _albumIcon
                    };

                    treeView1.Items.Add(albumItem);
                }
            }

            SelectDirectory(item);
        }

        /// <summary>
        /// The button is disabled before handing off, so a second click cannot start another upload
        /// from this window. The resize option counts as false when the checkbox state is
        /// indeterminate.
        /// </summary>
        private void UploadButtonClick(object sender, RoutedEventArgs e)
        {
            uploadButton.IsEnabled = false;
            _app.FolderSelected(_directoryId, _folderId, _currentDirectoryType, textBox2.Text, _selectedFolder, resizeCheckBox.IsChecked.GetValueOrDefault(false));
        }

        /// <summary>
        /// Toggles the folder tree. Opening it also closes and hides the album popup, so only one
        /// picker shows at a time.
        /// </summary>
        private void FolderSelectPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (treeView.Visibility.Equals(Visibility.Hidden))
            {
                treeView.Visibility = Visibility.Visible;

                treeView1Popup.IsOpen = false;
                treeView1.Visibility = Visibility.Hidden;
                treeView1Popup.Visibility = Visibility.Hidden;
            }
            else
            {
                treeView.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Toggles the album popup anchored to the name box. StaysOpen is true, so the handlers
        /// here close it rather than an outside click.
        /// </summary>
        private void AlbumButtonClick(object sender, RoutedEventArgs e)
        {
            if (!treeView1Popup.IsOpen)
            {
                treeView.Visibility = Visibility.Hidden;

                treeView1.Visibility = Visibility.Visible;
                treeView1Popup.PlacementTarget = textBox2;
                treeView1Popup.IsOpen = true;
                treeView1Popup.StaysOpen = true;
            }
            else
            {
                treeView1Popup.IsOpen = false;
            }
        }

        /// <summary>
        /// Same toggle as FolderSelectPreviewMouseDown, reached from the button.
        /// </summary>
        private void SelectFolderButtonClick(object sender, RoutedEventArgs e)
        {
            if (treeView.Visibility.Equals(Visibility.Hidden))
            {
                treeView.Visibility = Visibility.Visible;

                treeView1Popup.IsOpen = false;
                treeView1.Visibility = Visibility.Hidden;
                treeView1Popup.Visibility = Visibility.Hidden;
            }
            else
            {
                treeView.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// A click on the window background closes both pickers.
        /// </summary>
        private void WindowMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            treeView.Visibility = Visibility.Hidden;
            treeView1Popup.IsOpen = false;
        }

        /// <summary>
        /// The popup is closed when the window moves, since it would otherwise stay at its old
        /// screen position.
        /// </summary>
        private void WindowLocationChanged(object sender, EventArgs e)
        {
            if (treeView1Popup.IsOpen)
            {
                treeView1Popup.IsOpen = false;
            }
        }

        /// <summary>
        /// Each picker is closed only if it is currently visible, and closing either one also
        /// closes the popup.
        /// </summary>
        private void WindowLostFocus(object sender, EventArgs eventArgs)
        {
            if (treeView.IsVisible)
            {
                treeView.Visibility = Visibility.Hidden;
                treeView1Popup.IsOpen = false;
            }

            if (treeView1.IsVisible)
            {
                treeView1.Visibility = Visibility.Hidden;
                treeView1Popup.IsOpen = false;
            }
        }

        /// <summary>
        /// Closing is cancelled and the window is hidden instead, so it can be shown again. The
        /// Hide call is queued at Background priority, so it runs after this Closing handler
        /// returns. The status window is shown in its place.
        /// </summary>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(delegate
                {
                    Hide();
                    return null;
                }), null);

            e.Cancel = true;
            _app.ShowStatusWindow();
        }

        /// <summary>
        /// Marks the mouse-down as handled so it stops bubbling, and ancestor handlers that do not
        /// listen for handled events ignore it.
        /// </summary>
        private void FolderSelectMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
