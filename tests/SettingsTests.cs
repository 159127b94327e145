/*
 * Round-trips AppInfo settings through an INI file and checks IniFile parsing. Each test gets its
 * own temporary file path, which Dispose deletes after the test. AppInfo reads and writes that
 * path through Load and Save.
 */
using System;
using System.IO;
using TaldeFen.model;
using TaldeFen.utils;
using Xunit;

namespace IxviRia.Tests
{
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per test instance keeps tests from sharing a file.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N") + ".ini");

        public void Dispose()
        {
            File.Delete(_file);
        }

        [Fact]
        public void SavedSettingsLoadBackWithoutPlainPasswords()
        {
            // Both this URL and the first user's password contain '=', checking that values
            // holding the key-value separator load back whole.
            var saved = new AppInfo(_file)
            {
                ApiUrl = "file:///srv/store?a=b",
                UpdateUrl = "http://localhost/update/",
                SignInAutomatically = true,
                UploadAutomatically = true
            };
            saved.Users.Add(new UserInfo { UserName = "alice", UserPassword = "s3cret=1" });
            // The empty password and the Default flag on the second user check that these survive
            // the round trip too.
            saved.Users.Add(new UserInfo { UserName = "bob", UserPassword = "", Default = true });
            Assert.True(saved.Save());

            var loaded = new AppInfo(_file);
            loaded.Load();

            Assert.Equal("file:///srv/store?a=b", loaded.ApiUrl);
            Assert.Equal("http://localhost/update/", loaded.UpdateUrl);
            Assert.True(loaded.SignInAutomatically);
            Assert.False(loaded.UploadAutomatically);
            Assert.Equal(2, loaded.Users.Count);
            Assert.Equal("alice", loaded.Users[0].UserName);
            Assert.Equal("s3cret=1", loaded.Users[0].UserPassword);
            Assert.False(loaded.Users[0].Default);
            Assert.Equal("bob", loaded.Users[1].UserName);
            Assert.Equal("", loaded.Users[1].UserPassword);
            Assert.True(loaded.Users[1].Default);
            // The password has to load back, yet it must not appear in plain form in the written
            // file.
            Assert.DoesNotContain("s3cret", File.ReadAllText(_file));
        }

        [Fact]
        public void MissingFileLoadsEmptySettings()
        {
            // No file is written here, so Load starts from a path that does not exist.
            var info = new AppInfo(_file);
            info.Load();

            Assert.Null(info.ApiUrl);
            Assert.Null(info.UpdateUrl);
            Assert.False(info.SignInAutomatically);
            Assert.Empty(info.Users);
        }

        [Fact]
        public void IniFileRefusesALineBeforeTheFirstSection()
        {
            // A key-value line ahead of any section header makes Load return false.
            File.WriteAllText(_file, "ApiUrl=x\n[Settings]\n");

            Assert.False(new IniFile(_file).Load());
        }
    }
}
