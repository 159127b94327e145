/*
 * Sends log4net messages to the console, to a log file that is rewritten on each run, and to this
 * window's log control. The constructor makes sure log4net is configured and hands Update to each
 * DelegateAppender in the repository. Other classes log through the static Info. Update stamps
 * each line with the time and marshals the on-screen append to the control's UI thread. Closing
 * the window is cancelled, and the App is asked to change its log menu instead.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using TaldeFen.utils;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace TaldeFen.ui
{
    /// <summary>
    /// Interaction logic for Logger.xaml
    /// </summary>
    public partial class Logger
    {
        /// <summary>
        /// Used only by WindowClosing to call back into the App.
        /// </summary>
        private readonly App _app;

        private static readonly StreamWriter _logFile;

        static Logger()
        {
            // One append-less writer is opened per process on first use of Logger, so each run
            // overwrites the previous log file. The SelroTec folder must already exist or
            // the type initializer fails.
            _logFile = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                        Path.DirectorySeparatorChar + "SelroTec" +
                                        Path.DirectorySeparatorChar + "IxviRia.log");
        }

        public Logger(App app)
        {
            _app = app;
            // Set on every construction, so each WriteLine in Update reaches the file at once
            // rather than waiting in a buffer.
            _logFile.AutoFlush = true;
            InitializeComponent();
            bool appenderAdded = false;
            log4net.ILog log = log4net.LogManager.GetLogger("SelroTec");
            if (!log.Logger.Repository.Configured)
            {
                // With no arguments, XmlConfigurator reads the log4net section of the
                // application's configuration file.
                log4net.Config.XmlConfigurator.Configure();
                Info("WARNING: log4net not automatically configured. Check AssemblyInfo.cs for - " +
                     "[assembly: log4net.Config.XmlConfigurator(Watch=true)]\r\n");
            }
            foreach (log4net.Appender.IAppender appender in log.Logger.Repository.GetAppenders())
            {
                // An exact type match, so subclasses of DelegateAppender are not hooked up.
                if (appender.GetType() != typeof(DelegateAppender))
                {
                    continue;
                }
                DelegateAppender delegateAppender = (DelegateAppender)appender;
                delegateAppender.LogTextMethod = Update;
                appenderAdded = true;
            }

            if (!appenderAdded)
            {
                Info("ERROR: Unable to add DelegateAppender to logging!\r\n");
            }
        }

        public void Update(string txt)
        {
            // Once the dispatcher starts shutting down, a message is dropped completely: it goes
            // to neither the console, the file nor the window.
            if (!log.Dispatcher.HasShutdownStarted)
            {
                Console.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss ") + txt);
                try
                {
                    _logFile.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss ") + txt);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception:" + ex.Message + "\n" + ex.StackTrace);
                    MessageBox.Show("Exception:" + ex.Message + "\n" + ex.StackTrace);
                }

                // Invoke is synchronous, so the logging thread waits until the UI thread has
                // appended the line at Background priority.
                log.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        log.Text += DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss ") + txt + "\n";
                        log.ScrollToEnd();
                    }));
            }
        }

        /// <summary>
        /// Static, so any class can log without holding a Logger. An exception thrown by log4net is
        /// shown in a message box instead of being rethrown.
        /// </summary>
        public static void Info(string message)
        {
            if (log4net.LogManager.GetLogger("SelroTec") != null)
            {
                try
                {
                    log4net.LogManager.GetLogger("SelroTec").Info(message);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message + "\n" + ex.StackTrace);
                }

            }
        }

        /// <summary>
        /// The close is cancelled so the window survives. ChangeLogMenu runs later, at Background
        /// priority.
        /// </summary>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(delegate
                {
                    _app.ChangeLogMenu();
                    return null;
                }), null);
            e.Cancel = true;
        }
    }
}
