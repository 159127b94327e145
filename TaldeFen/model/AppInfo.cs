/*
 * Reads and writes the settings and the remembered users through IniFile, whose enumeration gives
 * each section's name with its key-value IniSection. Load rebuilds every property from the file.
 * Save builds a new IniFile from the current values without reading the old file first, so
 * whatever it doesn't write is not kept.
 */
using System;
using System.Collections.Generic;
using TaldeFen.utils;

namespace TaldeFen.model
{
    /// <summary>
    /// The program's settings, kept in an ini file: a Settings section, then one section for each
    /// remembered user. UploadAutomatically is not stored.
    /// </summary>
    public class AppInfo
    {
        private const string SettingsSection = "Settings";
        private const string UserSection = "User";
        /// <summary>
        /// XOR key used by both Load and Save; changing it makes passwords saved before decode
        /// wrongly.
        /// </summary>
        private const string PasswordKey = "SelroTec";

        private readonly string _fileName;

        public string ApiUrl { get; set; }
        public string UpdateUrl { get; set; }
        public bool SignInAutomatically { get; set; }
        public bool UploadAutomatically { get; set; }
        public List<UserInfo> Users { get; set; }

        public AppInfo(string fileName)
        {
            _fileName = fileName;
            // Users starts empty, so calling Save before Load writes only the Settings section.
            Users = new List<UserInfo>();
        }

        /// <summary>
        /// A missing file leaves the settings empty.
        /// </summary>
        public void Load()
        {
            var ini = new IniFile(_fileName);
            ini.Load();
            // Replaced rather than appended to, so a second Load doesn't duplicate users.
            Users = new List<UserInfo>();
            foreach (var section in ini)
            {
                string value;
                // Any section whose name begins with "User" counts as a user, which matches the
                // User0, User1, … names that Save writes.
                if (section.Key == SettingsSection)
                {
                    ApiUrl = section.Value.TryGetValue("ApiUrl", out value) ? value : null;
                    UpdateUrl = section.Value.TryGetValue("UpdateUrl", out value) ? value : null;
                    // A missing key gives false. A value other than "True" or "False" (case
                    // ignored) makes Convert.ToBoolean throw, and that ends Load.
                    SignInAutomatically = section.Value.TryGetValue("SignInAutomatically", out value) && Convert.ToBoolean(value);
                }
                else if (section.Key.StartsWith(UserSection))
                {
                    // Name is read with the indexer, so a user section without it throws
                    // KeyNotFoundException. The password is decoded from hex and XOR-ed again with
                    // the same key, which undoes the encoding.
                    Users.Add(new UserInfo
                    {
                        UserName = section.Value["Name"],
                        UserPassword = section.Value.TryGetValue("Password", out value)
                            ? Utf8.XORCrypt(Utf8.HexToString(value), PasswordKey) : "",
                        Default = section.Value.TryGetValue("Default", out value) && Convert.ToBoolean(value)
                    });
                }
            }
        }

        /// <summary>
        /// A remembered password is stored XOR-ed with a key and written in hex.
        /// </summary>
        public bool Save()
        {
            var ini = new IniFile(_fileName);
            var settings = ini[ini.Add(SettingsSection)];
            settings["ApiUrl"] = ApiUrl;
            settings["UpdateUrl"] = UpdateUrl;
            // bool.ToString writes "True" or "False", which Convert.ToBoolean in Load reads back.
            settings["SignInAutomatically"] = SignInAutomatically.ToString();
            for (int i = 0; i < Users.Count; i++)
            {
                // Sections are numbered by list position, so the order of Users survives a Save
                // and Load.
                var user = ini[ini.Add(UserSection + i)];
                user["Name"] = Users[i].UserName;
                // A null password is stored as an empty one.
                user["Password"] = Utf8.StringToHex(Utf8.XORCrypt(Users[i].UserPassword ?? "", PasswordKey));
                user["Default"] = Users[i].Default.ToString();
            }
            return ini.Save();
        }
    }
}
