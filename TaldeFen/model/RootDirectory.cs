using System.Collections.Generic;
using System.Linq;
using MidatorApi.Net.Model;

namespace TaldeFen.model
{
    /// <summary>
    /// A chosen folder with its photos and subfolders, and the ids that the upload gives it
    /// online.
    /// </summary>
    public class RootDirectory
    {
        public string Name { get; set; }
        public List<RootDirectory> Directories { get; set; }
        public List<IPhoto> Photos { get; set; }
        public string AlbumId { get; set; }
        public string FolderId { get; set; }
        public string ParentId { get; set; }
        public bool IsUploaded { get; set; }
        public bool CrcChecked { get; set; }

        public RootDirectory(string name, List<RootDirectory> directories, List<IPhoto> photos)
        {
            Name = name;
            Directories = directories;
            Photos = photos;
        }

        /// <summary>
        /// The photos in this directory and in all its subdirectories.
        /// </summary>
        public int PhotoNum
        {
            get { return Photos.Count + Directories.Sum(d => d.PhotoNum); }
        }
    }
}
