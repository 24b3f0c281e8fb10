/*
 * Runs three printer export operations, each on a BackgroundWorker so the window stays responsive
 * while a WaitOperation dialog is shown. Every handler follows the same sequence: it starts the
 * worker and shows the wait dialog, then the completion handler closes and disposes that dialog,
 * refocuses the page and reports the AEResponse through CustomMessage or Toast. The two XML
 * exports also delete the previous file of the same name in USER_EXPORT_FILES, show the returned
 * XML in a FileViewer and write it to disk through saveFile. The detail export first converts the
 * two date text boxes into the short form passed to the printer.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using UtilityRT.Utils;
using UtilityRT.Message;

// Librerie esportazione xml file
using System.IO;
using UtilityRTLib.Eventi;
using System.Globalization;
using UtilityRTLib.Enum;
using System;

namespace UtilityRT.Pages
{
    /// <summary>
    /// Logica di interazione per EsportaXML.xaml
    /// </summary>
    public partial class EsportaXML : Page
    {
        public EsportaXML()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Exports the failed transmissions. Unlike the two XML exports, it writes no file and only
        /// reports success or the printer error.
        /// </summary>
        private void EsportaChiusureNonInviate_Click(object sender, RoutedEventArgs e)
        {
            Window parentWindow = Window.GetWindow(this);

            WaitOperation waitOperation = new WaitOperation();
            BackgroundWorker waitWorker = new BackgroundWorker();
            // Runs on a thread-pool thread, so it does not touch UI elements; the response goes
            // back to the UI thread through ea.Result.
            waitWorker.DoWork += (snd, ea) =>
            {
                UtilityRTLib.Utils.AEResponse response = new UtilityRTLib.Utils.AEResponse();
                response = Utils.GlobalConst.printer.performExportZFailAsync();
                ea.Result = response;
            };
            // Raised on the UI thread after DoWork returns, which is why it can close the dialog
            // and show messages directly.
            waitWorker.RunWorkerCompleted += (snd, ea) =>
            {
                waitOperation.CloseDialog();
                waitOperation.DisposeDialog();
                //Qui ho finito
                this.Focus();//Per scatenare evento LostFocus sul textbox
                UtilityRTLib.Utils.AEResponse resp = ea.Result as UtilityRTLib.Utils.AEResponse;
                if (resp.containsErrors())
                {
                    CustomMessage.Show(Window.GetWindow(this),
                                       CustomMessage.ERROR,
                                       "Errore",
                                       "Esportazione Fallita",
                                       resp.printerErrorMessage,
                                       resp.errorCode);

                    return;
                }
                Toast.Show(Window.GetWindow(this), "Esportazione Trasmissioni Fallite Corrispettivi eseguito con successo", 3000);
            };
            // The worker is started before the wait dialog is shown, and only the completion
            // handler closes that dialog.
            waitWorker.RunWorkerAsync();
            waitOperation.Show(parentWindow);
        }

        /// <summary>
        /// Both fields must hold dates as dd/MM/yyyy. They are reformatted to ddMMyy, two digits
        /// each for day, month and year with no separators, before being sent to the printer.
        /// </summary>
        private void ExportXmlDettaglio_Click(object sender, RoutedEventArgs e)
        {
            string startDate = dateStart.Text.Trim();
            string endDate = dateEnd.Text.Trim();

            string prnStartDate;
            string prnStopDate;
            try
            {
                // With InvariantCulture the slash is matched literally, and day and month need two
                // digits, so unpadded values or other separators throw and fall into the catch.
                DateTime dt_dateStart = DateTime.ParseExact(startDate, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                DateTime dt_dateEnd = DateTime.ParseExact(endDate, "dd/MM/yyyy", CultureInfo.InvariantCulture);

                prnStartDate = dt_dateStart.ToString("ddMMyy");
                prnStopDate = dt_dateEnd.ToString("ddMMyy");
            } 
            catch (Exception ex)
            {
                // Empty strings mark the failure, and the check below turns it into a warning, so
                // the printer is never called with a range that did not parse.
                prnStartDate = "";
                prnStopDate = "";
            }

            if (String.IsNullOrEmpty(prnStartDate) || String.IsNullOrEmpty(prnStopDate))
            {
                CustomMessage.Show(Window.GetWindow(this),
                                   CustomMessage.WARNING,
                                   "Attenzione",
                                   "Dati in input non validi");
                return;
            }

            Window parentWindow = Window.GetWindow(this);

            WaitOperation waitOperation = new WaitOperation();
            BackgroundWorker waitWorker = new BackgroundWorker();
            waitWorker.DoWork += (snd, ea) =>
            {
                UtilityRTLib.Utils.AEResponse resp = new UtilityRTLib.Utils.AEResponse();
                // The captured date strings are read on the worker thread; they are assigned
                // before the worker starts and are not changed afterwards.
                resp = Utils.GlobalConst.printer.PerformKeExportXML_EJ(prnStartDate, prnStopDate);
                ea.Result = resp;
            };
            waitWorker.RunWorkerCompleted += (snd, ea) =>
            {
                // Operazione terminata
                waitOperation.CloseDialog();
                waitOperation.DisposeDialog();
                this.Focus();//Per scatenare evento LostFocus sul textbox
                //Qui ho finito
                UtilityRTLib.Utils.AEResponse response = ea.Result as UtilityRTLib.Utils.AEResponse;

                string file_path = Utils.GlobalConst.FILENAME_XML_EJ;
                // The old file is removed before the result is inspected, so a failed export
                // leaves no file from an earlier run in the export folder.
                deleteFile(file_path);

                // response is null when Result is not an AEResponse; the null-conditional accesses
                // in the else branch still let the error dialog open in that case.
                if (response != null && response.xmlResponsePresent)
                {
                    FileViewer viewer = new FileViewer(response.xmlResponse, null);
                    viewer.Show();

                    // The viewer gets the XML before it is written to disk. The success toast
                    // appears only if the file was saved.
                    if (saveFile(file_path, response.xmlResponse))
                        Toast.Show(Window.GetWindow(this), "Esportazione completata", 3000);
                    else
                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Errore salvataggio file");
                }
                else
                {
                    CustomMessage.Show(Window.GetWindow(this),
                                       CustomMessage.ERROR,
                                       "Errore",
                                       "Errore esportazione file",
                                       response?.printerErrorMessage,
                                       response?.errorCode);
                }

            };
            waitWorker.RunWorkerAsync();
            waitOperation.Show(parentWindow);
        }

        /// <summary>
        /// Summary export: the same flow as the detail export, but it needs no input and writes to
        /// FILENAME_XML_MF.
        /// </summary>
        private void ExportXmlRiepilogo_Click(object sender, RoutedEventArgs e)
        {
            Window parentWindow = Window.GetWindow(this);

            WaitOperation waitOperation = new WaitOperation();
            BackgroundWorker waitWorker = new BackgroundWorker();
            waitWorker.DoWork += (snd, ea) =>
            {
                UtilityRTLib.Utils.AEResponse resp = Utils.GlobalConst.printer.PerformKeExportXML_MF();
                ea.Result = resp;
            };
            waitWorker.RunWorkerCompleted += (snd, ea) =>
            {
                // Operazione terminata
                waitOperation.CloseDialog();
                waitOperation.DisposeDialog();
                this.Focus();//Per scatenare evento LostFocus sul textbox
                //Qui ho finito
                UtilityRTLib.Utils.AEResponse response = ea.Result as UtilityRTLib.Utils.AEResponse;

                string file_path = Utils.GlobalConst.FILENAME_XML_MF;
                deleteFile(file_path);

                if (response != null && response.xmlResponsePresent)
                {
                    FileViewer viewer = new FileViewer(response.xmlResponse, null);
                    viewer.Show();

                    // As in the detail export, the viewer already shows the XML even when saving
                    // then fails.
                    if (saveFile(file_path, response.xmlResponse))
                        Toast.Show(Window.GetWindow(this), "Esportazione completata", 3000);
                    else
                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Errore salvataggio file");
                }
                else
                {
                    CustomMessage.Show(Window.GetWindow(this), 
                                       CustomMessage.ERROR, 
                                       "Errore", 
                                       "Errore esportazione file", 
                                       response?.printerErrorMessage, 
                                       response?.errorCode);
                }

            };
            waitWorker.RunWorkerAsync();
            waitOperation.Show(parentWindow);
        }

        /// <summary>
        /// Creates the export folder if it does not exist, then overwrites any file with the same
        /// name. Returns false when the write fails.
        /// </summary>
        private bool saveFile(string fileName, string content)
        {
            try
            {
                Directory.CreateDirectory(GlobalConst.USER_EXPORT_FILES);
                // fileName is appended after a backslash, so it is expected to be a name relative
                // to USER_EXPORT_FILES.
                File.WriteAllText(GlobalConst.USER_EXPORT_FILES + "\\" + fileName, content);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from creating the folder or writing the file turns into false, and
                // the caller then shows a save error instead of the success toast.
                return false;
            }
        }

        /// <summary>
        /// Removes a previous export of the same name from USER_EXPORT_FILES. Any failure, such as
        /// a locked file, is swallowed so the export flow continues.
        /// </summary>
        private void deleteFile(string fileName)
        {
            try
            {
                string file = GlobalConst.USER_EXPORT_FILES + "\\" + fileName;

                // File.Exists returns false for missing or inaccessible paths, and Delete is
                // attempted only when it reports true.
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            catch (Exception e)
            {
                // Do Nothing
            }
        }

    }
}
