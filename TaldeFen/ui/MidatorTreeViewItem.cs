/*
 * Tree view item whose header is built in code as a horizontal row of an icon followed by a text
 * label. Icon and HeaderText write straight into those two child controls, and selection changes
 * re-apply the stored icon source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TaldeFen.ui
{
    /// <summary>
    /// TreeViewItem with only image and text instead of checkbox and image and text.
    /// </summary>
    public class MidatorTreeViewItem : TreeViewItem
    {
        /// <summary>
        /// Backing value for Icon; it is still null when the constructor runs, so the header image
        /// shows nothing until Icon is set.
        /// </summary>
        private ImageSource _iconSource;
        private readonly TextBlock _textBlock;
        private readonly Image _icon;
        /// <summary>
        /// Free-form identifier carried with the item; nothing in this class reads it.
        /// </summary>
        public string Id { get; set; }

        public MidatorTreeViewItem()
        {
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            Header = header;

            _icon = new Image
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 4, 0),
                Source = _iconSource
            };

            header.Children.Add(_icon);

            _textBlock = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            header.Children.Add(_textBlock);
        }

        public ImageSource Icon
        {
            get
            {
                return _iconSource;
            }
            set
            {
                _iconSource = value;
                _icon.Source = _iconSource;
            }
        }

        protected override void OnUnselected(RoutedEventArgs args)
        {
            base.OnUnselected(args);
            _icon.Source = _iconSource;
        }

        /// <summary>
        /// Re-assigns the same stored source, so in both selection states the image shows whatever
        /// Icon last set.
        /// </summary>
        protected override void OnSelected(RoutedEventArgs args)
        {
            base.OnSelected(args);
            _icon.Source = _iconSource;
        }

        public string HeaderText
        {
            get
            {
                return _textBlock.Text;
            }
            set
            {
                _textBlock.Text = value;
            }
        }
    }
}
