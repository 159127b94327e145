namespace TaldeFen.model
{
    /// <summary>
    /// The user of this run: filled by LoginWindow, which sets Logged on success and Cancel when
    /// the window is cancelled or closed.
    /// </summary>
    public class User
    {
        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public string SessionId { get; set; }
        public bool Cancel { get; set; }
        public bool Logged { get; set; }
    }

    /// <summary>
    /// A remembered user of the settings file. The password is empty when it is not remembered.
    /// </summary>
    public class UserInfo
    {
        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public bool Default { get; set; }
    }
}
