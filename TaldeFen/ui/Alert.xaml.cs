/*
 * Shows text in a modal window and returns 1 if the OK button closed it, otherwise -1.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace TaldeFen.ui
{
    /// <summary>
    ///     Логика взаимодействия для Alert.xaml
    /// </summary>
    public partial class Alert : Window {
        int returnValue;
        const int IDOK = 1;
        const int IDCANCEL = -1;


        public Alert() {
            InitializeComponent();
        }

        public int DoModal(string text)
        {
            textBlock1.Text = text;
            // Reset before each showing, so closing the window any other way returns -1.
            returnValue = IDCANCEL;
            ShowDialog();
            return returnValue;
        }

        void OkButtonClick(object sender, RoutedEventArgs e) {
            // Set before Close so DoModal sees it once ShowDialog returns.
            returnValue = IDOK;
            Close();
        }
    }

}
