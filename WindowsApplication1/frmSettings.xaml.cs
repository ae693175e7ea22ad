using System;
using System.Windows;

namespace WindowsApplication1
{
    /// <summary>
    /// Interaction logic for frmSettings.xaml
    /// </summary>

    public partial class frmSettings : Window
    {
        /// <summary>
        /// Opens with the current Window1 settings. An empty field means the encoder's own
        /// default.
        /// </summary>
        public frmSettings(string fileCategory, string format)
        {
            InitializeComponent();
            btnOK.Click += new RoutedEventHandler(btnOK_Click);
            btnCancel.Click += new RoutedEventHandler(btnCancel_Click);

            this.Title = fileCategory + " Settings - " + format;
            txtVideoFrameRate.Text = Window1.strVideoFrameRate;
            txtFrameSize.Text = Window1.strFrameSize;
            txtVideoBitRate.Text = Window1.strVideoBitRate;
            txtAudioBitRate.Text = Window1.strAudioBitRate;
            chkDelTargetCancelFile.IsChecked = Window1.DelTargetCancelFile;
            chkDelSourceFile.IsChecked = Window1.DelSourceFile;
        }

        //OK button click event. The settings are written back to Window1

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Window1.strVideoFrameRate = txtVideoFrameRate.Text;
            Window1.strFrameSize = txtFrameSize.Text;
            Window1.strVideoBitRate = txtVideoBitRate.Text;
            Window1.strAudioBitRate = txtAudioBitRate.Text;
            Window1.DelTargetCancelFile = chkDelTargetCancelFile.IsChecked == true;
            Window1.DelSourceFile = chkDelSourceFile.IsChecked == true;
            this.Close();
        }

        //Cancel button click event. The settings are left as they were

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
