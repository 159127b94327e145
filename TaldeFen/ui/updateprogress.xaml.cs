using System.Windows;
using TaldeFen.utils;

namespace TaldeFen.ui
{
    /// <summary>
    /// Interaction logic for updateprogress.xaml
    /// </summary>
    public partial class UpdateProgress : Window
    {
        public UpdateProgress()
        {
            // The title is set once the XAML has given the window its Uid.
            InitializeComponent();
            Title = Utils.ResourceManager.GetString(Uid);
        }

        /// <summary>
        /// ProgressBar coerces values outside 0–100 into that range.
        /// </summary>
        public void Update(int progress)
        {
            progressBar1.Value = progress;
        }
    }
}
