/*
 * Collects settings for a PowerPoint output run: an output folder and a template presentation. The
 * caller sets both properties and shows the window. On load, any non-empty value fills its text
 * box, and the browse buttons change only the text boxes. OK copies both boxes into the properties
 * and sets DialogResult true, while Cancel sets it false, so the properties change only through
 * OK.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;
using System.Windows.Forms;
using SPAInternal;
using System.IO;

namespace Renderers
{
    /// <summary>
    /// Interaction logic for PowerPointDriverSettings.xaml
    /// </summary>
    public partial class PowerPointDriverSettings : Window
    {

        public string OutputDirectory { get; set; }
        public string TemplateDocument { get; set; }

        public PowerPointDriverSettings()
        {
            InitializeComponent();
            // Owned by the main window so it stays above it while open.
            this.Owner = System.Windows.Application.Current.MainWindow;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A null or empty property keeps the text box's XAML default.
            if (!string.IsNullOrEmpty(this.TemplateDocument))
            {
                this.textBoxPowerPointTemplate.Text = TemplateDocument;
            }

            if (!string.IsNullOrEmpty(this.OutputDirectory))
            {
                this.textBoxOutputDirectory.Text = OutputDirectory;
            }
        }

        private void buttonBrowseTemplate_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();
            openFileDlg.Reset();
            openFileDlg.Filter = "PowerPoint Files (*.ppt; *.pptx)|*.ppt;*.pptx";
            // Browsing begins in the Templates subfolder of the path returned by
            // Win32Helper.GetSPALocation.
            openFileDlg.InitialDirectory = Path.Combine(Win32Helper.GetSPALocation(), "Templates");
            openFileDlg.Multiselect = false;

            Nullable<bool> result = openFileDlg.ShowDialog();
            // Only a confirmed selection (true) replaces the template path; false or null leaves
            // it.
            if (result == true && result.HasValue)
            {
                this.textBoxPowerPointTemplate.Text = openFileDlg.FileName;
            }
        }

        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog folderBrowseDlg = new FolderBrowserDialog())
            {
                // Seeded from the property, so text typed since loading is ignored as the start
                // folder.
                folderBrowseDlg.SelectedPath = this.OutputDirectory;

                if (folderBrowseDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.textBoxOutputDirectory.Text = folderBrowseDlg.SelectedPath;
                }
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.OutputDirectory = this.textBoxOutputDirectory.Text;
            this.TemplateDocument = this.textBoxPowerPointTemplate.Text;
            // Closes the dialog and makes ShowDialog return true.
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
} //end Renderers
