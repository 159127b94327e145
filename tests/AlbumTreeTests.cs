/*
 * Checks three parts of the album model. ParseAlbumsXml turns a nested folder response into Folder
 * and Album objects. RootDirectory.PhotoNum sums photos across a directory tree, and
 * ImageInfo.Check judges a file by its leading bytes. The Photos helper builds the photo lists
 * that the tree test needs.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using MidatorApi.Net.Model;
using TaldeFen.model;
using TaldeFen.utils;
using Xunit;

namespace IxviRia.Tests
{
    public class AlbumTreeTests
    {
        [Fact]
        public void ParseAlbumsXmlReadsFoldersSubFoldersAndAlbums()
        {
            // Folders carry their fields as attributes while albums use child elements. The nested
            // folder has an empty albums element and an empty folders element, so both empty cases
            // are covered.
            XElement doc = XElement.Parse(
                "<response><folders>" +
                "<folder folder_id='1' folder_name='Public Home' created='100'>" +
                "<albums><album><id>3</id><name>Summer</name><created>300</created></album></albums>" +
                "<folders><folder folder_id='2' folder_name='Trips' created='200'><albums/><folders/></folder></folders>" +
                "</folder>" +
                "</folders></response>");

            List<Folder> folders = Utils.ParseAlbumsXml(doc);

            Folder home = Assert.Single(folders);
            Assert.Equal("1", home.Id);
            Assert.Equal("Public Home", home.Name);
            Assert.Equal(100, home.Created);
            Album album = Assert.Single(home.Albums);
            Assert.Equal(3L, album.Id);
            Assert.Equal("Summer", album.Name);
            Assert.Equal(300, album.Created);
            Folder trips = Assert.Single(home.Folders);
            Assert.Equal("Trips", trips.Name);
            // An empty albums element is expected to give null, while an empty folders element
            // gives an empty list.
            Assert.Null(trips.Albums);
            Assert.Empty(trips.Folders);
        }

        [Fact]
        public void PhotoNumCountsPhotosOfAllSubdirectories()
        {
            var leaf = new RootDirectory("leaf", new List<RootDirectory>(), Photos(2));
            var middle = new RootDirectory("middle", new List<RootDirectory> { leaf }, Photos(1));
            var empty = new RootDirectory("empty", new List<RootDirectory>(), Photos(0));
            var root = new RootDirectory("root", new List<RootDirectory> { middle, empty }, Photos(3));

            // Photos are counted through every level: 3 in root, 1 in middle, 2 in leaf and 0 in
            // empty add up to 6.
            Assert.Equal(6, root.PhotoNum);
        }

        [Fact]
        public void ImageInfoTellsImagesFromTheirHeader()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string image = Path.Combine(folder, "image.png");
            // The text file gets a .jpg name so the check has to rest on the content, not on the
            // extension.
            string text = Path.Combine(folder, "text.jpg");
            File.WriteAllBytes(image, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0x0D, 0x49, 0x48, 0x44, 0x52 });
            File.WriteAllText(text, "just text");

            Assert.True(new ImageInfo { ImageSource = new FileStream(image, FileMode.Open, FileAccess.Read) }.Check());
            Assert.False(new ImageInfo { ImageSource = new FileStream(text, FileMode.Open, FileAccess.Read) }.Check());
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Builds count photos over FileInfo objects for names that are never created on disk; a
        /// count of zero gives an empty list.
        /// </summary>
        private static List<IPhoto> Photos(int count)
        {
            var photos = new List<IPhoto>();
            for (int i = 0; i < count; i++)
            {
                photos.Add(new Photo(new FileInfo("photo" + i + ".jpg")));
            }
            return photos;
        }
    }
}
