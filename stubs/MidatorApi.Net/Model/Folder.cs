// Stand-in for the photo service's client library: an account's folders and albums.
using System.Collections.Generic;

namespace MidatorApi.Net.Model
{
    public class Folder
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int Created { get; set; }
        public List<Album> Albums { get; set; }
        public List<Folder> Folders { get; set; } = new List<Folder>();
    }

    public class Album
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public int Created { get; set; }
    }

    public class UserAccountInfo
    {
        public string UserName { get; set; }
        public bool VideoAllowed { get; set; }
    }
}
