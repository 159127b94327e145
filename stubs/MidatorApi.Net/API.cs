// Stand-in for the photo service's client library: it does the service's work itself on the local
// folder that ApiUrl names (a path or a file URI). The store holds accounts.xml, one <login>.xml of
// folders and albums per account, and upload/<album id>/ with the photos of each album.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MidatorApi.Net.Model;

namespace MidatorApi.Net
{
    public class API
    {
        public string ApiUrl { get; private set; }

        public string SessionId { get; set; }

        public string Error { get; private set; }

        public API(string apiUrl)
        {
            ApiUrl = apiUrl;
            SessionId = "0";
        }

        private string Store
        {
            get { return LocalPath(ApiUrl); }
        }

        private string AccountsFile
        {
            get { return Path.Combine(Store, "accounts.xml"); }
        }

        private string AlbumsFile
        {
            get { return Path.Combine(Store, SessionId + ".xml"); }
        }

        /// <summary>
        /// A file URI gives its local path; anything else is taken as a path already.
        /// </summary>
        internal static string LocalPath(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile ? uri.LocalPath : url;
        }

        private XDocument LoadAccounts()
        {
            return File.Exists(AccountsFile) ? XDocument.Load(AccountsFile) : new XDocument(new XElement("accounts"));
        }

        private XElement FindAccount(XDocument accounts, string login)
        {
            return accounts.Root.Elements("account").FirstOrDefault(a => (string)a.Attribute("login") == login);
        }

        public void Authenticate(NameValueCollection callData)
        {
            SessionId = "0";
            if (!Directory.Exists(Store))
            {
                Error = "Unable to connect to the remote server";
                return;
            }
            XElement account = FindAccount(LoadAccounts(), callData["login"]);
            if (account == null || (string)account.Attribute("password") != callData["password"])
            {
                Error = "Invalid login or password";
                return;
            }
            Error = null;
            SessionId = callData["login"];
        }

        public UserAccountInfo GetAccountInfo()
        {
            XElement account = FindAccount(LoadAccounts(), SessionId);
            return new UserAccountInfo
            {
                UserName = SessionId,
                VideoAllowed = account != null && (string)account.Attribute("video") == "true"
            };
        }

        public string Signup(string login, string password, string email)
        {
            Directory.CreateDirectory(Store);
            XDocument accounts = LoadAccounts();
            if (FindAccount(accounts, login) != null)
            {
                return "<result>error</result>";
            }
            accounts.Root.Add(new XElement("account", new XAttribute("login", login), new XAttribute("password", password),
                new XAttribute("email", email), new XAttribute("video", "true")));
            accounts.Save(AccountsFile);
            return "<result>ok</result>";
        }

        /// <summary>
        /// The account's folders and albums, made on first use with one top folder, "Public Home".
        /// </summary>
        private XDocument LoadAlbums()
        {
            if (File.Exists(AlbumsFile))
            {
                return XDocument.Load(AlbumsFile);
            }
            var doc = new XDocument(new XElement("response", new XElement("folders")));
            AddFolder(doc, doc.Root, "Public Home");
            doc.Save(AlbumsFile);
            return doc;
        }

        public string GetAlbums()
        {
            return LoadAlbums().ToString();
        }

        /// <summary>
        /// Ids are numeric and one above every folder and album id of the account and every album
        /// folder in the store, so album ids stay unique across accounts.
        /// </summary>
        private string NextId(XDocument doc)
        {
            IEnumerable<string> ids = doc.Descendants("folder").Select(f => (string)f.Attribute("folder_id"))
                .Concat(doc.Descendants("album").Select(a => (string)a.Element("id")));
            if (Directory.Exists(UploadFolder))
            {
                ids = ids.Concat(Directory.GetDirectories(UploadFolder).Select(Path.GetFileName));
            }
            long id;
            return (ids.Select(s => long.TryParse(s, out id) ? id : 0).DefaultIfEmpty(0).Max() + 1).ToString();
        }

        private static string Created()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        }

        private XElement FindFolder(XDocument doc, string folderId)
        {
            return doc.Descendants("folder").FirstOrDefault(f => (string)f.Attribute("folder_id") == folderId);
        }

        private string AddFolder(XDocument doc, XElement parent, string name)
        {
            string id = NextId(doc);
            parent.Element("folders").Add(new XElement("folder", new XAttribute("folder_id", id),
                new XAttribute("folder_name", name), new XAttribute("created", Created()),
                new XElement("albums"), new XElement("folders")));
            return id;
        }

        /// <summary>
        /// An unknown parent puts the folder at the top level.
        /// </summary>
        public string CreateFolder(string name, string parentId)
        {
            XDocument doc = LoadAlbums();
            string id = AddFolder(doc, FindFolder(doc, parentId) ?? doc.Root, name);
            doc.Save(AlbumsFile);
            return id;
        }

        /// <summary>
        /// An unknown folder puts the album in the first top folder.
        /// </summary>
        public string CreateAlbum(string name, string folderId)
        {
            XDocument doc = LoadAlbums();
            XElement folder = FindFolder(doc, folderId) ?? doc.Root.Element("folders").Element("folder");
            string id = NextId(doc);
            folder.Element("albums").Add(new XElement("album", new XElement("id", id), new XElement("name", name),
                new XElement("created", Created())));
            doc.Save(AlbumsFile);
            Directory.CreateDirectory(Path.Combine(UploadFolder, id));
            return id;
        }

        private string UploadFolder
        {
            get { return Path.Combine(Store, "upload"); }
        }

        private string[] AlbumPhotos(string albumId)
        {
            string folder = Path.Combine(UploadFolder, albumId ?? "");
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        }

        public int GetAlbumPhotoCount(string albumId)
        {
            return AlbumPhotos(albumId).Length;
        }

        /// <summary>
        /// Maps each CRC32 of the comma-separated list to "yes" when a photo of the album has it,
        /// else to "no".
        /// </summary>
        public Dictionary<string, string> BulkCheckCrc32(string crcList, string albumId)
        {
            var crc32 = new Utils.Crc32();
            var stored = new HashSet<string>(AlbumPhotos(albumId).Select(f => crc32.ComputeChecksum(File.ReadAllBytes(f)).ToString()));
            var result = new Dictionary<string, string>();
            foreach (string crc in crcList.Split(','))
            {
                result[crc] = stored.Contains(crc) ? "yes" : "no";
            }
            return result;
        }

        public string GetAlbumUrl(string albumId)
        {
            return albumId == null ? null : new Uri(Path.GetFullPath(Path.Combine(UploadFolder, albumId))).AbsoluteUri;
        }
    }
}
