/*
 * Static helpers shared across the app: path and file-type checks, building a photo tree from
 * disk, combining two downloaded images into a captcha, grayscale conversion, translating UI text
 * through a resource manager, and parsing folder and album XML. ResourceManager must be assigned
 * before UpdateVisualComponents runs, because it is read without a null check. AddDirectory relies
 * on IsImage and IsVideo to pick the files that become Photo entries. ParseAlbumsXml recurses
 * through ParseFolder to build nested folders.
 */
using MidatorApi.Net;
using MidatorApi.Net.Model;
using TaldeFen.model;
using TaldeFen.ui;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using Graphics = System.Drawing.Graphics;
using System.Drawing.Drawing2D;
using System.Net;
using System.Drawing.Imaging;

namespace TaldeFen.utils
{
    public static class Utils
    {
        /// <summary>
        /// Assigned by the caller. UpdateVisualComponents looks up each control's Uid in it.
        /// </summary>
        public static ResourceManager ResourceManager;

        public static Boolean IsDirectory(string path)
        {
            // GetAttributes throws if the path does not exist.
            return (File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory;
        }

        public static bool IsImage(this string path)
        {
            // Only the lowercased extension is matched. For example, ".JPG" becomes ".jpg" and
            // matches, while a name without a dot gives "" and fails.
            string ext = System.IO.Path.GetExtension(path).ToLower();
            Regex reg = new Regex(@"(.*?)\.(jpg|jpeg|png|gif|bmp|tif|tiff)$");
            if (reg.IsMatch(ext))
            {
                try
                {
                    ImageInfo info = new ImageInfo { ImageSource = new FileStream(path, FileMode.Open, FileAccess.Read) };
                    // A matching extension is not enough on its own: ImageInfo must also accept
                    // the file's content.
                    if (info.Check())
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Info("Exception:" + ex.StackTrace);
                }

                // This is reached both when Check fails and when opening or checking the file
                // throws.
                Logger.Info("Not a photo:" + path);
            }
            return false;
        }

        public static bool IsVideo(this string path)
        {
            string ext = System.IO.Path.GetExtension(path).ToLower();
            // Only the extension is checked. Unlike IsImage, the content is never read.
            Regex reg = new Regex(@"(.*?)\.(avi|asf|asf|flv|mp4|mpg|mpeg|wmv|qt|mov|dat|3gp|3g2|dvr-ms|hdmov|m4v|mjpg|rm|rmvb|ts|cpi|mts|m2ts|divx|mkv)$");
            return reg.IsMatch(ext);
        }

        public static Bitmap CreateCaptcha(string captchaUrl1, string captchaUrl2)
        {
            Bitmap image1 = LoadImage(captchaUrl1);
            Bitmap image2 = LoadImage(captchaUrl2);
            // The result takes the first image's size. The second image is drawn over it at the
            // origin, so anything outside that size is cut off.
            Bitmap captcha = new Bitmap(image1.Width, image1.Height);
            Graphics g = Graphics.FromImage(captcha);
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(image1, new System.Drawing.Point(0, 0));
            g.DrawImage(image2, new System.Drawing.Point(0, 0));
            g.Save();
            g.Dispose();
            image1.Dispose();
            image2.Dispose();
            return captcha;
        }

        public static Bitmap LoadImage(string url)
        {
            var request = WebRequest.Create(url);
            using (var webResponse = request.GetResponse())
            {
                var stream = webResponse.GetResponseStream();
                // The Bitmap is built while the response is still open. Null is returned only when
                // the response has no stream.
                if (stream != null) return new Bitmap(stream);
            }
            return null;
        }

        public static void ApplyGrayscale(ref System.Drawing.Image image)
        {
            // Each output color channel is the mean of R, G and B and alpha is unchanged. For
            // example, (90, 30, 0) becomes (40, 40, 40).
            var colorMatrix = new ColorMatrix(
                                new[]
                                    {
                                        new[] {.33333334F, .33333334F, .33333334F, 0, 0},
                                        new[] {.33333334F, .33333334F, .33333334F, 0, 0},
                                        new[] {.33333334F, .33333334F, .33333334F, 0, 0},
                                        new float[] {0, 0, 0, 1, 0},
                                        new float[] {0, 0, 0, 0, 1},
                                    });

            var attributes = new ImageAttributes();
            attributes.SetColorMatrix(colorMatrix);

            Graphics g = null;
            try
            {
                g = Graphics.FromImage(image);
                // The image is redrawn onto itself through the matrix, so it changes in place.
                g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }
            finally
            {
                if (g != null) g.Dispose();
            }
        }

        public static int WordCount(this string str)
        {
            // Spaces, periods and question marks split words and empty pieces are dropped. For
            // example, "Hi.  Yes?" counts 2.
            return str.Split(new char[] { ' ', '.', '?' }, StringSplitOptions.RemoveEmptyEntries).Length;
        }

        /// <summary>
        /// The window argument only makes this an extension method. The walk starts at obj.
        /// </summary>
        public static void UpdateVisualComponents(this Window window, object obj, int depth = 0)
        {
            UpdateVisualComponents(obj, depth);
        }

        private static void UpdateVisualComponents(object obj, int depth)
        {
            // HeaderedContentControl is checked first because it also derives from ContentControl,
            // and its Header, not its Content, gets the translation. Controls with an empty Uid or
            // no resource entry keep their current text.
            if (obj is HeaderedContentControl)
            {
                var ctrl = (HeaderedContentControl)obj;
                if (ctrl.Uid.Length > 0)
                {
                    string translate = ResourceManager.GetString(ctrl.Uid);
                    if (translate != null)
                    {
                        ctrl.Header = translate;
                    }
                }
            }
            else if (obj is ContentControl)
            {
                var ctrl = (ContentControl)obj;
                if (ctrl.Uid.Length > 0)
                {
                    string translate = ResourceManager.GetString(ctrl.Uid);
                    if (translate != null)
                    {
                        ctrl.Content = translate;
                    }
                }
            }

            // A TabItem's Content is visited directly. When that happens, the TabItem's own visual
            // children are not walked.
            if (obj is TabItem && ((TabItem)obj).Content != null)
            {
                UpdateVisualComponents(((TabItem)obj).Content, depth + 1);
            }
            else if (obj is Visual)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj as DependencyObject); i++)
                {
                    UpdateVisualComponents(VisualTreeHelper.GetChild(obj as DependencyObject, i), depth + 1);
                }
            }
        }

        public static RootDirectory AddDirectory(DirectoryInfo directory)
        {
            var subdirs = directory.GetDirectories();
            var files = directory.GetFiles();

            // Files that pass IsImage or IsVideo become Photo entries. Other files are left out.
            List<IPhoto> images = files.Where(file => file.FullName.IsImage() || file.FullName.IsVideo()).Select(file => new Photo(file)).Cast<IPhoto>().ToList();

            // A subdirectory is descended if it holds at least one file or directory of any kind,
            // so folders with only non-media files still appear.
            List<RootDirectory> folders = subdirs.Where(subdir => subdir.EnumerateFiles().Count() > 0 || subdir.EnumerateDirectories().Count() > 0).Select(subdir => AddDirectory(subdir)).ToList();

            return new RootDirectory(directory.Name, folders, images);
        }

        public static List<Folder> ParseAlbumsXml(XElement doc)
        {
            // Expects a folders element with folder children. A missing element throws a
            // NullReferenceException.
            return doc.Element("folders").Elements("folder").Select(folder => folder.ParseFolder()).ToList();
        }

        private static Folder ParseFolder(this XElement doc)
        {
            // The folder_name, folder_id and created attributes are required, and created must
            // parse as an int.
            var result = new Folder()
            {
                Name = doc.Attribute("folder_name").Value,
                Id = doc.Attribute("folder_id").Value,
                Created = Convert.ToInt32(doc.Attribute("created").Value)
            };
            if (doc.Element("albums") != null)
            {
                var albums = doc.Element("albums").Elements("album");
                var result_albums = albums.Select(album => new Album()
                {
                    Id = Int64.Parse(album.Element("id").Value),
                    Name = album.Element("name").Value,
                    Created = Convert.ToInt32(album.Element("created").Value),
                }).ToList();
                // Albums is assigned only when at least one album was parsed.
                if (result_albums.Count > 0)
                    result.Albums = result_albums;
            }
            // Every folder element needs a nested folders element, even an empty one, or this line
            // throws. The recursion ends at folders with no folder children.
            var folders = doc.Element("folders").Elements("folder");
            foreach (var folder in folders)
            {
                result.Folders.Add(ParseFolder(folder));
            }

            return result;
        }

        public static bool IsPicasaInstalled()
        {
            // Installed is judged only by whether this key under HKEY_CLASSES_ROOT opens. The
            // command value itself is not read.
            var softwareKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"picasa\shell\open\command");
            return softwareKey != null;
        }
    }
}
