using System;
using System.Windows;

namespace WindowsApplication1
{
    /// <summary>
    /// The program's start: the evaluation dialog opens first, and it opens Window1 itself.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Set by frmEval after a valid registration key. Window1 reads it for the Help or
        /// Purchase caption and page.
        /// </summary>
        public static bool EvalStatus = false;

        /// <summary>
        /// A file path given on the command line is already in the list when Window1 opens.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
                Window1.quickfilepath = args[0];

            Application app = new Application();
            app.Run(new frmEval());
        }
    }
}
