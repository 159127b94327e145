/*
 * Shows the About window with the executing assembly's build version and also logs that version.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace TaldeFen.ui
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About(Boolean debugEnabled)
        {
            InitializeComponent();
            Logger.Info("build:" + Assembly.GetExecutingAssembly().GetName().Version);
            // The version is appended to "build: ", followed by "debug" when debugEnabled is true
            // and an empty suffix otherwise.
            this.versionLabel.Content = "build: " + Assembly.GetExecutingAssembly().GetName().Version + " " + (debugEnabled ? "debug" : "");
        }

        private void Button1Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
