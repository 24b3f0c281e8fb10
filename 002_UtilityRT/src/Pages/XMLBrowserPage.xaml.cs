/*
 * Lets the user browse the printer's file system from GlobalConst.BASE_PATH, listing folders and
 * only .xml files. refreshList fetches a listing through the shared printer, filters it, and
 * setTypeNames prefixes each entry with S:, F: or D:; the selection handler reads that first
 * character to go up a level, open a file or enter a folder. Opening a file reads it from the
 * printer, saves a copy in the user export folder, then shows it in a FileViewer. The currentPath
 * text box holds the location used to build every printer path.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using UtilityRTLib.Utils;
using UtilityRT.Utils;
using UtilityRT.Message;
using System.Collections.ObjectModel;

namespace UtilityRT.Pages
{
    /// <summary>
    /// Interaction logic for XMLBrowserPage.xaml
    /// </summary>
    public partial class XMLBrowserPage : Page
    {
        /// <summary>
        /// Bound once as ItemsSource in fillList; refreshList changes it in place and setTypeNames
        /// returns the same instance, so the list view keeps following it.
        /// </summary>
        private ObservableCollection<String> fsList = new ObservableCollection<String>();

        public XMLBrowserPage()
        {
            InitializeComponent();
            fillList();
            refreshList(GlobalConst.BASE_PATH);
        }

        private void fillList()
        {   
            listViewBrowser.ItemsSource = fsList;
        }

        private void Home_Click(object sender, RoutedEventArgs e)
        {
            refreshList(GlobalConst.BASE_PATH);
        }
        private void listViewFs_Selected(object sender, SelectionChangedEventArgs e)
        {
            String item;
            try
            {
                // SelectedItem is null after the selection is cleared (for example by
                // ClearSelection or fsList.Clear), so ToString throws and the handler simply
                // returns.
                item = (sender as ListView).SelectedItem.ToString();
            }
            catch (Exception)
            {
                return;
            }
            // S entries are "." and ".."; both go up one level, except at the base path where
            // nothing happens.
            if (item[0] == 'S')
            {
                String newPath = currentPath.Text.Trim();
                if (!newPath.Equals(GlobalConst.BASE_PATH))
                {
                    // Folder paths end with the two-character separator, so two cuts are needed:
                    // X\\D\\ becomes X\\D, then X.
                    for (int i = 0; i < 2; i++)
                    {
                        newPath = newPath.Substring(0, newPath.LastIndexOf("\\\\"));
                    }
                    refreshList(newPath);
                }
            }
            else if(item[0] == 'F'){
                // Removes the F: tag, and Trim drops the padding spaces setTypeNames added.
                String fileName = item.Replace("F:","").Trim();
                String fullName = currentPath.Text.Trim() + "\\\\" + fileName;
                AEResponse response = new AEResponse();
                response = GlobalConst.printer.performReadFile(fullName);
                if (response != null && response.xmlResponsePresent)
                {
                    FileViewer win = new FileViewer(response.xmlResponse, this);
                    // The copy is saved before the viewer opens, so it is written even if the
                    // viewer is never used.
                    saveFile(fileName, response.xmlResponse);
                    win.ShowDialog();
                }
                else
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Esportazione Fallita");
            }
            else if (item[0] == 'D')
            {

                String fileName = item.Replace("D:", "").Trim();
                // Folders get a trailing separator, which the up-level branch above relies on when
                // it cuts twice.
                String fullName = currentPath.Text.Trim() + "\\\\" + fileName + "\\\\";
                refreshList(fullName);
            }
        }

        public void ClearSelection()
        {
            listViewBrowser.SelectedItem = null;
        }

        private void saveFile(String fileName, String content)
        {
            try
            {
                // CreateDirectory does nothing if the folder exists; the local path uses a single
                // backslash, unlike printer paths.
                System.IO.Directory.CreateDirectory(GlobalConst.USER_EXPORT_FILES);
                File.WriteAllText(GlobalConst.USER_EXPORT_FILES + "\\" + fileName, content);
            }
            catch (Exception exc)
            {
                CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Esportazione Fallita", exc.Message, "");
            }
        }

        private void refreshList(String path)
        {
            AEResponse response = new AEResponse();
            response = GlobalConst.printer.PerformGetFileList(path);
            if (response != null && !response.errorPresent)
            {
                fsList.Clear();
                for (int i = 0; i < ((Object[])response.data).Length; i++)
                {
                    // An entry counts as a file when its fourth-from-last character is a dot:
                    // a.xml is kept, a.txt is dropped, and readme or .. (too short) is kept as a
                    // folder-like entry; the .xml check is case-sensitive.
                    if (((Object[])response.data)[i].ToString().Length > 3 && ((Object[])response.data)[i].ToString()[((Object[])response.data)[i].ToString().Length - 4] == '.')
                    {
                        if (((Object[])response.data)[i].ToString().EndsWith(".xml"))
                        {
                            fsList.Add(((Object[])response.data)[i].ToString());
                        }
                    }
                    else
                    {
                        fsList.Add(((Object[])response.data)[i].ToString());
                    }
                }
                // When no entries survive, the list stays empty and currentPath keeps the old
                // path.
                if (fsList.Count > 0)
                {
                    fsList = setTypeNames(fsList);
                    currentPath.Text = path;
                    DataContext = this;
                }
            }
            else
            {
                // The null-conditional access lets the error dialog open even when the printer
                // returned no response object.
                CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Errore stampante", response?.printerErrorMessage, response?.errorCode);
            }
        }

        private ObservableCollection<String> setTypeNames(ObservableCollection<String> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Equals(".") || list[i].Equals(".."))
                {
                    list[i] = "S:  " + list[i];
                }
                else if (list[i].Length > 3 && list[i][list[i].Length - 4] == '.')
                {
                    list[i] = "F:  " + list[i];
                }
                else
                {
                    list[i] = "D:  " + list[i];
                }
            }

            return list;
        }
    }
}
