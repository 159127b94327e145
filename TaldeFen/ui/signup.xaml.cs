/*
 * Sign-up window that sends the entered user name, password and email to the API. When the reply
 * carries two tagged parts, it builds a captcha from them and opens it in a separate window.
 * Closing is cancelled and turned into a hide, so the same window can be shown again.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MidatorApi.Net;
using TaldeFen.utils;

namespace TaldeFen.ui
{
    /// <summary>
    /// Interaction logic for signup.xaml
    /// </summary>
    public partial class Signup : Window
    {
        private App _app;
        private readonly API _api;

        public Signup(App app, API api)
        {
            _app = app;
            this._api = api;
            InitializeComponent();
            UpdateUI();
        }

        private void SignupButtonClick(object sender, RoutedEventArgs e)
        {
            string signupResult = _api.Signup(userName.Text, password1.Password, email.Text);
            Logger.Info("Signup result:" + signupResult);
            if (signupResult.Contains("part") && signupResult.Contains("part2"))
            {
                // Takes the text between <part> and </part>: for
                // "<part>ab</part><part2>cd</part2>", start 0+6=6 and length 8-0-6=2 give "ab".
                // "<part>" cannot match inside "<part2>", whose character after "part" is '2'.
                string part = signupResult.Substring(signupResult.IndexOf("<part>") + "<part>".Length,
                signupResult.IndexOf("</part>") - signupResult.IndexOf("<part>") - "<part>".Length);
                string part2 = signupResult.Substring(signupResult.IndexOf("<part2>") + "<part2>".Length,
                signupResult.IndexOf("</part2>") - signupResult.IndexOf("<part2>") - "<part2>".Length);

                var captchaWindow = new CaptchaWindow(this, Utils.CreateCaptcha(part, part2));
                captchaWindow.Show();
                captchaWindow.Activate();
            }
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // The hide is queued at Background priority so it runs after this Closing handler has
            // returned, while e.Cancel keeps the window alive.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (DispatcherOperationCallback)delegate
            {
                this.Hide();
                return null;
            }, null);
            e.Cancel = true;
        }
        public void UpdateUI()
        {
            Utils.UpdateVisualComponents(this, grid);
            this.Title = Utils.ResourceManager.GetString(this.Uid);
        }

        public void CaptchaConfirmed()
        {
        }
    }
}
