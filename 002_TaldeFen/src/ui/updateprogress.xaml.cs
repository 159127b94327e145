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
            // The title is set before the XAML loads.
            Title = Utils.ResourceManager.GetString(Uid);
            InitializeComponent();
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
