/*
 * Runs a login dialog. The constructor fills the name list from the saved users in AppInfo and
 * preselects the one flagged Default. DoLogin authenticates the typed name and password against
 * the API, records the result on the shared User object, and hides the window rather than closing
 * it, so the caller can then read User.Logged, User.Cancel and UserAccountInfo. After a successful
 * login the saved user list is updated or trimmed depending on the save box. A tooltip on the
 * password box warns while Caps Lock is on.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using MidatorApi.Net;
using MidatorApi.Net.Model;
using TaldeFen.model;
using TaldeFen.utils;
using ToolTip = System.Windows.Controls.ToolTip;

namespace TaldeFen.ui
{
    public partial class LoginWindow
    {
        /// <summary>
        /// Shared with the caller: a successful DoLogin writes the name, the kept password, the
        /// session id and Logged onto it, while cancelling or closing sets Cancel.
        /// </summary>
        public User User { get; set; }
        /// <summary>
        /// Set only after a successful login, from the API's account info call, and null until
        /// then.
        /// </summary>
        public UserAccountInfo UserAccountInfo { get; set; }

        /// <summary>
        /// Localized alert texts; UpdateUI refreshes them so DoLogin shows messages in the current
        /// language.
        /// </summary>
        private string _loginFailed;
        private string _userNameEmpty;
        private string _passwordEmpty;
        private string _serverError;

        /// <summary>
        /// Supplies the API url and the login options, and holds the saved user list that this
        /// window edits in place.
        /// </summary>
        readonly AppInfo _appInfo;

        public LoginWindow(AppInfo info, User currentUser)
        {
            InitializeComponent();
            _appInfo = info;
            User = currentUser;

            // The Uid is changed before UpdateUI runs, so any Uid-based text lookup there uses the
            // upload key.
            if (_appInfo.UploadAutomatically)
            {
                nextButton.Uid = "uploadButton";                
            }

            UpdateUI();

            if (_appInfo.Users != null && _appInfo.Users.Count > 0)
            {
                // If several users are flagged Default, the last one wins. If none is,
                // IndexOf(null) returns -1 and the first user is chosen.
                UserInfo defaultUser = null;
                foreach (UserInfo user in _appInfo.Users)
                {
                    if (user.Default)
                    {
                        defaultUser = user;
                    }
                    nameBox.Items.Add(user.UserName);
                }
                // Names in the list come from saving, so the save box starts checked.
                saveCheckBox.IsChecked = true;
                int index = _appInfo.Users.IndexOf(defaultUser);
                if (index == -1)
                    index = 0;
                nameBox.SelectedIndex = index;
                // The list index matches the combo index because the names were added in list
                // order.
                passwordBox.Password = _appInfo.Users[index].UserPassword;
                autoSignCheckBox.IsChecked = _appInfo.SignInAutomatically;
                // An empty saved password means only the name was kept, so the save-password box
                // stays unchecked.
                if (passwordBox.Password.Length > 0)
                {
                    savePassword.IsChecked = true;
                }
                // Both boxes are set before this call, so the auto sign-in box is enabled or
                // disabled from their final state.
                CheckCheckBox();
            }
        }

        public void UpdateUI()
        {
            Utils.UpdateVisualComponents(this, canvas1);
            Utils.UpdateVisualComponents(this, stackPanel1);

            groupBox1.Header = Utils.ResourceManager.GetString(groupBox1.Uid);

            _loginFailed = Locale.loginFailed;
            _userNameEmpty = Locale.userNameEmpty;
            _passwordEmpty = Locale.passwordEmpty;
            _serverError = Locale.serverError;

            Title = Locale.title;

            // UpdateUI can run again to change language, so the old link text is cleared first;
            // otherwise the new text would be appended after it.
            if (signupLink.Inlines.Count > 0)
                signupLink.Inlines.Clear();

            signupLink.Inlines.Add(Locale.signupLink);
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            User.Cancel = true;
            Hide();
        }

        private void NextButtonClick(object sender, RoutedEventArgs e)
        {
            DoLogin();
        }

        public void DoLogin()
        {
            // The controls stay disabled during the call. LoginWindowActivated enables them again
            // once the window is reactivated, for example after an alert closes.
            EnableControls(false);

            string userName = nameBox.Text;
            string userPassword = passwordBox.Password;
            var callData = new NameValueCollection { { "login", userName }, { "password", userPassword } };

            var api = new API(_appInfo.ApiUrl);
            if (userName.Length == 0)
            {
                var alert = new Alert();
                alert.DoModal(_userNameEmpty);
            }
            else if (userPassword.Length == 0)
            {
                var alert = new Alert();
                alert.DoModal(_passwordEmpty);
            }
            else
            {
                api.Authenticate(callData);

                // A session id of "0" marks a failed authentication. The error text then separates
                // a connection failure from bad credentials.
                if (api.SessionId.Equals("0"))
                {
                    var alert = new Alert();
                    if (api.Error != null &&
                        api.Error.Equals("Unable to connect to the remote server"))
                    {
                        alert.DoModal(_serverError);
                    }
                    else
                    {
                        alert.DoModal(_loginFailed);
                    }
                }
                else
                {
                    User.UserName = userName;
                    // If save-password is unchecked, an empty string is stored, and UpdateUser
                    // writes that empty password over the saved entry.
                    User.UserPassword = savePassword.IsChecked.GetValueOrDefault(false) ? userPassword : "";
                    User.SessionId = api.SessionId;
                    // With the save box checked, the entry is updated or added; with it unchecked,
                    // any saved entry with this name is removed.
                    if (saveCheckBox.IsChecked.GetValueOrDefault(false))
                    {
                        UpdateUser(User);
                    }
                    else if (_appInfo.Users != null)
                    {
                        DeleteUser(User);
                    }
                    UserAccountInfo = api.GetAccountInfo();
                    // Logged is set only after the account info is fetched. The window is hidden,
                    // not closed, so the caller can still read User and UserAccountInfo.
                    User.Logged = true;
                    Hide();
                }
            }
        }

        private void EnableControls(bool enable)
        {
            autoSignCheckBox.IsEnabled = savePassword.IsEnabled = enable;
            saveCheckBox.IsEnabled = nextButton.IsEnabled = cancelButton.IsEnabled = passwordLabel.IsEnabled = passwordBox.IsEnabled = nameBox.IsEnabled = userLabel.IsEnabled = enable;
        }

        /// <summary>
        /// Names match exactly and case-sensitively. If the name appears more than once, only the
        /// last match is removed.
        /// </summary>
        private void DeleteUser(User user)
        {
            UserInfo userFound = null;
            foreach (UserInfo userInfo in _appInfo.Users.Where(item => item.UserName.Equals(user.UserName)))
            {
                userFound = userInfo;
            }
            // The removal happens after the loop, because removing during the Where enumeration
            // would change the list while it is being read.
            if (userFound != null)
            {
                Logger.Info("deleteUser:" + userFound.UserName);
                _appInfo.Users.Remove(userFound);
            }
        }

        /// <summary>
        /// Sets the password on every entry with a matching name. A new entry is appended only when
        /// none matches, and the list is created first if it is null.
        /// </summary>
        private void UpdateUser(User user)
        {
            bool userFound = false;
            if (_appInfo.Users != null)
            {
                foreach (UserInfo userInfo in _appInfo.Users.Where(item => item.UserName.Equals(user.UserName)))
                {
                    userInfo.UserPassword = user.UserPassword;
                    userFound = true;
                }
            }
            else
            {
                _appInfo.Users = new System.Collections.Generic.List<UserInfo>();
            }
            if (userFound) return;
            var newUser = new UserInfo { UserName = user.UserName, UserPassword = user.UserPassword };
            _appInfo.Users.Add(newUser);
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // While Caps Lock is toggled on, the warning tooltip is refreshed on each key release.
            if (Keyboard.GetKeyStates(Key.Capital) == KeyStates.Toggled)
            {
                InitToolTip();
            }
            // Return submits only when both fields are filled, so the empty-field alerts in
            // DoLogin are not raised from the keyboard.
            if (e.Key.Equals(Key.Return) && CheckFields())
            {
                DoLogin();
            }
        }

        private bool CheckFields()
        {
            return passwordBox.Password.Length > 0 && nameBox.Text.Length > 0;
        }

        private void PasswordBoxKeyDown(object sender, KeyEventArgs e)
        {
            InitToolTip();
        }

        /// <summary>
        /// Closing and reopening the tooltip places it under the password box again after the
        /// window moves.
        /// </summary>
        private void LoginWindowLocationChanged(object sender, EventArgs e)
        {
            if (passwordBox.ToolTip == null) return;
            ((ToolTip)passwordBox.ToolTip).IsOpen = false;
            ((ToolTip)passwordBox.ToolTip).IsOpen = true;
        }

        private void InitToolTip()
        {
            // The tooltip is created once and reused while Caps Lock is on. When Caps Lock is off,
            // it is closed and set to null, so LocationChanged and LostFocus skip it.
            if (Keyboard.GetKeyStates(Key.Capital) == KeyStates.Toggled)
            {
                if (passwordBox.ToolTip != null)
                {
                    ((ToolTip)passwordBox.ToolTip).IsOpen = false;
                    ((ToolTip)passwordBox.ToolTip).IsOpen = true;
                }
                else
                {
                    var toolTip = new ToolTip
                    {
                        Content = Locale.passwordBoxToolTip,
                        Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                        PlacementTarget = passwordBox
                    };

                    passwordBox.ToolTip = toolTip;
                    toolTip.IsOpen = true;
                }
            }
            else
            {
                if (passwordBox.ToolTip == null) return;
                ((ToolTip)passwordBox.ToolTip).IsOpen = false;
                passwordBox.ToolTip = null;
            }
        }

        private void PasswordBoxGotFocus(object sender, RoutedEventArgs e)
        {
            InitToolTip();
            // Selecting the saved password lets the first keystroke replace it.
            if (!string.IsNullOrEmpty(passwordBox.Password))
            {
                passwordBox.SelectAll();
            }
        }

        private void PasswordBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (passwordBox.ToolTip != null)
            {
                ((ToolTip)passwordBox.ToolTip).IsOpen = false;
            }
        }

        private void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link with the system's default handler; marking the event handled stops
            // the window from navigating itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void NameBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The added item is a user name string. Its saved password fills the box, and Default
            // moves to that user alone, so the constructor would preselect it next time.
            if (e.AddedItems.Count > 0)
            {
                UserInfo userFound = GetSelectedUser(e.AddedItems[0].ToString());
                if (userFound == null) return;
                passwordBox.Password = userFound.UserPassword;
                foreach (UserInfo user in _appInfo.Users) user.Default = user == userFound;
            }
        }

        /// <summary>
        /// Returns the last entry with exactly this name, or null when none matches.
        /// </summary>
        private UserInfo GetSelectedUser(string userName)
        {
            UserInfo userFound = null;

            foreach (UserInfo user in _appInfo.Users.Where(item => item.UserName.Equals(userName)))
            {
                userFound = user;
            }
            return userFound;
        }

        /// <summary>
        /// Activation re-enables the controls that DoLogin disabled and re-derives the auto sign-in
        /// box state.
        /// </summary>
        private void LoginWindowActivated(object sender, EventArgs e)
        {
            EnableControls(true);
            CheckCheckBox();
        }

        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled and the window is hidden at background priority instead, so the
            // same window can be shown again. Closing counts as a cancel.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new System.Windows.Threading.DispatcherOperationCallback(delegate
                {
                    User.Cancel = true;
                    Hide();
                    return null;
                }), null);
            e.Cancel = true;
        }

        private void RegisterButtonClick(object sender, RoutedEventArgs e)
        {
            // Both sign-up entry points open the same page in the default browser.
            Process.Start("http://signup.fotki.com");
        }

        private void RegisterLinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start("http://signup.fotki.com");
        }

        private void AutoSignCheckBoxClick(object sender, RoutedEventArgs e)
        {
            // Stored on AppInfo immediately, whether or not the login later succeeds.
            _appInfo.SignInAutomatically = autoSignCheckBox.IsChecked.GetValueOrDefault(false);
        }

        private void CheckBoxChecked(object sender, RoutedEventArgs e)
        {
            CheckCheckBox();
        }

        /// <summary>
        /// Auto sign-in is allowed only when both the name and the password are saved; otherwise it
        /// is also unchecked. Setting IsChecked from code does not raise Click, so
        /// AppInfo.SignInAutomatically keeps its value here.
        /// </summary>
        private void CheckCheckBox()
        {
            if (saveCheckBox.IsChecked.Value && savePassword.IsChecked.Value)
            {
                autoSignCheckBox.IsEnabled = true;
            }
            else
            {
                autoSignCheckBox.IsEnabled = false;
                autoSignCheckBox.IsChecked = false;
            }
        }
    }
}
