/*
 * Drives the technician-intervention procedure on the printer: a start call opens it, and an end
 * call sends the intervention code, technician fiscal code, lab VAT number and notes together with
 * the takings. The flag proceduraActive records whether a procedure is open and, through
 * SetEnabledDisabledGraphicalObjects, decides which inputs and buttons are enabled. Button colours
 * are set separately at each transition. Whenever the page becomes visible the flag is re-read
 * from the printer status, so the page follows a procedure opened earlier. Starting runs
 * synchronously on the UI thread, while ending runs on a BackgroundWorker behind a wait dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.ComponentModel;
using System.Windows.Controls.Primitives;

using System.Windows.Threading;

using UtilityRT.Utils;
using UtilityRT.Message;
using UtilityRT.Log;
using System.Windows.Ink;
using UtilityRTLib.Utils;
using System.Net;

namespace UtilityRT.Pages
{    
    /// <summary>
    /// Logica di interazione per InterventoTecnicoPage.xaml
    /// </summary>
    public partial class InterventoTecnicoPage : Page
    {
        /// <summary>
        /// True while an intervention is open on the printer; the data fields and the stop button
        /// are usable only then, the start button only when false.
        /// </summary>
        private bool proceduraActive = false;

        public InterventoTecnicoPage()
        {
            InitializeComponent();
            SetEnabledDisabledGraphicalObjects();
        }

        private void visibleChange(Object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                // The procedure counts as open when the character at index 32 of the status
                // response is "1"; the response must be at least 33 characters long, since
                // Substring throws otherwise.
                if (GlobalConst.printer.performGetRTStatus(false).xmlResponse.Substring(32, 1).Equals("1"))
                {
                    proceduraActive = true;

                    SetEnabledDisabledGraphicalObjects();
                    // These repeat what SetEnabledDisabledGraphicalObjects just set; the colours
                    // are not handled by that method, so they are set here.
                    StartProcedureBtn.IsEnabled = false;                 
                    StopProcedureBtn.IsEnabled = true;

                    StartProcedureBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.customGrey));
                    StopProcedureBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.whiteColor));
                    
                }
                else
                {
                    proceduraActive = false;
                    SetEnabledDisabledGraphicalObjects();
                }
            }
        }

        /// <summary>
        /// Only IsEnabled is set here; callers that change the state update the button colours
        /// themselves.
        /// </summary>
        private void SetEnabledDisabledGraphicalObjects()
        {
            CodiceFiscaleTecnico.IsEnabled = proceduraActive;
            PivaLab.IsEnabled = proceduraActive;
            CodiceInterventoBtn.IsEnabled = proceduraActive;
            noteTB.IsEnabled = proceduraActive;
            StartProcedureBtn.IsEnabled = !proceduraActive;
            StopProcedureBtn.IsEnabled = proceduraActive;
        }

        private void CodiceIntervento_Click(object sender, MouseButtonEventArgs e)
        {
            SelectingInterventoTecnicoDialog ss = new SelectingInterventoTecnicoDialog(Window.GetWindow(this), this);
            ss.Show();
        }


        /// <summary>
        /// The flag flips before the printer call and is flipped back when the call returns errors.
        /// </summary>
        private void InizioProcedura_Click(object sender, RoutedEventArgs e)
        {
            // When a procedure is already open the click only re-applies the enabled states at the
            // end.
            if (!proceduraActive)
            {
                bool dayOpen = GlobalConst.printer.checkDayOpen();
                // Starting requires the fiscal day to be closed; with the day open an error is
                // shown and nothing changes.
                if (!dayOpen)
                {
                    proceduraActive = !proceduraActive;

                    StartProcedureBtn.IsEnabled = false;
                    StopProcedureBtn.IsEnabled = true;

                    StartProcedureBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.customGrey));
                    StopProcedureBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.whiteColor));
                    
                    AEResponse response = new AEResponse();
                    // Runs on the UI thread, so the page does not respond until the printer
                    // answers.
                    response = GlobalConst.printer.PerformStartInterventoTecnico();

                    if (response.containsErrors())
                    {
                        CustomMessage.Show(Window.GetWindow(this),
                            CustomMessage.ERROR, "Errore", "Errore Stampante", response.printerErrorMessage, response.errorCode);                        
                        // On failure the flag and colours return to the idle state, and the
                        // SetEnabledDisabledGraphicalObjects call at the end re-enables Start.
                        proceduraActive = !proceduraActive;
                        StartProcedureBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.whiteColor));
                        StopProcedureBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.customGrey));
                    }
                    else
                    {
                        Toast.Show(Window.GetWindow(this), "Inizio Intervento Tecnico eseguito con successo", 3000);
                    }
                }
                else
                {
                    CustomMessage.Show(Window.GetWindow(this),
                            CustomMessage.ERROR, "Errore", "Per l'invio dell'intervento tecnico è necessario chiudere la giornata.");
                }
            }
            SetEnabledDisabledGraphicalObjects();
        }

        private void FineProcedura_Click(object sender, RoutedEventArgs e)
        {
            // Records whether the background send was started; if so, the completion handler
            // applies the final enabled states, otherwise they are applied at the end of this
            // method.
            bool toSend = false;
            if (proceduraActive)
            {
                StartProcedureBtn.IsEnabled = true;
                StopProcedureBtn.IsEnabled = false;

                StartProcedureBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.whiteColor));
                StopProcedureBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.customGrey));
                

                String CFtecnico = CodiceFiscaleTecnico.Text.Trim();
                String PIvaLaboratorio = PivaLab.Text.Trim();
                String CodiceIntervtecnico2 = CodiceInterventoBtn.Text.Trim();
                // The notes are HTML-encoded before validation and sending; an empty note stays
                // empty, so the mandatory-notes check below still works.
                String note = WebUtility.HtmlEncode( noteTB.Text.Trim() );

                String CodiceIntervtecnico = "";
                // Only the text before the first dot is kept as the code, so "6. text" yields "6";
                // Split always returns at least one element, so an empty field gives an empty
                // code.
                String[] CodiceIntervtecnicoArr = CodiceIntervtecnico2.Split(new Char[] { '.' });
                if (CodiceIntervtecnicoArr != null && CodiceIntervtecnicoArr.Length > 0)
                {
                    CodiceIntervtecnico = CodiceIntervtecnicoArr[0].Trim();
                }

                // An empty code blocks the send, and code "6" (compared ignoring case) also needs
                // notes; in both cases proceduraActive stays true and the procedure remains open.
                if (CodiceIntervtecnico == "")
                {
                    CustomMessage.Show(Window.GetWindow(this),
                            CustomMessage.WARNING, "Attenzione", "Codice intervento tecnico obbligatorio");
                }
                else if (String.Compare(CodiceIntervtecnico, "6", StringComparison.OrdinalIgnoreCase) == 0 && note == "")
                {
                    CustomMessage.Show(Window.GetWindow(this),
                            CustomMessage.WARNING, "Attenzione", "Campo Note obbligatorio");
                }
                else
                {
                    toSend = true;
                    Window owner = Window.GetWindow(this);
                    WaitOperation wo = new WaitOperation();

                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (snd, ea) =>
                    {
                        AEResponse toRet = new AEResponse();                        
                        // Only the captured strings are used on the worker thread, never the
                        // controls.
                        toRet = toFineInterventoTecnico(CodiceIntervtecnico, CFtecnico, PIvaLaboratorio, note);                        
                        ea.Result = toRet;
                    };

                    backgroundWorker.RunWorkerCompleted += (snd, ea) =>
                    {
                        wo.CloseDialog();
                        wo.DisposeDialog();
                        this.Focus();
                        // An exception leaves proceduraActive unchanged, so the procedure stays
                        // open and the end can be retried.
                        if (ea.Error != null)
                        {
                            CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Intervento tecnico fallito", ea.Error.Message, "");
                            SetEnabledDisabledGraphicalObjects();
                            return;
                        }

                        AEResponse toRet = (ea.Result as AEResponse);
                        
                        if (toRet.containsErrors())
                        {
                            CustomMessage.Show(Window.GetWindow(this),
                                CustomMessage.ERROR, "Errore", "Intervento tecnico fallito", toRet.printerErrorMessage, toRet.errorCode);            
                        }
                        else
                        {
                            // Only a successful send closes the procedure; a printer error keeps
                            // it open for another attempt.
                            proceduraActive = !proceduraActive;
                            Toast.Show(Window.GetWindow(this), "Fine Intervento Tecnico(invio corrispettivi) eseguito con successo", 3000);
                        }
                        SetEnabledDisabledGraphicalObjects();
                    };
                    backgroundWorker.RunWorkerAsync();

                    wo.Show(owner);
                }
            }
            if(!toSend)
            {
                SetEnabledDisabledGraphicalObjects();
            }
        }
              
        private AEResponse toFineInterventoTecnico(string codiceIntervento, string codFiscaleTecnico, string partitaIvaLab, string note)
        {
            // Takes the first entry returned by getTechActivity, fills in the four values and
            // sends it with the takings through PerformCorrispettivi; an empty list would throw on
            // the index.
            AETechActivity techAct = AETechActivity.getTechActivity()[0];
            techAct.setCode(codiceIntervento);
            techAct.setCFTecnico(codFiscaleTecnico);
            techAct.setPIVALaboratorio(partitaIvaLab);
            techAct.setDescription(note);

            return GlobalConst.printer.PerformCorrispettivi(techAct);
        }
    }
}
