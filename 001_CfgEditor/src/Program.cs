using System;
using System.Globalization;
using System.Windows.Forms;

namespace CfgEditor
{
    /// <summary>
    /// Entry point of the Configuration Editor
    /// </summary>
    internal static class Program
    {
        private const string CommandLineParameter_Advanced = "/advanced";
        private const string CommandLineParameter_MergeConfig = "/mergeconfig";

        /// <summary>
        /// Languages the editor has definition files for (as in the XML file name patterns)
        /// </summary>
        private static readonly string[] Languages = { "zh-CHT", "zh-CHS", "ko", "ja", "it", "fr", "es", "en", "de" };

        /// <summary>
        /// Starts the editor. "/advanced" shows the advanced settings, "/mergeconfig" merges the
        /// definitions into the configuration and ends without showing a window.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            bool advanced = false;
            bool mergeConfig = false;
            foreach (string argument in args)
            {
                if (string.Compare(argument, CommandLineParameter_Advanced, true) == 0)
                    advanced = true;
                else if (string.Compare(argument, CommandLineParameter_MergeConfig, true) == 0)
                    mergeConfig = true;
            }

            // The form reads Resources.Culture at once: the UI culture, or the first parent of it
            // that is one of the editor's languages, else English.
            CultureInfo culture = CultureInfo.CurrentUICulture;
            while (culture.Name.Length > 0 && Array.IndexOf(Languages, culture.Name) < 0)
                culture = culture.Parent;
            Resources.Culture = culture.Name.Length > 0 ? culture : new CultureInfo("en");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
#pragma warning disable 612, 618
            ConfigEditor editor = new ConfigEditor(advanced, mergeConfig);
#pragma warning restore 612, 618
            // In merge mode the constructor does the work and builds no window; a constructor that
            // failed has closed the form.
            if (!mergeConfig && !editor.IsDisposed)
                Application.Run(editor);
        }
    }
}
