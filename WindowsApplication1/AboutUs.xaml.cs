using System;
using System.Reflection;
using System.Windows;

namespace WindowsApplication1
{
    /// <summary>
    /// Interaction logic for AboutUs.xaml
    /// </summary>

    public partial class AboutUs : Window
    {
        /// <summary>
        /// Shows the program's name and version, read from its assembly.
        /// </summary>
        public AboutUs()
        {
            InitializeComponent();
            btnClose.Click += new RoutedEventHandler(btnClose_Click);

            AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            lblName.Content = name.Name;
            lblVersion.Content = "Version " + name.Version;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
