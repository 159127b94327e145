using TaldeFen.utils;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TaldeFen.ui
{
    /// <summary>
    /// Interaction logic for CaptchaWindow.xaml
    /// </summary>
    public partial class CaptchaWindow : Window
    {
        private Window _window;

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public CaptchaWindow(Window window, System.Drawing.Bitmap bmp)
        {
            InitializeComponent();
            _window = window;
            BitmapSource source;
            // GetHbitmap makes a GDI copy of the bitmap, deleted once it is converted. The empty
            // rect converts the whole bitmap, and Freeze makes the source read-only and usable
            // from other threads.
            var ptr = bmp.GetHbitmap();
            var sizeOptions = BitmapSizeOptions.FromEmptyOptions();
            source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, Int32Rect.Empty, sizeOptions);
            DeleteObject(ptr);
            source.Freeze();
            this.image1.Source = source;
        }

        private void ConfirmButtonClick(object sender, RoutedEventArgs e)
        {
            if (captchaText.Text.Length > 0)
            {
            }
        }
    }
}
