/*
 * Completion window that reports how many files were uploaded, failed or already existed, and
 * links to the album when anything was uploaded. Its button hides the window and hands control
 * back to the status window through App.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TaldeFen.utils;

namespace TaldeFen.ui
{
    /// <summary>
    /// Interaction logic for finish.xaml
    /// </summary>
    public partial class Finish : Window
    {
        private readonly App _app;

        public Finish(App app, string albumUrl, int uploaded, int failed, int exist)
        {
            InitializeComponent();
            Utils.UpdateVisualComponents(this, panel);
            _app = app;

            var statisticsStr = "";

            // Each localized fragment is formatted right after it is appended, so its own {0} is
            // filled before the next fragment arrives: with uploaded 5 and failed 2, the uploaded
            // text gets 5, then ", " plus the failed text gets 2.
            statisticsStr += Locale.finishStatisticsUploaded;
            statisticsStr = string.Format(statisticsStr, uploaded);

            if (failed > 0)
            {
                statisticsStr += ", " + Locale.finishStatisticsFailed;
                statisticsStr = string.Format(statisticsStr, failed);
            }

            if (exist > 0)
            {
                statisticsStr += ", " + Locale.finishStatisticsExist;
                statisticsStr = string.Format(statisticsStr, exist);
            }

            statistics.Text = statisticsStr;

            if (albumUrl != null && uploaded > 0)
            {
                // Clearing first leaves the URL as the link's only visible text; albumUrl must be
                // absolute, or the Uri constructor throws.
                if (albumLink.Inlines.Count > 0)
                {
                    albumLink.Inlines.Clear();
                }
                albumLink.Inlines.Add(albumUrl);
                albumLink.NavigateUri = new Uri(albumUrl);
            }
        }

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            Hide();
            _app.ShowStatusWindow();
        }

        private void AlbumLinkRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the address with the system's default handler; marking the event handled keeps
            // the hyperlink from also navigating.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
