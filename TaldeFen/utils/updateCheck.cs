/*
 * Downloads an XML manifest and compares its version with the current one. When the manifest
 * version is newer, it keeps the manifest's file location and hash for the caller.
 */
using TaldeFen.ui;
using System;
using System.Net;
using System.Xml.Linq;

namespace TaldeFen.utils
{
    public class UpdateCheck
    {
        private string CheckUrl;

        public string UpdateUrl { get; set; }

        public string Sha512 { get; set; }

        public UpdateCheck(string url)
        {
            this.CheckUrl = url;
        }

        public Boolean Check(string version)
        {
            WebClient client = new WebClient();
            try
            {
                // The manifest name is appended directly to CheckUrl, so CheckUrl must end with a
                // separator.
                string xmlContent = client.DownloadString(this.CheckUrl + "fd2_update.xml");
                Logger.Info("update xml:\n" + xmlContent);
                XDocument xml = XDocument.Parse(xmlContent);
                // The root must hold version, file and hash elements. Version needs a dotted
                // numeric form such as "1.2.3".
                Version newVersion = new Version(xml.Root.Element("version").Value);
                Version currVersion = new Version(version);
                // Versions are compared component by component, so 1.10 is newer than 1.9.
                if (newVersion > currVersion)
                {

                    this.UpdateUrl = xml.Root.Element("file").Value;
                    this.Sha512 = xml.Root.Element("hash").Value;
                    return true;
                }
            }
            catch (Exception e)
            {
                // Network, parse and format failures are only logged, and the method reports no
                // update.
                Logger.Info("Exception:" + e.Message);
            }
            return false;
        }
    }
}
