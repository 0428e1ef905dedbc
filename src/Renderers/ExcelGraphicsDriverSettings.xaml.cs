/*
 * Collects settings for an Excel output run: an output folder, a template workbook, a sheet name
 * and whether to create task sheets. The caller sets the four properties and shows the window. On
 * load, their non-empty values fill the controls, and the browse buttons write picked paths only
 * into the text boxes. OK copies every control back into the properties and sets DialogResult
 * true, while Cancel sets it false and leaves the properties as the caller set them.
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
    /// Interaction logic for ExcelGraphicsDriverSettings.xaml
    /// </summary>
    public partial class ExcelGraphicsDriverSettings : Window
    {
        public string OutputDirectory { get; set; }
        public string TemplateDocument { get; set; }
        public string SheetName { get; set; }
        public bool CreateTaskSheets { get; set; }

        public ExcelGraphicsDriverSettings()
        {
            InitializeComponent();
            // Owning the application's main window keeps this dialog above it while shown.
            this.Owner = System.Windows.Application.Current.MainWindow;
        }

        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog folderBrowseDlg = new FolderBrowserDialog())
            {
                // The folder picker starts at the OutputDirectory property, not at unsaved text
                // typed into the box.
                folderBrowseDlg.SelectedPath = this.OutputDirectory;

                if (folderBrowseDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.textBoxOutputDirectory.Text = folderBrowseDlg.SelectedPath;
                }
            }
        }

        private void buttonBrowseTemplate_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();
            openFileDlg.Reset();
            openFileDlg.Filter = "Excel Files (*.xls; *.xlsx)|*.xls;*.xlsx";
            openFileDlg.Multiselect = false;
            // Browsing starts in a Templates subfolder under the path from
            // Win32Helper.GetSPALocation.
            openFileDlg.InitialDirectory = Path.Combine(Win32Helper.GetSPALocation(), "Templates");

            Nullable<bool> result = openFileDlg.ShowDialog();

            // A cancelled or dismissed dialog gives false, leaving the current template path
            // unchanged.
            if (result == true && result.HasValue)
            {
                this.textBoxExcelTemplate.Text = openFileDlg.FileName;
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.OutputDirectory = this.textBoxOutputDirectory.Text;
            this.TemplateDocument = this.textBoxExcelTemplate.Text;
            this.SheetName = this.textBoxSheetName.Text;
            this.CreateTaskSheets = this.checkBoxCreateTaskSheets.IsChecked.Value;
            // Setting DialogResult closes the window and makes ShowDialog return true to the
            // caller.
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Null or empty properties leave the controls' XAML defaults in place, while the check
            // box below is always overwritten.
            if (!string.IsNullOrEmpty(this.TemplateDocument))
            {
                this.textBoxExcelTemplate.Text = TemplateDocument;
            }

            if (!string.IsNullOrEmpty(this.OutputDirectory))
            {
                this.textBoxOutputDirectory.Text = OutputDirectory;
            }

            if (!string.IsNullOrEmpty(this.SheetName))
            {
                this.textBoxSheetName.Text = SheetName;
            }

            this.checkBoxCreateTaskSheets.IsChecked = this.CreateTaskSheets;
        }
    }
} //end Renderers
