/*
 * Runs file-system and fiscal-memory operations on a printer by sending text commands through the
 * PrinterApi given to the constructor, and treats a null reply or one containing "ERR" as failure.
 * Commands take a prefix, a zero-padded length and a payload, and bulk data moves in fixed chunks
 * of 120 characters, 64 bytes, 60 bytes or 1024 bytes. Read loops append each reply minus its
 * first 3 characters until an error reply arrives. FMReadBuffer and FMWriteBuffer wrap the raw
 * fiscal-memory routines with a 4-byte little-endian length header. FSysReadFileZAsXML turns the
 * text from FSysReadFileZ into XML fragments and stores the version it reads in the static
 * GlobalLibConst.versioneCorr. Most methods catch exceptions and report failure through their
 * return value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using UtilityRTLib.ResponseApi;

namespace UtilityRTLib.Utils
{
    [Obfuscation(Feature = "preserve-identity")]
    public class FSysPrinterUtils
    {
        private APIBaseResponse response;
        /// <summary>
        /// Holds the reply of the latest command for the methods that use this field. Each of them
        /// first resets it to a new APIReadResponse, so calls on one instance overwrite one
        /// another's reply.
        /// </summary>
        private APIReadResponse responseRead; //risposta del comando
        /// <summary>
        /// Connection that every command goes through. It is assigned once in the constructor and
        /// never replaced.
        /// </summary>
        private PrinterApi printer;
        /// <summary>
        /// When true, FMReadBuffer clears bytes 2 and 3 of a length header it reads, and
        /// FMWriteBuffer writes 0xFF into them, so only the low 16 bits of a length count. It is
        /// private, static and starts false, and nothing in this class assigns it, so both methods
        /// take the plain path.
        /// </summary>
        private static bool USE_WORKAROUND_BUG_LENGTH_ZERO = false;
        #region COSTRUTTORE
        /// <summary>
        /// Keeps the printer connection for all later calls. No null check is made, so a null
        /// printer only shows up when the first command is sent.
        /// </summary>
        public FSysPrinterUtils(PrinterApi printer)
        {
            this.printer = printer;
        }
        #endregion
        #region RDXXX - Metodi del File System

        /// <summary>
        /// Lists directory entries with a find-first, find-next, find-close sequence and returns
        /// the names in the order the printer gives them. Each successful reply contributes its
        /// text from index 3 on, and the first error or null reply ends the walk. An exception
        /// stops the walk and returns the names gathered so far. A null path throws before the try
        /// block and reaches the caller.
        /// </summary>
        public List<string> FSysGetFileList(String path)
        {
            List<string> listNameFiles = new List<string>();
            bool continue_while = false;
            String sCommand = "";
            int lengthPath;
            APIReadResponse apiReadResponse = new APIReadResponse();

            lengthPath = path.Length;


            try
            {
                // Example: path "/x/y" (4 characters) yields CMD_WRAPPER_FINDFIRSTFILE +
                // "004/x/y". The {1:000} format pads to three digits and would write four digits
                // for lengths above 999.
                sCommand = String.Format("{0}{1:000}{2}", CommandList.CMD_WRAPPER_FINDFIRSTFILE, lengthPath, path);
                apiReadResponse = printer.sendCommandAndResponse(sCommand);
                // An error here means there is no first entry, so the loop below is skipped. A
                // reply of 3 characters or fewer starts the walk without adding a name.
                if (apiReadResponse != null && !apiReadResponse.printerResponse.Contains("ERR"))
                {
                    continue_while = true;
                    if (apiReadResponse.printerResponse.Length > 3)
                    {
                        listNameFiles.Add(apiReadResponse.printerResponse.Substring(3));
                    }
                }

                // Runs until find-next answers with null or an "ERR" reply. There is no iteration
                // cap, so the loop only ends when the printer signals the end this way.
                while (continue_while)
                {
                    sCommand = CommandList.CMD_WRAPPER_FINDNEXTFILE;
                    apiReadResponse = printer.sendCommandAndResponse(sCommand);

                    if (apiReadResponse != null && !apiReadResponse.printerResponse.Contains("ERR"))
                    {
                        // A reply shorter than 3 characters makes Substring throw. The catch then
                        // returns the names so far, and find-close is not sent.
                        listNameFiles.Add(apiReadResponse.printerResponse.Substring(3));

                    }
                    else
                    {
                        continue_while = false;
                    }
                }
                // Find-close is sent once the walk ends, whether or not find-first succeeded. Its
                // reply is not checked.
                sCommand = CommandList.CMD_WRAPPER_FINDCLOSE;
                apiReadResponse = printer.sendCommandAndResponse(sCommand);
            }
            catch (Exception)
            {

            }
            return listNameFiles;
        }

        /// <summary>
        /// Deletes one file by sending CMD_WRAPPER_FILEREMOVE + 3-digit name length + name. It
        /// returns true only when the reply text exists and has no "ERR". A null reply object or a
        /// null fileName raises inside the try and yields false.
        /// </summary>
        public bool FSysDeleteFile(string fileName)
        {
            Boolean result = false;
            String sCommand = "";
            responseRead = new APIReadResponse();

            try
            {

                sCommand = String.Format("{0}{1:000}{2}", CommandList.CMD_WRAPPER_FILEREMOVE, fileName.Length, fileName);
                responseRead = printer.sendCommandAndResponse(sCommand);
                if (responseRead.printerResponse != null)
                {
                    if (!responseRead.printerResponse.Contains("ERR"))
                    {
                        result = true;
                    }
                }
            }
            catch (Exception)
            {

            }

            return result;
        }

        /// <summary>
        /// Creates six fixed directories in the order of the switch cases and returns true only if
        /// every one is created. It stops at the first failure, so later directories are not
        /// attempted. It has no try block, so exceptions from the printer call reach the caller.
        /// </summary>
        public bool FSysInitDirs()
        {
            bool result = true;
            APIReadResponse apiReadResponse = new APIReadResponse();

            for (int countDirs = 0; countDirs < 6; countDirs++)
            {
                bool localResult = false;
                String dirName = "";
                int lengthDir = 0;

                // Index-to-directory mapping: 0 and 1 are the SSL_DIR_SENT_CERT pair (OK, FAIL),
                // and 2 to 5 are the SSL_DIR_SENT_CORR set (OK, FAIL, NORESP, EXPORT). Reordering
                // the cases changes the creation order and which directories are skipped after a
                // failure.
                switch (countDirs)
                {
                    case 0:
                        dirName = GlobalLibConst.SSL_DIR_SENT_CERT_OK;
                        break;
                    case 1:
                        dirName = GlobalLibConst.SSL_DIR_SENT_CERT_FAIL;
                        break;
                    case 2:
                        dirName = GlobalLibConst.SSL_DIR_SENT_CORR_OK;
                        break;
                    case 3:
                        dirName = GlobalLibConst.SSL_DIR_SENT_CORR_FAIL;
                        break;
                    case 4:
                        dirName = GlobalLibConst.SSL_DIR_SENT_CORR_NORESP;
                        break;
                    case 5:
                        dirName = GlobalLibConst.SSL_DIR_SENT_CORR_EXPORT;
                        break;
                }
                lengthDir = dirName.Length;

                // Same layout as FSysCreateDir: CMD_CREATE_DIR + 3-digit length + name. For
                // example, a 9-character name gives "009" before the name.
                String sCommand = String.Format("{0}{1:000}{2}", CommandList.CMD_CREATE_DIR, lengthDir, dirName);

                apiReadResponse = printer.sendCommandAndResponse(sCommand);

                if (!apiReadResponse.printerResponse.Contains("ERR"))
                {
                    localResult = true;
                }

                // result can only go from true to false. Together with the break below, it ends up
                // equal to localResult of the last directory tried.
                result &= localResult;

                // Example: if index 2 is rejected, indexes 0 and 1 exist, result is false, and
                // indexes 3 to 5 are never sent.
                if (!localResult)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the Z file through FSysReadFileZ, parses it with INIFile and walks its sections in
        /// the order INIFile lists them, building XML fragments. The result has seven entries in a
        /// fixed order: Simulazione, Mododemo, Trasmissione, PeriodoInattivo, DataOraRilevazione,
        /// the DatiRT block and InterventoTecnico. An entry whose section is absent stays "". When
        /// the file text is null or empty, the list is empty rather than seven blanks.
        /// Version-dependent output follows GlobalLibConst.versioneCorr, which GENERALI sets and
        /// which persists between calls.
        /// </summary>
        public List<string> FSysReadFileZAsXML()
        {
            List<string> listDataInXml = new List<string>();


            // The numbered strAux variables are scratch slots reused by every section, and their
            // meaning changes per branch. For example, strAux4 is RESI in the IVA_xx sections but
            // IMPORTOPARZIALE in the NATURA_xx sections.
            string strAux1, strAux2, strAux3, strAux4, strAux5, strAux6, strAux7, strAux8, strAux9, strAux10, strAux11;
            // Set only by GENERALI when versioneCorr is not 6, and read by INTERVENTO_TECNICO as
            // DataOra. If it is still null at that point, string.Format writes an empty DataOra
            // element.
            String dataRilevazione = null;
            //dati da estrarre dalla FISCALE
            string strAux = FSysReadFileZ();
            // Starts true and turns false in any IVA_01 to IVA_05, NATURA_01 to NATURA_05 or
            // VENTILAZIONE_IVA section with a nonzero total. Only NATURA_06 reads it, and since
            // sections are handled in list order, it reflects only the sections listed before
            // NATURA_06.
            bool allTotalsZero = true;

            // These fragments stay "" unless their section appears, and they go into the result
            // list as they stand.
            String corrSimulationXml = "";
            String corrModoDemoXml = "";
            String trasmissioneXml = "";
            String periodoInattivoXml = "";
            String dataOraRilevazione = "";
            String interventoTecnicoXml = "";

            var strBuilderDatiRT = new System.Text.StringBuilder();
            // DatiRT is opened here so that every Riepilogo and Totali element appended by the
            // loop lands inside it. It is closed after the loop.
            strBuilderDatiRT.Append("<DatiRT>");

            // Null or empty file text returns an empty list, so callers must check Count before
            // indexing the seven positions.
            if (strAux == null || strAux == "")
            {
                return listDataInXml;
            }

            INIFile fileZ = new INIFile(strAux);

            // The order returned here decides both the element order inside DatiRT and what
            // allTotalsZero holds when NATURA_06 is reached.
            List<string> lnames = fileZ.getAllSectionNames();

            for (int idxSection = 0; idxSection < fileZ.getLengthSectionNames(); idxSection++)
            {
                String currentSection = lnames[idxSection];
                // Sections listed after GENERALI use the version it sets. Any listed before it use
                // whatever versioneCorr already held, possibly from an earlier call.
                if (currentSection.Equals("GENERALI"))
                {
                    string sectionName = "GENERALI";
                    strAux1 = fileZ.getStrProperty(sectionName, "ZNUM");

                    string strVersioneCorr = fileZ.getStrProperty(sectionName, "VERSIONE");
                    // VERSIONE is parsed with Int32.Parse with no catch here, so a non-numeric
                    // value throws out of this method. An empty value leaves the shared version
                    // unchanged.
                    if (strVersioneCorr != "")
                        GlobalLibConst.versioneCorr = Int32.Parse(strVersioneCorr);
                    // Both branches build the same Trasmissione, DataOraRilevazione, Simulazione
                    // and Mododemo fragments. Only the non-6 branch records dataRilevazione for
                    // InterventoTecnico.
                    if (GlobalLibConst.versioneCorr == 6)
                    {
                        // Progressivo is normalised through an int round trip, so ZNUM "0042"
                        // becomes "42". A value such as "A12", or a number too large for int,
                        // fails to parse and is kept as written.
                        string progress = strAux1;
                        try
                        {
                            int tmp_2 = Int32.Parse(progress);
                            progress = tmp_2.ToString();
                        }
                        catch (Exception)
                        {
                            progress = strAux1;
                        }


                        // Formato is always COR10, whatever the version.
                        trasmissioneXml = "<Trasmissione>" + "<Progressivo>" + progress + "</Progressivo>"
                                   + "<Formato>COR10</Formato>"
                                 + "</Trasmissione>";

                        strAux2 = fileZ.getStrProperty(sectionName, "DATA");

                        // DATA is inserted as text, with no reformatting.
                        dataOraRilevazione = "<DataOraRilevazione>" + strAux2 + "</DataOraRilevazione>";

                        strAux3 = fileZ.getStrProperty(sectionName, "SIMULAZIONE");

                        corrSimulationXml = "<Simulazione>" + strAux3 + "</Simulazione>";

                        strAux4 = fileZ.getStrProperty(sectionName, "MODODEMO");

                        corrModoDemoXml = "<Mododemo>" + strAux4 + "</Mododemo>";

                        strAux5 = fileZ.getStrProperty(sectionName, "VENTILAZIONE_IVA");
                    }
                    else
                    {
                        string progress = strAux1;
                        try
                        {
                            int tmp_2 = Int32.Parse(progress);
                            progress = tmp_2.ToString();
                        }
                        catch (Exception)
                        {
                            progress = strAux1;
                        }
                        trasmissioneXml = "<Trasmissione>" + "<Progressivo>" + progress + "</Progressivo>"
                                   + "<Formato>COR10</Formato>"
                                 + "</Trasmissione>";

                        strAux2 = fileZ.getStrProperty(sectionName, "DATA");
                        // Saved for the InterventoTecnico DataOra element built later in this same
                        // call.
                        dataRilevazione = strAux2;

                        dataOraRilevazione = "<DataOraRilevazione>" + strAux2 + "</DataOraRilevazione>";

                        strAux3 = fileZ.getStrProperty(sectionName, "SIMULAZIONE");

                        corrSimulationXml = "<Simulazione>" + strAux3 + "</Simulazione>";

                        strAux4 = fileZ.getStrProperty(sectionName, "MODODEMO");

                        corrModoDemoXml = "<Mododemo>" + strAux4 + "</Mododemo>";
                    }

                }
                else if (currentSection.Equals("INATTIVITA"))
                {
                    // PeriodoInattivo is produced only when both DATAINIZIO and DATAFINE are
                    // non-empty. One missing date drops the whole element.
                    string sectionName = "INATTIVITA";
                    strAux1 = fileZ.getStrProperty(sectionName, "DATAINIZIO");
                    strAux2 = fileZ.getStrProperty(sectionName, "DATAFINE");

                    if (strAux1 != null && strAux1 != "" && strAux2 != null && strAux2 != "")
                    {
                        periodoInattivoXml = "<PeriodoInattivo>" + "<Dal>" + strAux1 + "</Dal>"
                                   + "<Al>" + strAux2 + "</Al>" + "</PeriodoInattivo>";
                    }
                }
                else if (currentSection.Equals("IVA"))
                {
                    // In version 6 this section always yields one VentilazioneIVA summary with its
                    // three totals, even when they are all "0.00", and it leaves allTotalsZero
                    // unchanged. Other versions ignore it.
                    if (GlobalLibConst.versioneCorr == 6)
                    {
                        string sectionName = "IVA";
                        strAux1 = fileZ.getStrProperty(sectionName, "AMMONTARE");
                        strAux2 = fileZ.getStrProperty(sectionName, "RESI");
                        strAux3 = fileZ.getStrProperty(sectionName, "ANNULLI");
                        strBuilderDatiRT.Append("<Riepilogo>" + "<VentilazioneIVA>" + "SI" + "</VentilazioneIVA>" + "<Ammontare>" + strAux1 + "</Ammontare>" + "<TotaleAmmontareResi>" + strAux2 + "</TotaleAmmontareResi>" + "<TotaleAmmontareAnnulli>" + strAux3 + "</TotaleAmmontareAnnulli>" + "</Riepilogo>");
                            
                        
                    }
                }
                else if (currentSection.Equals("IVA_01"))
                {
                    // Per-rate summary: a Riepilogo opens when any of AMMONTARE, RESI or ANNULLI
                    // differs from the exact text "0.00". This is a string comparison, so "0",
                    // "0,00" or "0.000" count as nonzero. Example: AMMONTARE "10.00" with RESI and
                    // ANNULLI "0.00" gives Riepilogo, an IVA element with AliquotaIVA and Imposta,
                    // Ammontare 10.00, then the closing tag, with no Resi or Annulli elements.
                    string sectionName = "IVA_01";
                    strAux1 = fileZ.getStrProperty(sectionName, "ALIQUOTA");
                    strAux2 = fileZ.getStrProperty(sectionName, "IMPOSTA");
                    strAux3 = fileZ.getStrProperty(sectionName, "AMMONTARE");
                    strAux4 = fileZ.getStrProperty(sectionName, "RESI");
                    strAux5 = fileZ.getStrProperty(sectionName, "ANNULLI");
                    if (!strAux3.Equals("0.00") || !strAux4.Equals("0.00") || !strAux5.Equals("0.00"))
                    {
                        allTotalsZero = false;

                        strBuilderDatiRT.Append("<Riepilogo>" + "<IVA>" + "<AliquotaIVA>" + strAux1 + "</AliquotaIVA>" + "<Imposta>" + strAux2 + "</Imposta>" + "</IVA>" + "<Ammontare>" + strAux3 + "</Ammontare>");

                        // Version 7 adds ImportoParziale right after Ammontare, and writes it even
                        // when it is "0.00".
                        if (GlobalLibConst.versioneCorr == 7)
                        {
                            strAux6 = fileZ.getStrProperty(sectionName, "IMPORTOPARZIALE");
                            strBuilderDatiRT.Append("<ImportoParziale>" + strAux6 + "</ImportoParziale>");
                        }
                    }
                    // Resi and Annulli are each written only when nonzero. A nonzero value already
                    // passed the opening test, so these elements always fall inside an open
                    // Riepilogo.
                    if (!strAux4.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareResi>" + strAux4 + "</TotaleAmmontareResi>");
                    }
                    if (!strAux5.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareAnnulli>" + strAux5 + "</TotaleAmmontareAnnulli>");
                    }
                    // Version 7 appends six more totals, each skipped when it is exactly "0.00".
                    // The order BeniInSospeso, NonRiscossoServizi, NonRiscossoFatture,
                    // TotaleDaFattureRT, NonRiscossoDCRaSSN, NonRiscossoOmaggio fixes their
                    // element order.
                    if (GlobalLibConst.versioneCorr == 7)
                    {
                        strAux7 = fileZ.getStrProperty(sectionName, "BENINSOSPESO");
                        strAux8 = fileZ.getStrProperty(sectionName, "NONRISCOSSOSERVIZI");
                        strAux9 = fileZ.getStrProperty(sectionName, "NONRISCOSSOFATTURE");
                        strAux10 = fileZ.getStrProperty(sectionName, "TOTALEDAFATTURERT");
                        strAux11 = fileZ.getStrProperty(sectionName, "NONRISCOSSODCRASSN");
                        string strAux12 = fileZ.getStrProperty(sectionName, "NONRISCOSSOOMAGGIO");

                        if (!strAux7.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<BeniInSospeso>" + strAux7 + "</BeniInSospeso>");
                        }
                        if (!strAux8.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoServizi>" + strAux8 + "</NonRiscossoServizi>");
                        }
                        if (!strAux9.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoFatture>" + strAux9 + "</NonRiscossoFatture>");
                        }
                        if (!strAux10.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<TotaleDaFattureRT>" + strAux10 + "</TotaleDaFattureRT>");
                        }
                        if (!strAux11.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoDCRaSSN>" + strAux11 + "</NonRiscossoDCRaSSN>");
                        }
                        if (!strAux12.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoOmaggio>" + strAux12 + "</NonRiscossoOmaggio>");
                        }
                    }
                    // This closing test must stay identical to the opening test above, or the
                    // DatiRT markup loses its balance.
                    if (!strAux3.Equals("0.00") || !strAux4.Equals("0.00") || !strAux5.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("</Riepilogo>");
                    }
                }
                else if (currentSection.Equals("IVA_02"))
                {
                    // IVA_02 repeats the IVA_01 layout field for field. A change to one rate block
                    // has to be made in all five, IVA_01 through IVA_05, for their output to stay
                    // alike.
                    string sectionName = "IVA_02";
                    strAux1 = fileZ.getStrProperty(sectionName, "ALIQUOTA");
                    strAux2 = fileZ.getStrProperty(sectionName, "IMPOSTA");
                    strAux3 = fileZ.getStrProperty(sectionName, "AMMONTARE");
                    strAux4 = fileZ.getStrProperty(sectionName, "RESI");
                    strAux5 = fileZ.getStrProperty(sectionName, "ANNULLI");
                    // Example: AMMONTARE "0.00", RESI "5.00" and ANNULLI "0.00" still open the
                    // summary, giving Ammontare 0.00 followed by TotaleAmmontareResi 5.00.
                    if (!strAux3.Equals("0.00") || !strAux4.Equals("0.00") || !strAux5.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<Riepilogo>" + "<IVA>" + "<AliquotaIVA>" + strAux1 + "</AliquotaIVA>" + "<Imposta>" + strAux2 + "</Imposta>" + "</IVA>" + "<Ammontare>" + strAux3 + "</Ammontare>");

                        // Clearing the flag after the append rather than before it makes no
                        // difference to the output, since only NATURA_06 reads the flag.
                        allTotalsZero = false;
                        if (GlobalLibConst.versioneCorr == 7)
                        {
                            strAux6 = fileZ.getStrProperty(sectionName, "IMPORTOPARZIALE");
                            strBuilderDatiRT.Append("<ImportoParziale>" + strAux6 + "</ImportoParziale>");
                        }
                    }
                    if (!strAux4.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareResi>" + strAux4 + "</TotaleAmmontareResi>");
                    }
                    if (!strAux5.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareAnnulli>" + strAux5 + "</TotaleAmmontareAnnulli>");
                    }
                    if (GlobalLibConst.versioneCorr == 7)
                    {
                        strAux7 = fileZ.getStrProperty(sectionName, "BENINSOSPESO");
                        strAux8 = fileZ.getStrProperty(sectionName, "NONRISCOSSOSERVIZI");
                        strAux9 = fileZ.getStrProperty(sectionName, "NONRISCOSSOFATTURE");
                        strAux10 = fileZ.getStrProperty(sectionName, "TOTALEDAFATTURERT");
                        strAux11 = fileZ.getStrProperty(sectionName, "NONRISCOSSODCRASSN");
                        string strAux12 = fileZ.getStrProperty(sectionName, "NONRISCOSSOOMAGGIO");
                        if (!strAux7.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<BeniInSospeso>" + strAux7 + "</BeniInSospeso>");
                        }
                        if (!strAux8.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoServizi>" + strAux8 + "</NonRiscossoServizi>");
                        }
                        if (!strAux9.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoFatture>" + strAux9 + "</NonRiscossoFatture>");
                        }
                        if (!strAux10.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<TotaleDaFattureRT>" + strAux10 + "</TotaleDaFattureRT>");
                        }
                        if (!strAux11.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoDCRaSSN>" + strAux11 + "</NonRiscossoDCRaSSN>");
                        }
                        if (!strAux12.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoOmaggio>" + strAux12 + "</NonRiscossoOmaggio>");
                        }
                    }
                    if (!strAux3.Equals("0.00") || !strAux4.Equals("0.00") || !strAux5.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("</Riepilogo>");
                    }
                }
                else if (currentSection.Equals("IVA_03"))
                {
                    // IVA_03 uses the same field names as the other rate sections. AliquotaIVA and
                    // Imposta are copied as text exactly as read.
                    string sectionName = "IVA_03";
                    strAux1 = fileZ.getStrProperty(sectionName, "ALIQUOTA");
                    strAux2 = fileZ.getStrProperty(sectionName, "IMPOSTA");
                    strAux3 = fileZ.getStrProperty(sectionName, "AMMONTARE");
                    strAux4 = fileZ.getStrProperty(sectionName, "RESI");
                    strAux5 = fileZ.getStrProperty(sectionName, "ANNULLI");
                    // When all three totals are "0.00", this rate contributes no Riepilogo and
                    // leaves allTotalsZero as it was.
                    if (!strAux3.Equals("0.00") || !strAux4.Equals("0.00") || !strAux5.Equals("0.00"))
                    {
                        allTotalsZero = false;
                        strBuilderDatiRT.Append("<Riepilogo>" + "<IVA>" + "<AliquotaIVA>" + strAux1 + "</AliquotaIVA>" + "<Imposta>" + strAux2 + "</Imposta>" + "</IVA>" + "<Ammontare>" + strAux3 + "</Ammontare>");
                        if (GlobalLibConst.versioneCorr == 7)
                        {
                            strAux6 = fileZ.getStrProperty(sectionName, "IMPORTOPARZIALE");
                            strBuilderDatiRT.Append("<ImportoParziale>" + strAux6 + "</ImportoParziale>");
                        }
                    }
                    if (!strAux4.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareResi>" + strAux4 + "</TotaleAmmontareResi>");
                    }
                    if (!strAux5.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareAnnulli>" + strAux5 + "</TotaleAmmontareAnnulli>");
                    }
                    if (GlobalLibConst.versioneCorr == 7)
                    {
                        strAux7 = fileZ.getStrProperty(sectionName, "BENINSOSPESO");
                        strAux8 = fileZ.getStrProperty(sectionName, "NONRISCOSSOSERVIZI");
                        strAux9 = fileZ.getStrProperty(sectionName, "NONRISCOSSOFATTURE");
                        strAux10 = fileZ.getStrProperty(sectionName, "TOTALEDAFATTURERT");
                        strAux11 = fileZ.getStrProperty(sectionName, "NONRISCOSSODCRASSN");
                        string strAux12 = fileZ.getStrProperty(sectionName, "NONRISCOSSOOMAGGIO");
                        if (!strAux7.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<BeniInSospeso>" + strAux7 + "</BeniInSospeso>");
                        }
                        if (!strAux8.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoServizi>" + strAux8 + "</NonRiscossoServizi>");
                        }
                        if (!strAux9.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoFatture>" + strAux9 + "</NonRiscossoFatture>");
                        }
                        if (!strAux10.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<TotaleDaFattureRT>" + strAux10 + "</TotaleDaFattureRT>");
                        }
                        if (!strAux11.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoDCRaSSN>" + strAux11 + "</NonRiscossoDCRaSSN>");
                        }
                        if (!strAux12.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoOmaggio>" + strAux12 + "</NonRiscossoOmaggio>");
                        }
                    }
                    if (!strAux3.Equals("0.00") || !strAux4.Equals("0.00") || !strAux5.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("</Riepilogo>");
                    }
                }
                else if (currentSection.Equals("IVA_04"))
                {
                    // In IVA_04, strAux6 holds IMPORTOPARZIALE, and strAux7 to strAux11 plus the
                    // local strAux12 hold the six version-7 extras.
                    string sectionName = "IVA_04";
                    strAux1 = fileZ.getStrProperty(sectionName, "ALIQUOTA");
                    strAux2 = fileZ.getStrProperty(sectionName, "IMPOSTA");
                    strAux3 = fileZ.getStrProperty(sectionName, "AMMONTARE");
                    strAux4 = fileZ.getStrProperty(sectionName, "RESI");
                    strAux5 = fileZ.getStrProperty(sectionName, "ANNULLI");
                    if (!strAux3.Equals("0.00") || !strAux4.Equals("0.00") || !strAux5.Equals("0.00"))
                    {
                        allTotalsZero = false;

                        strBuilderDatiRT.Append("<Riepilogo>" + "<IVA>" + "<AliquotaIVA>" + strAux1 + "</AliquotaIVA>" + "<Imposta>" + strAux2 + "</Imposta>" + "</IVA>" + "<Ammontare>" + strAux3 + "</Ammontare>");
                        if (GlobalLibConst.versioneCorr == 7)
                        {
                            strAux6 = fileZ.getStrProperty(sectionName, "IMPORTOPARZIALE");
                            strBuilderDatiRT.Append("<ImportoParziale>" + strAux6 + "</ImportoParziale>");
                        }
                    }
                    if (!strAux4.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareResi>" + strAux4 + "</TotaleAmmontareResi>");
                    }
                    if (!strAux5.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareAnnulli>" + strAux5 + "</TotaleAmmontareAnnulli>");
                    }
                    if (GlobalLibConst.versioneCorr == 7)
                    {
                        strAux7 = fileZ.getStrProperty(sectionName, "BENINSOSPESO");
                        strAux8 = fileZ.getStrProperty(sectionName, "NONRISCOSSOSERVIZI");
                        strAux9 = fileZ.getStrProperty(sectionName, "NONRISCOSSOFATTURE");
                        strAux10 = fileZ.getStrProperty(sectionName, "TOTALEDAFATTURERT");
                        strAux11 = fileZ.getStrProperty(sectionName, "NONRISCOSSODCRASSN");
                        string strAux12 = fileZ.getStrProperty(sectionName, "NONRISCOSSOOMAGGIO");
                        if (!strAux7.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<BeniInSospeso>" + strAux7 + "</BeniInSospeso>");
                        }
                        if (!strAux8.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoServizi>" + strAux8 + "</NonRiscossoServizi>");
                        }
                        if (!strAux9.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoFatture>" + strAux9 + "</NonRiscossoFatture>");
                        }
                        if (!strAux10.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<TotaleDaFattureRT>" + strAux10 + "</TotaleDaFattureRT>");
                        }
                        if (!strAux11.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoDCRaSSN>" + strAux11 + "</NonRiscossoDCRaSSN>");
                        }
                        if (!strAux12.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoOmaggio>" + strAux12 + "</NonRiscossoOmaggio>");
                        }
                    }
                    if (!strAux3.Equals("0.00") || !strAux4.Equals("0.00") || !strAux5.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("</Riepilogo>");
                    }
                }
                else if (currentSection.Equals("IVA_05"))
                {
                    // IVA_05 is the last rate section. Sections are matched by exact name, so a
                    // section such as IVA_06 falls through to the final version-7 branch and is
                    // ignored there.
                    string sectionName = "IVA_05";
                    strAux1 = fileZ.getStrProperty(sectionName, "ALIQUOTA");
                    strAux2 = fileZ.getStrProperty(sectionName, "IMPOSTA");
                    strAux3 = fileZ.getStrProperty(sectionName, "AMMONTARE");
                    strAux4 = fileZ.getStrProperty(sectionName, "RESI");
                    strAux5 = fileZ.getStrProperty(sectionName, "ANNULLI");
                    if (!strAux3.Equals("0.00") || !strAux4.Equals("0.00") || !strAux5.Equals("0.00"))
                    {
                        allTotalsZero = false;

                        strBuilderDatiRT.Append("<Riepilogo>" + "<IVA>" + "<AliquotaIVA>" + strAux1 + "</AliquotaIVA>" + "<Imposta>" + strAux2 + "</Imposta>" + "</IVA>" + "<Ammontare>" + strAux3 + "</Ammontare>");
                        if (GlobalLibConst.versioneCorr == 7)
                        {
                            strAux6 = fileZ.getStrProperty(sectionName, "IMPORTOPARZIALE");
                            strBuilderDatiRT.Append("<ImportoParziale>" + strAux6 + "</ImportoParziale>");
                        }
                    }
                    if (!strAux4.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareResi>" + strAux4 + "</TotaleAmmontareResi>");
                    }
                    if (!strAux5.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareAnnulli>" + strAux5 + "</TotaleAmmontareAnnulli>");
                    }
                    if (GlobalLibConst.versioneCorr == 7)
                    {
                        strAux7 = fileZ.getStrProperty(sectionName, "BENINSOSPESO");
                        strAux8 = fileZ.getStrProperty(sectionName, "NONRISCOSSOSERVIZI");
                        strAux9 = fileZ.getStrProperty(sectionName, "NONRISCOSSOFATTURE");
                        strAux10 = fileZ.getStrProperty(sectionName, "TOTALEDAFATTURERT");
                        strAux11 = fileZ.getStrProperty(sectionName, "NONRISCOSSODCRASSN");
                        string strAux12 = fileZ.getStrProperty(sectionName, "NONRISCOSSOOMAGGIO");
                        if (!strAux7.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<BeniInSospeso>" + strAux7 + "</BeniInSospeso>");
                        }
                        if (!strAux8.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoServizi>" + strAux8 + "</NonRiscossoServizi>");
                        }
                        if (!strAux9.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoFatture>" + strAux9 + "</NonRiscossoFatture>");
                        }
                        if (!strAux10.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<TotaleDaFattureRT>" + strAux10 + "</TotaleDaFattureRT>");
                        }
                        if (!strAux11.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoDCRaSSN>" + strAux11 + "</NonRiscossoDCRaSSN>");
                        }
                        if (!strAux12.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoOmaggio>" + strAux12 + "</NonRiscossoOmaggio>");
                        }
                    }
                    if (!strAux3.Equals("0.00") || !strAux4.Equals("0.00") || !strAux5.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("</Riepilogo>");
                    }
                }
                else if (currentSection.Equals("NATURA_01"))
                {
                    // Nature summaries carry a fixed Natura code (N1 here) instead of an IVA
                    // element, and read only AMMONTARE, RESI and ANNULLI up front. The slots
                    // therefore shift: strAux4 is IMPORTOPARZIALE, and strAux5 to strAux10 are the
                    // six version-7 extras.
                    string sectionName = "NATURA_01";
                    strAux1 = fileZ.getStrProperty(sectionName, "AMMONTARE");
                    strAux2 = fileZ.getStrProperty(sectionName, "RESI");
                    strAux3 = fileZ.getStrProperty(sectionName, "ANNULLI");
                    // Same opening rule as the rate sections: any of the three totals not exactly
                    // "0.00" opens the Riepilogo and clears allTotalsZero.
                    if (!strAux1.Equals("0.00") || !strAux2.Equals("0.00") || !strAux3.Equals("0.00"))
                    {
                        allTotalsZero = false;

                        strBuilderDatiRT.Append("<Riepilogo>" + "<Natura>N1</Natura>" + "<Ammontare>" + strAux1 + "</Ammontare>");
                        if (GlobalLibConst.versioneCorr == 7)
                        {
                            strAux4 = fileZ.getStrProperty(sectionName, "IMPORTOPARZIALE");
                            strBuilderDatiRT.Append("<ImportoParziale>" + strAux4 + "</ImportoParziale>");
                        }
                    }
                    if (!strAux2.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareResi>" + strAux2 + "</TotaleAmmontareResi>");
                    }
                    if (!strAux3.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareAnnulli>" + strAux3 + "</TotaleAmmontareAnnulli>");
                    }
                    if (GlobalLibConst.versioneCorr == 7)
                    {
                        strAux5 = fileZ.getStrProperty(sectionName, "BENINSOSPESO");
                        strAux6 = fileZ.getStrProperty(sectionName, "NONRISCOSSOSERVIZI");
                        strAux7 = fileZ.getStrProperty(sectionName, "NONRISCOSSOFATTURE");
                        strAux8 = fileZ.getStrProperty(sectionName, "TOTALEDAFATTURERT");
                        strAux9 = fileZ.getStrProperty(sectionName, "NONRISCOSSODCRASSN");
                        strAux10 = fileZ.getStrProperty(sectionName, "NONRISCOSSOOMAGGIO");
                        if (!strAux5.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<BeniInSospeso>" + strAux5 + "</BeniInSospeso>");
                        }
                        if (!strAux6.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoServizi>" + strAux6 + "</NonRiscossoServizi>");
                        }
                        if (!strAux7.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoFatture>" + strAux7 + "</NonRiscossoFatture>");
                        }
                        if (!strAux8.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<TotaleDaFattureRT>" + strAux8 + "</TotaleDaFattureRT>");
                        }
                        if (!strAux9.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoDCRaSSN>" + strAux9 + "</NonRiscossoDCRaSSN>");
                        }
                        if (!strAux10.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoOmaggio>" + strAux10 + "</NonRiscossoOmaggio>");
                        }
                    }
                    if (!strAux1.Equals("0.00") || !strAux2.Equals("0.00") || !strAux3.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("</Riepilogo>");
                    }

                }
                else if (currentSection.Equals("NATURA_02"))
                {
                    // NATURA_02 is identical to NATURA_01 apart from the section name and the code
                    // N2. The section name and its Natura code must stay paired.
                    string sectionName = "NATURA_02";
                    strAux1 = fileZ.getStrProperty(sectionName, "AMMONTARE");
                    strAux2 = fileZ.getStrProperty(sectionName, "RESI");
                    strAux3 = fileZ.getStrProperty(sectionName, "ANNULLI");
                    if (!strAux1.Equals("0.00") || !strAux2.Equals("0.00") || !strAux3.Equals("0.00"))
                    {
                        allTotalsZero = false;

                        strBuilderDatiRT.Append("<Riepilogo>" + "<Natura>N2</Natura>" + "<Ammontare>" + strAux1 + "</Ammontare>");
                        if (GlobalLibConst.versioneCorr == 7)
                        {
                            strAux4 = fileZ.getStrProperty(sectionName, "IMPORTOPARZIALE");
                            strBuilderDatiRT.Append("<ImportoParziale>" + strAux4 + "</ImportoParziale>");
                        }
                    }
                    if (!strAux2.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareResi>" + strAux2 + "</TotaleAmmontareResi>");
                    }
                    if (!strAux3.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareAnnulli>" + strAux3 + "</TotaleAmmontareAnnulli>");
                    }
                    if (GlobalLibConst.versioneCorr == 7)
                    {
                        strAux5 = fileZ.getStrProperty(sectionName, "BENINSOSPESO");
                        strAux6 = fileZ.getStrProperty(sectionName, "NONRISCOSSOSERVIZI");
                        strAux7 = fileZ.getStrProperty(sectionName, "NONRISCOSSOFATTURE");
                        strAux8 = fileZ.getStrProperty(sectionName, "TOTALEDAFATTURERT");
                        strAux9 = fileZ.getStrProperty(sectionName, "NONRISCOSSODCRASSN");
                        strAux10 = fileZ.getStrProperty(sectionName, "NONRISCOSSOOMAGGIO");
                        if (!strAux5.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<BeniInSospeso>" + strAux5 + "</BeniInSospeso>");
                        }
                        if (!strAux6.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoServizi>" + strAux6 + "</NonRiscossoServizi>");
                        }
                        if (!strAux7.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoFatture>" + strAux7 + "</NonRiscossoFatture>");
                        }
                        if (!strAux8.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<TotaleDaFattureRT>" + strAux8 + "</TotaleDaFattureRT>");
                        }
                        if (!strAux9.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoDCRaSSN>" + strAux9 + "</NonRiscossoDCRaSSN>");
                        }
                        if (!strAux10.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoOmaggio>" + strAux10 + "</NonRiscossoOmaggio>");
                        }
                    }
                    if (!strAux1.Equals("0.00") || !strAux2.Equals("0.00") || !strAux3.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("</Riepilogo>");
                    }
                }
                else if (currentSection.Equals("NATURA_03"))
                {
                    // NATURA_03 maps to code N3. When the section is absent it is simply never
                    // visited, so that nature produces no Riepilogo at all.
                    string sectionName = "NATURA_03";
                    strAux1 = fileZ.getStrProperty(sectionName, "AMMONTARE");
                    strAux2 = fileZ.getStrProperty(sectionName, "RESI");
                    strAux3 = fileZ.getStrProperty(sectionName, "ANNULLI");
                    if (!strAux1.Equals("0.00") || !strAux2.Equals("0.00") || !strAux3.Equals("0.00"))
                    {
                        allTotalsZero = false;

                        strBuilderDatiRT.Append("<Riepilogo>" + "<Natura>N3</Natura>" + "<Ammontare>" + strAux1 + "</Ammontare>");
                        if (GlobalLibConst.versioneCorr == 7)
                        {
                            strAux4 = fileZ.getStrProperty(sectionName, "IMPORTOPARZIALE");
                            strBuilderDatiRT.Append("<ImportoParziale>" + strAux4 + "</ImportoParziale>");
                        }
                    }

                    if (!strAux2.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareResi>" + strAux2 + "</TotaleAmmontareResi>");
                    }
                    if (!strAux3.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareAnnulli>" + strAux3 + "</TotaleAmmontareAnnulli>");
                    }
                    if (GlobalLibConst.versioneCorr == 7)
                    {
                        strAux5 = fileZ.getStrProperty(sectionName, "BENINSOSPESO");
                        strAux6 = fileZ.getStrProperty(sectionName, "NONRISCOSSOSERVIZI");
                        strAux7 = fileZ.getStrProperty(sectionName, "NONRISCOSSOFATTURE");
                        strAux8 = fileZ.getStrProperty(sectionName, "TOTALEDAFATTURERT");
                        strAux9 = fileZ.getStrProperty(sectionName, "NONRISCOSSODCRASSN");
                        strAux10 = fileZ.getStrProperty(sectionName, "NONRISCOSSOOMAGGIO");
                        if (!strAux5.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<BeniInSospeso>" + strAux5 + "</BeniInSospeso>");
                        }
                        if (!strAux6.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoServizi>" + strAux6 + "</NonRiscossoServizi>");
                        }
                        if (!strAux7.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoFatture>" + strAux7 + "</NonRiscossoFatture>");
                        }
                        if (!strAux8.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<TotaleDaFattureRT>" + strAux8 + "</TotaleDaFattureRT>");
                        }
                        if (!strAux9.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoDCRaSSN>" + strAux9 + "</NonRiscossoDCRaSSN>");
                        }
                        if (!strAux10.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoOmaggio>" + strAux10 + "</NonRiscossoOmaggio>");
                        }
                    }
                    if (!strAux1.Equals("0.00") || !strAux2.Equals("0.00") || !strAux3.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("</Riepilogo>");
                    }
                }
                else if (currentSection.Equals("NATURA_04"))
                {
                    // N4 block. The doubled parentheses in its closing test do not change the
                    // condition.
                    string sectionName = "NATURA_04";
                    strAux1 = fileZ.getStrProperty(sectionName, "AMMONTARE");
                    strAux2 = fileZ.getStrProperty(sectionName, "RESI");
                    strAux3 = fileZ.getStrProperty(sectionName, "ANNULLI");
                    if (!strAux1.Equals("0.00") || !strAux2.Equals("0.00") || !strAux3.Equals("0.00"))
                    {
                        allTotalsZero = false;

                        strBuilderDatiRT.Append("<Riepilogo>" + "<Natura>N4</Natura>" + "<Ammontare>" + strAux1 + "</Ammontare>");
                        if (GlobalLibConst.versioneCorr == 7)
                        {
                            strAux4 = fileZ.getStrProperty(sectionName, "IMPORTOPARZIALE");
                            strBuilderDatiRT.Append("<ImportoParziale>" + strAux4 + "</ImportoParziale>");
                        }
                    }
                    if (!strAux2.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareResi>" + strAux2 + "</TotaleAmmontareResi>");
                    }
                    if (!strAux3.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareAnnulli>" + strAux3 + "</TotaleAmmontareAnnulli>");
                    }
                    if (GlobalLibConst.versioneCorr == 7)
                    {
                        strAux5 = fileZ.getStrProperty(sectionName, "BENINSOSPESO");
                        strAux6 = fileZ.getStrProperty(sectionName, "NONRISCOSSOSERVIZI");
                        strAux7 = fileZ.getStrProperty(sectionName, "NONRISCOSSOFATTURE");
                        strAux8 = fileZ.getStrProperty(sectionName, "TOTALEDAFATTURERT");
                        strAux9 = fileZ.getStrProperty(sectionName, "NONRISCOSSODCRASSN");
                        strAux10 = fileZ.getStrProperty(sectionName, "NONRISCOSSOOMAGGIO");
                        if (!strAux5.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<BeniInSospeso>" + strAux5 + "</BeniInSospeso>");
                        }
                        if (!strAux6.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoServizi>" + strAux6 + "</NonRiscossoServizi>");
                        }
                        if (!strAux7.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoFatture>" + strAux7 + "</NonRiscossoFatture>");
                        }
                        if (!strAux8.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<TotaleDaFattureRT>" + strAux8 + "</TotaleDaFattureRT>");
                        }
                        if (!strAux9.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoDCRaSSN>" + strAux9 + "</NonRiscossoDCRaSSN>");
                        }
                        if (!strAux10.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoOmaggio>" + strAux10 + "</NonRiscossoOmaggio>");
                        }
                    }
                    if ((!strAux1.Equals("0.00") || !strAux2.Equals("0.00") || !strAux3.Equals("0.00")))
                    {
                        strBuilderDatiRT.Append("</Riepilogo>");
                    }
                }
                else if (currentSection.Equals("NATURA_05"))
                {
                    // N5 is the last nature block that can clear allTotalsZero. NATURA_06 reads
                    // the flag but never clears it.
                    string sectionName = "NATURA_05";
                    strAux1 = fileZ.getStrProperty(sectionName, "AMMONTARE");
                    strAux2 = fileZ.getStrProperty(sectionName, "RESI");
                    strAux3 = fileZ.getStrProperty(sectionName, "ANNULLI");
                    if (!strAux1.Equals("0.00") || !strAux2.Equals("0.00") || !strAux3.Equals("0.00"))
                    {
                        allTotalsZero = false;

                        strBuilderDatiRT.Append("<Riepilogo>" + "<Natura>N5</Natura>" + "<Ammontare>" + strAux1 + "</Ammontare>");
                        if (GlobalLibConst.versioneCorr == 7)
                        {
                            strAux4 = fileZ.getStrProperty(sectionName, "IMPORTOPARZIALE");
                            strBuilderDatiRT.Append("<ImportoParziale>" + strAux4 + "</ImportoParziale>");
                        }
                    }
                    if (!strAux2.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareResi>" + strAux2 + "</TotaleAmmontareResi>");
                    }
                    if (!strAux3.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareAnnulli>" + strAux3 + "</TotaleAmmontareAnnulli>");
                    }
                    if (GlobalLibConst.versioneCorr == 7)
                    {
                        strAux5 = fileZ.getStrProperty(sectionName, "BENINSOSPESO");
                        strAux6 = fileZ.getStrProperty(sectionName, "NONRISCOSSOSERVIZI");
                        strAux7 = fileZ.getStrProperty(sectionName, "NONRISCOSSOFATTURE");
                        strAux8 = fileZ.getStrProperty(sectionName, "TOTALEDAFATTURERT");
                        strAux9 = fileZ.getStrProperty(sectionName, "NONRISCOSSODCRASSN");
                        strAux10 = fileZ.getStrProperty(sectionName, "NONRISCOSSOOMAGGIO");
                        if (!strAux5.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<BeniInSospeso>" + strAux5 + "</BeniInSospeso>");
                        }
                        if (!strAux6.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoServizi>" + strAux6 + "</NonRiscossoServizi>");
                        }
                        if (!strAux7.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoFatture>" + strAux7 + "</NonRiscossoFatture>");
                        }
                        if (!strAux8.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<TotaleDaFattureRT>" + strAux8 + "</TotaleDaFattureRT>");
                        }
                        if (!strAux9.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoDCRaSSN>" + strAux9 + "</NonRiscossoDCRaSSN>");
                        }
                        if (!strAux10.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoOmaggio>" + strAux10 + "</NonRiscossoOmaggio>");
                        }
                    }
                    if ((!strAux1.Equals("0.00") || !strAux2.Equals("0.00") || !strAux3.Equals("0.00")))
                    {
                        strBuilderDatiRT.Append("</Riepilogo>");
                    }
                }
                else if (currentSection.Equals("NATURA_06"))
                {
                    string sectionName = "NATURA_06";
                    strAux1 = fileZ.getStrProperty(sectionName, "AMMONTARE");
                    strAux2 = fileZ.getStrProperty(sectionName, "RESI");
                    strAux3 = fileZ.getStrProperty(sectionName, "ANNULLI");
                    // Unlike the other Natura sections, this one also opens when
                    // allTotalsZero is still true. The closing test at the end repeats that
                    // extra condition.
                    if ((!strAux1.Equals("0.00") || !strAux2.Equals("0.00") || !strAux3.Equals("0.00")) || allTotalsZero)
                    {
                        // Example: no earlier section had a nonzero total and all three N6 totals
                        // are "0.00". The output is then a Riepilogo with Natura N6 and Ammontare
                        // 0.00, plus ImportoParziale in version 7, so DatiRT still holds one
                        // summary.
                        strBuilderDatiRT.Append("<Riepilogo>" + "<Natura>N6</Natura>" + "<Ammontare>" + strAux1 + "</Ammontare>");
                        if (GlobalLibConst.versioneCorr == 7)
                        {
                            strAux4 = fileZ.getStrProperty(sectionName, "IMPORTOPARZIALE");
                            strBuilderDatiRT.Append("<ImportoParziale>" + strAux4 + "</ImportoParziale>");
                        }


                    }
                    if (!strAux2.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareResi>" + strAux2 + "</TotaleAmmontareResi>");
                    }
                    if (!strAux3.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareAnnulli>" + strAux3 + "</TotaleAmmontareAnnulli>");
                    }
                    if (GlobalLibConst.versioneCorr == 7)
                    {
                        strAux5 = fileZ.getStrProperty(sectionName, "BENINSOSPESO");
                        strAux6 = fileZ.getStrProperty(sectionName, "NONRISCOSSOSERVIZI");
                        strAux7 = fileZ.getStrProperty(sectionName, "NONRISCOSSOFATTURE");
                        strAux8 = fileZ.getStrProperty(sectionName, "TOTALEDAFATTURERT");
                        strAux9 = fileZ.getStrProperty(sectionName, "NONRISCOSSODCRASSN");
                        strAux10 = fileZ.getStrProperty(sectionName, "NONRISCOSSOOMAGGIO");
                        if (!strAux5.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<BeniInSospeso>" + strAux5 + "</BeniInSospeso>");
                        }
                        if (!strAux6.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoServizi>" + strAux6 + "</NonRiscossoServizi>");
                        }
                        if (!strAux7.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoFatture>" + strAux7 + "</NonRiscossoFatture>");
                        }
                        if (!strAux8.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<TotaleDaFattureRT>" + strAux8 + "</TotaleDaFattureRT>");
                        }
                        if (!strAux9.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoDCRaSSN>" + strAux9 + "</NonRiscossoDCRaSSN>");
                        }
                        if (!strAux10.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoOmaggio>" + strAux10 + "</NonRiscossoOmaggio>");
                        }
                    }
                    if ((!strAux1.Equals("0.00") || !strAux2.Equals("0.00") || !strAux3.Equals("0.00")) || allTotalsZero)
                    {
                        strBuilderDatiRT.Append("</Riepilogo>");
                    }
                }
                else if (currentSection.Equals("VENTILAZIONE_IVA"))
                {
                    // VENTILAZIONE_IVA is separate from the version-6 IVA section. It applies in
                    // every version, uses the nature-block slot layout, and opens a summary with
                    // VentilazioneIVA SI only when one of its totals is nonzero.
                    string sectionName = "VENTILAZIONE_IVA";
                    strAux1 = fileZ.getStrProperty(sectionName, "AMMONTARE");
                    strAux2 = fileZ.getStrProperty(sectionName, "RESI");
                    strAux3 = fileZ.getStrProperty(sectionName, "ANNULLI");
                    if (!strAux1.Equals("0.00") || !strAux2.Equals("0.00") || !strAux3.Equals("0.00"))
                    {
                        allTotalsZero = false;

                        strBuilderDatiRT.Append("<Riepilogo>" + "<VentilazioneIVA>" + "SI" + "</VentilazioneIVA>" + "<Ammontare>" + strAux1 + "</Ammontare>");
                        if (GlobalLibConst.versioneCorr == 7)
                        {
                            strAux4 = fileZ.getStrProperty(sectionName, "IMPORTOPARZIALE");
                            strBuilderDatiRT.Append("<ImportoParziale>" + strAux4 + "</ImportoParziale>");
                        }
                    }
                    if (!strAux2.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareResi>" + strAux2 + "</TotaleAmmontareResi>");
                    }
                    if (!strAux3.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("<TotaleAmmontareAnnulli>" + strAux3 + "</TotaleAmmontareAnnulli>");
                    }
                    if (GlobalLibConst.versioneCorr == 7)
                    {
                        strAux5 = fileZ.getStrProperty(sectionName, "BENINSOSPESO");
                        strAux6 = fileZ.getStrProperty(sectionName, "NONRISCOSSOSERVIZI");
                        strAux7 = fileZ.getStrProperty(sectionName, "NONRISCOSSOFATTURE");
                        strAux8 = fileZ.getStrProperty(sectionName, "TOTALEDAFATTURERT");
                        strAux9 = fileZ.getStrProperty(sectionName, "NONRISCOSSODCRASSN");
                        strAux10 = fileZ.getStrProperty(sectionName, "NONRISCOSSOOMAGGIO");
                        if (!strAux5.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<BeniInSospeso>" + strAux5 + "</BeniInSospeso>");
                        }
                        if (!strAux6.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoServizi>" + strAux6 + "</NonRiscossoServizi>");
                        }
                        if (!strAux7.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoFatture>" + strAux7 + "</NonRiscossoFatture>");
                        }
                        if (!strAux8.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<TotaleDaFattureRT>" + strAux8 + "</TotaleDaFattureRT>");
                        }
                        if (!strAux9.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoDCRaSSN>" + strAux9 + "</NonRiscossoDCRaSSN>");
                        }
                        if (!strAux10.Equals("0.00"))
                        {
                            strBuilderDatiRT.Append("<NonRiscossoOmaggio>" + strAux10 + "</NonRiscossoOmaggio>");
                        }
                    }
                    if (!strAux1.Equals("0.00") || !strAux2.Equals("0.00") || !strAux3.Equals("0.00"))
                    {
                        strBuilderDatiRT.Append("</Riepilogo>");
                    }
                }
                else if (currentSection.Equals("TOTALI"))
                {
                    // Totali is emitted only in version 7. NumeroDocCommerciali, PagatoContanti,
                    // PagatoElettronico and ScontoApagare are always written, including empty or
                    // zero values.
                    if (GlobalLibConst.versioneCorr == 7)
                    {
                        string sectionName = "TOTALI";
                        strAux1 = fileZ.getStrProperty(sectionName, "NUMERODOCCOMMERCIALI");
                        strAux2 = fileZ.getStrProperty(sectionName, "PAGATOCONTANTI");
                        strAux3 = fileZ.getStrProperty(sectionName, "PAGATOELETTRONICO");
                        strAux4 = fileZ.getStrProperty(sectionName, "SCONTOAPAGARE");
                        strAux5 = fileZ.getStrProperty(sectionName, "PAGATOTICKET");
                        strAux6 = fileZ.getStrProperty(sectionName, "NUMEROTICKET");

                        bool bTicket = false;
                        int numeroTicketAsInt = 0;
                        Double pagatoTicketAsDouble = 0d;
                        // Ticket is included only when both values parse and at least one is
                        // nonzero. NUMEROTICKET "2" with PAGATOTICKET "0.00" gives Ticket; "0"
                        // with "0.00" omits it; a non-numeric count omits it whatever the amount.
                        bool numberCastTicketSuccess = Int32.TryParse(strAux6, out numeroTicketAsInt);
                        // The amount is parsed with the invariant culture, so "12.50" reads as
                        // 12.5 on any machine. The count uses Int32.TryParse with the current
                        // culture.
                        bool ammontareTicketCastSuccess = Double.TryParse(strAux5, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out pagatoTicketAsDouble);
                        bTicket = numberCastTicketSuccess && ammontareTicketCastSuccess && (numeroTicketAsInt > 0 || pagatoTicketAsDouble != 0);

                        strBuilderDatiRT.Append("<Totali>");
                        strBuilderDatiRT.Append("<NumeroDocCommerciali>" + strAux1 + "</NumeroDocCommerciali>"
                                + "<PagatoContanti>" + strAux2 + "</PagatoContanti>" + "<PagatoElettronico>"
                                + strAux3 + "</PagatoElettronico>" + "<ScontoApagare>" + strAux4 + "</ScontoApagare>"
                        );
                        // PagatoTicket and NumeroTicket are written as read, not as the parsed
                        // numbers, so "2.50" stays "2.50".
                        if (bTicket)
                        {
                            strBuilderDatiRT.Append("<Ticket>" + "<PagatoTicket>" + strAux5 + "</PagatoTicket>" + "<NumeroTicket>" + strAux6 + "</NumeroTicket>" + "</Ticket>");
                        }
                        strBuilderDatiRT.Append("</Totali>");
                    }
                }
                else if (GlobalLibConst.versioneCorr == 7)
                {
                    if (currentSection.Equals("INTERVENTO_TECNICO"))
                    {
                        string sectionName = "INTERVENTO_TECNICO";
                        strAux1 = fileZ.getStrProperty(sectionName, "CODREPORT");
                        strAux2 = fileZ.getStrProperty(sectionName, "CFGESTORE");
                        strAux3 = fileZ.getStrProperty(sectionName, "CFTECNICO");
                        strAux4 = fileZ.getStrProperty(sectionName, "PIVALABORATORIO");
                        strAux5 = fileZ.getStrProperty(sectionName, "PAESELABORATORIO");
                        strAux6 = fileZ.getStrProperty(sectionName, "FWRELEASE");
                        strAux7 = fileZ.getStrProperty(sectionName, "FWRELEASEDATA");
                        strAux8 = fileZ.getStrProperty(sectionName, "NOTE");

                        // Placeholders are not in read order: {0} is CFTECNICO, {1}
                        // PAESELABORATORIO, {2} PIVALABORATORIO, {3} the GENERALI date kept in
                        // dataRilevazione, {4} CODREPORT, {5} NOTE, {6} FWRELEASE and {7}
                        // FWRELEASEDATA.
                        interventoTecnicoXml = string.Format("<InterventoTecnico>" +
                            "<CFTecnico>{0}</CFTecnico>" +
                            "<IdIVALaboratorio>" +
                                "<IdPaese>{1}</IdPaese>" +
                                "<IdCodice>{2}</IdCodice>" +
                            "</IdIVALaboratorio>" +
                            "<DataOra>{3}</DataOra>" +
                            "<Codice>{4}</Codice>" +
                            "<Note>{5}</Note>" +
                            "<NumeroSw>{6}</NumeroSw>" +
                            "<DataRelease>{7}</DataRelease>" +
                            "</InterventoTecnico>",
                            strAux3, strAux5, strAux4, dataRilevazione, strAux1, strAux8, strAux6, strAux7);


                    }
                }
            }

            // Closing DatiRT after the loop keeps the block well formed even when no section
            // appended anything, which gives "<DatiRT></DatiRT>".
            strBuilderDatiRT.Append("</DatiRT>");
            // Callers read the list by position, so the order of these seven adds is part of the
            // method's contract.
            listDataInXml.Add(corrSimulationXml);
            listDataInXml.Add(corrModoDemoXml);
            listDataInXml.Add(trasmissioneXml);
            listDataInXml.Add(periodoInattivoXml);
            listDataInXml.Add(dataOraRilevazione);
            listDataInXml.Add(strBuilderDatiRT.ToString());
            listDataInXml.Add(interventoTecnicoXml);

            return listDataInXml;
        }

        /// <summary>
        /// lettura del File Z sulla memoria interna
        /// </summary>
        /// <returns></returns>
        public string FSysReadFileZ()
        {
            // Reads the Z file from the printer's internal memory as text. It opens with
            // CMD_FILE_OPEN plus the fixed argument "0601", which names no file, then reads
            // 120-character blocks and appends each reply from index 3 on. The loop ends at the
            // first null or "ERR" reply, and the file is then closed. On an exception the text
            // read so far is returned and the close is skipped, because the close sits inside the
            // try.
            responseRead = new APIReadResponse();
            String strReply = "";
            String strCommand = "";
            bool continue_while = false;
            try
            {
                strCommand = CommandList.CMD_FILE_OPEN + "0601";

                responseRead = printer.sendCommandAndResponse(strCommand);

                // If the open fails, no read is tried, but the close below is still sent.
                if (responseRead != null && !responseRead.printerResponse.Contains("ERR"))
                {
                    continue_while = true;
                }

                while (continue_while)
                {
                    // Each read asks for 120 characters. The reply length is not compared with
                    // 120, so a short block does not end the loop.
                    strCommand = CommandList.CMD_FILE_READ + "120";
                    responseRead = printer.sendCommandAndResponse(strCommand);

                    if (responseRead != null && !responseRead.printerResponse.Contains("ERR"))
                    {
                        // Replies of 3 characters or fewer add nothing but keep the loop going.
                        // Only an error reply ends it.
                        if (responseRead.printerResponse.Length > 3)
                        {
                            strReply += responseRead.printerResponse.Substring(3);
                        }
                    }
                    else
                    {
                        continue_while = false;
                    }
                }

                strCommand = CommandList.CMD_FILE_CLOSE;
                responseRead = printer.sendCommandAndResponse(strCommand);

            }
            catch (Exception)
            {
            }

            return strReply;
        }

        /// <summary>
        /// Legge l'offset dell'area di memoria fiscale richiesto, codificando 
        /// il giusto numero di byte per la lunghezza in un intero 
        /// little-endian e troncando la risposta della stampante alla 
        /// lunghezza indicata
        /// </summary>
        /// <param name="offset">offset di partenza del campo, in byte</param>	
        /// <returns>buffer di byte contenente i dati letti</returns>
        public byte[] FMReadBuffer(int offset)
        {
            // Reads a length-prefixed record from the fiscal memory free area. The sequence is
            // subcommand 01, a 4-byte header read at offset, then FMReadBufferRaw for header plus
            // payload, returning only the payload. Any failed step, a header that does not come
            // back as exactly 4 bytes, or an exception gives null.
            responseRead = new APIReadResponse();
            byte[] resultBuffer = null;
            string sCommand;
            bool fail = false;
            int iLenToRead = 0;

            try
            {
                // Subcommand 01 is sent before the header read. FMWriteBufferRaw starts its writes
                // the same way, while FMReadBufferRaw sends no 01 of its own.
                responseRead = printer.sendCommandAndResponse(CommandList.CMD_FISCAL_MEMORY_FREE_AREA + "01");
                if (responseRead.printerResponse == null || responseRead.printerResponse.Contains("ERR"))
                {
                    fail = true;
                }

                if (!fail)
                {
                    int iLenHeaderLenDescriptor = 4;
                    // Read request layout is subcommand 03, a 10-digit offset and a 3-digit byte
                    // count. Offset 128 with the 4-byte header gives "03" + "0000000128" + "004".
                    sCommand = CommandList.CMD_FISCAL_MEMORY_FREE_AREA + "03" + string.Format("{0:0000000000}{1:000}", offset, iLenHeaderLenDescriptor);
                    responseRead = printer.sendCommandAndResponse(sCommand);

                    if (responseRead.printerResponse == null || responseRead.printerResponse.Contains("ERR"))
                    {
                        fail = true;
                    }
                    else
                    {
                        //l'header contiene la lunghezza in binario: è in little-endian, secondo le specifiche.
                        byte[] headerLength = GeneralFunctions.hexToBytes(responseRead.printerResponse);
                        // Any header size other than 4 bytes marks the read as failed instead of
                        // guessing a length.
                        if (headerLength.Length == iLenHeaderLenDescriptor)
                        {
                            // With the flag on, only bytes 0 and 1 count, so the length is capped
                            // at 65535. This matches FMWriteBuffer, which fills those two bytes
                            // with 0xFF under the same flag.
                            if (USE_WORKAROUND_BUG_LENGTH_ZERO)
                            {
                                headerLength[2] = 0;
                                headerLength[3] = 0;
                            }

                            // Little-endian assembly: header bytes 2C 01 00 00 give 0x2C | 0x01 <<
                            // 8 = 300.
                            iLenToRead = (GeneralFunctions.byteToInteger(headerLength[0])) |
                                    (GeneralFunctions.byteToInteger(headerLength[1]) << 8) |
                                    (GeneralFunctions.byteToInteger(headerLength[2]) << 16) |
                                    (GeneralFunctions.byteToInteger(headerLength[3]) << 24);
                        }
                        else
                        {
                            fail = true;
                        }
                    }
                }

                // The raw read starts at the same offset, so the 4 header bytes are fetched again
                // and the request grows by 4. A 300-byte payload reads 304 bytes, as four 64-byte
                // chunks plus a 48-byte remainder.
                byte[] rawBuffer = fail ? null : this.FMReadBufferRaw(offset, iLenToRead + 4);
                if (rawBuffer != null)
                {
                    //skip the length prefix
                    resultBuffer = new byte[iLenToRead];
                    Array.Copy(rawBuffer, 4, resultBuffer, 0, iLenToRead);
                }
                else
                {
                    fail = true;
                }
            }
            catch (System.Exception)
            {
                fail = true;
                resultBuffer = null;
            }

            return resultBuffer;
        }




        /// <summary>
        /// Legge l'offset dell'area di memoria fiscale richiesto, interpretando 
        /// tutti i dati letti come un singolo buffer anziché come un buffer codificato 
        /// con lunghezza nei primi 4 byte
        /// </summary>
        /// <param name="offset">offset di partenza del campo, in byte</param>
        /// <param name="len">lunghezza dei dati da leggere, in byte</param>
        /// <returns>il buffer di dati letto</returns>
        public byte[] FMReadBufferRaw(int offset, int len)
        {
            // Reads len bytes from offset in 64-byte requests, plus one shorter request for the
            // rest, and copies each decoded reply into place. Each reply must come back as exactly
            // the requested size. Any mismatch, error reply or exception returns null rather than
            // a partial buffer. A len of 0 sends nothing and returns an empty array, while a
            // negative len makes the array allocation throw and gives null.
            byte[] resultBuffer = null;
            bool fail = false;
            responseRead = new APIReadResponse();

            try
            {

                byte[] fiscalMemoryBuffer = new byte[len];



                if (!fail)
                {
                    // Example: len 150 gives sectionCount 2 and remainder 22, so requests go to
                    // offset, offset+64 and offset+128.
                    int stepSize = 64;
                    int sectionCount = fiscalMemoryBuffer.Length / stepSize;
                    int remainderSectionSize = (fiscalMemoryBuffer.Length) % stepSize;
                    for (int i = 0; i < sectionCount; i++)
                    {
                        string sCommand = CommandList.CMD_FISCAL_MEMORY_FREE_AREA + "03"
                                + string.Format("{0:0000000000}{1:000}", offset + (i * stepSize), stepSize);

                        responseRead = printer.sendCommandAndResponse(sCommand);

                        if (responseRead.printerResponse != null && !responseRead.printerResponse.Contains("ERR"))
                        {
                            byte[] sectionRead = GeneralFunctions.hexToBytes(responseRead.printerResponse);
                            // A reply that is short or long by even one byte fails the whole read,
                            // instead of shifting later data.
                            if (stepSize == sectionRead.Length)
                            {
                                // i * stepSize places chunk i, so chunk 1 of a 150-byte read lands
                                // at index 64.
                                Array.Copy(sectionRead, 0, fiscalMemoryBuffer, i * stepSize, sectionRead.Length);
                            }
                            else
                            {
                                fail = true;
                            }
                        }
                        else
                        {
                            fail = true;
                        }

                        if (fail)
                        {
                            break;
                        }
                    }

                    // The remainder request is skipped when a full chunk already failed, or when
                    // len is a multiple of 64.
                    if (!fail && remainderSectionSize > 0)
                    {
                        string sCommand = CommandList.CMD_FISCAL_MEMORY_FREE_AREA + "03"
                                + string.Format("{0:0000000000}{1:000}", offset + (sectionCount * stepSize), remainderSectionSize);
                        responseRead = printer.sendCommandAndResponse(sCommand);

                        // The remainder reply must come back as exactly remainderSectionSize
                        // bytes, the same size rule as the full chunks.
                        if (responseRead.printerResponse != null && !responseRead.printerResponse.Contains("ERR"))
                        {
                            byte[] sectionRead = GeneralFunctions.hexToBytes(responseRead.printerResponse);
                            if (remainderSectionSize == sectionRead.Length)
                            {
                                Array.Copy(sectionRead, 0, fiscalMemoryBuffer, sectionCount * stepSize, sectionRead.Length);
                            }
                            else
                            {
                                fail = true;
                            }
                        }
                        else
                        {
                            fail = true;
                        }
                    }

                    if (!fail)
                    {
                        resultBuffer = fiscalMemoryBuffer;
                    }
                }
            }
            catch (System.Exception)
            {
                fail = true;
                resultBuffer = null;
            }

            return resultBuffer;

        }

        /// <summary>
        /// clear FM
        /// </summary>
        /// <returns>restituische l'esito del comando</returns>
        public bool FMClearAll()
        {
            // Sends subcommand 02 to the fiscal memory free area and returns true when the reply
            // has no "ERR". The "ERR" test runs before the null test, so a null reply text throws,
            // and the catch turns that into false.
            bool result = false;
            responseRead = new APIReadResponse();
            string sCommand = CommandList.CMD_FISCAL_MEMORY_FREE_AREA + "02";
            try
            {
                responseRead = printer.sendCommandAndResponse(sCommand);
                if (!(responseRead.printerResponse.Contains("ERR")) && responseRead.printerResponse != null)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }

            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Write buffer che preprende la lunghezza del buffer, codificato come integer little-endian.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <returns>ritorna true se la scrittura ha avuto successo</returns>
        public bool FMWriteBuffer(byte[] buffer, int offset)
        {
            // Prepends a 4-byte little-endian length to buffer and hands the result to
            // FMWriteBufferRaw at the same offset, giving the layout FMReadBuffer expects.
            // Example: 300 bytes (0x12C) give header bytes 2C 01 00 00 followed by the 300 data
            // bytes. A null buffer throws here, since this method has no try block.
            int numBytes = buffer.Length;
            byte[] dataWithHeader = new byte[numBytes + 4];
            dataWithHeader[0] = GeneralFunctions.integerToByte((numBytes & 0x000000FF));
            dataWithHeader[1] = GeneralFunctions.integerToByte((numBytes & 0x0000FF00) >> 8);
            dataWithHeader[2] = GeneralFunctions.integerToByte((numBytes & 0x00FF0000) >> 16);
            // The AND is done in long arithmetic because 0xFF000000 does not fit in int. After the
            // shift, the top byte lies in 0 to 255 before the cast back to int.
            dataWithHeader[3] = GeneralFunctions.integerToByte((int)((numBytes & (long)0xFF000000) >> 24));

            if (USE_WORKAROUND_BUG_LENGTH_ZERO)
            {
                // Under the flag, the header's high bytes are FF FF whatever the size.
                // FMReadBuffer with the flag discards them, so a round trip gives the right length
                // only for buffers under 65536 bytes.
                dataWithHeader[2] = 0xFF;
                dataWithHeader[3] = 0xFF;
            }

            Array.Copy(buffer, 0, dataWithHeader, 4, numBytes);


            return this.FMWriteBufferRaw(dataWithHeader, offset);
        }

        /// <summary>
        /// Write buffer che scrive direttamente il buffer passato, anziché 
        /// usare il buffer strutturato <code>FMWriteBuffer</code>
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <returns>restituisce il valore di ritorno dell'invocazione del 
        /// comando di write del buffer</returns>
        public bool FMWriteBufferRaw(byte[] buffer, int offset)
        {
            // Writes buffer to the fiscal memory free area at offset, after a subcommand 01. Data
            // goes out in 64-byte chunks as uppercase hex with subcommand 04, and each full chunk
            // is read back with 03 and compared as text with what was sent; the final partial
            // chunk is written but not read back. The first failure stops the loop and leaves
            // earlier chunks written. The result is true only if nothing failed.
            bool isDone = false;
            responseRead = new APIReadResponse();
            String sCommand = "";
            bool fail = false;

            try
            {
                sCommand = CommandList.CMD_FISCAL_MEMORY_FREE_AREA + "01";
                responseRead = printer.sendCommandAndResponse(sCommand);

                // The "ERR" test comes before the null test, so a null reply text throws, and the
                // catch turns that into a false result.
                if (responseRead.printerResponse.Contains("ERR") || responseRead.printerResponse == null)
                {
                    fail = true;
                }


                byte[] buf = buffer;
                if (!fail)
                {
                    int stepSize = 64;
                    // Example: 150 bytes give two verified 64-byte writes at offset and offset+64,
                    // then an unverified 22-byte write at offset+128.
                    int sectionCount = buf.Length / stepSize;
                    int remainderSectionSize = (buf.Length) % stepSize;
                    for (int i = 0; i < sectionCount; i++)
                    {
                        StringBuilder sb = new StringBuilder();
                        for (int j = 0; j < stepSize; j++)
                        {
                            // X2 produces two uppercase hex digits per byte, so a 64-byte chunk is
                            // 128 characters. The read-back comparison is exact, so the printer's
                            // reply must use the same case.
                            sb.Append(string.Format("{0:X2}", buf[i * stepSize + j]));
                        }
                        string encodedSectionLive = sb.ToString();
                        sCommand = CommandList.CMD_FISCAL_MEMORY_FREE_AREA + "04"
                                + string.Format("{0:0000000000}{1:000}{2}", offset + (i * stepSize), stepSize, encodedSectionLive);
                        responseRead = printer.sendCommandAndResponse(sCommand);

                        if (responseRead.printerResponse != null && !responseRead.printerResponse.Contains("ERR"))
                        {
                            //verifica della corretta esecuzione del comando
                            sCommand = CommandList.CMD_FISCAL_MEMORY_FREE_AREA + "03" + string.Format("{0:0000000000}{1:000}", offset + (i * stepSize), stepSize);
                            responseRead = printer.sendCommandAndResponse(sCommand);

                            // Verification compares the whole reply string, so any extra or
                            // missing character fails the chunk.
                            if (!responseRead.printerResponse.Equals(encodedSectionLive))
                            {
                                fail = true;
                            }
                        }
                        else
                        {
                            fail = true;
                        }
                        if (fail)
                        {
                            break;
                        }
                    }

                    // An empty buffer skips both writes, so only subcommand 01 is sent and the
                    // result depends on it alone.
                    if (!fail && remainderSectionSize > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        for (int j = 0; j < remainderSectionSize; j++)
                        {
                            sb.Append(string.Format("{0:X2}", buf[sectionCount * stepSize + j]));
                        }

                        string encodedSectionLive = sb.ToString();
                        sCommand = CommandList.CMD_FISCAL_MEMORY_FREE_AREA + "04"
                                + string.Format("{0:0000000000}{1:000}{2}", offset + (sectionCount * stepSize), remainderSectionSize, encodedSectionLive);
                        responseRead = printer.sendCommandAndResponse(sCommand);

                        if (responseRead.printerResponse == null || responseRead.printerResponse.Contains("ERR"))
                        {
                            fail = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                fail = true;
            }



            if (!fail)
            {
                isDone = true;
            }
            return isDone;
        }


        /// <summary>
        /// scrittura del file sulla memoria interna
        /// </summary>
        /// <param name="fileName"> nome del file</param>
        /// <param name="data"> contenuto da scrivere</param>
        /// <returns> ritorna true se il file è stato scritto</returns>
        public bool FSysWriteFile(string fileName, string data)
        {
            // Writes text by opening with mode 03 rather than the append mode 05. The file is
            // closed afterwards either way.
            return FSysWriteFileRaw(fileName, data, false);
        }
        /// <summary>
        ///  scrittura del file sulla memoria interna
        /// </summary>
        /// <param name="fileName">nome del file</param>
        /// <param name="data">dati da inserire nel file</param>
        /// <returns>ritorna true se la scrittura è andata a buon fine</returns>
        public bool FSysAppendFile(string fileName, string data)
        {
            // Same as FSysWriteFile, but opens with mode 05, the mode FSysWriteFileRaw picks when
            // append is true.
            return FSysWriteFileRaw(fileName, data, true);
        }



        /// <summary>
        /// Opens fileName, writes data as text in 120-character commands plus one shorter command
        /// for the rest, then closes. The close is sent after the try block, so it goes out even
        /// when the open failed or a write threw, and an exception from that close reaches the
        /// caller. A null fileName throws before the try; a null data throws inside it and returns
        /// false.
        /// </summary>
        private bool FSysWriteFileRaw(string fileName, string data, bool append)
        {
            bool isDone = false;
            String sCommand = "";
            responseRead = new APIReadResponse();

            int lengthFile = fileName.Length;

            try
            {
                string modeFileOpen = "03";
                if (append)
                {
                    modeFileOpen = "05";
                }
                // Open layout is CMD_FILE_OPEN, "00", the two-digit mode, a 3-digit name length
                // and the name. Appending to "log.txt" gives "00" + "05" + "007" + "log.txt" after
                // the prefix.
                sCommand = String.Format("{0}00{1}{2:000}{3}", CommandList.CMD_FILE_OPEN, modeFileOpen, lengthFile, fileName);

                responseRead = printer.sendCommandAndResponse(sCommand);
                if (responseRead.printerResponse != null && !responseRead.printerResponse.Contains("ERR"))
                {
                    isDone = true;
                }
                if (isDone)
                {
                    // Example: 250 characters give writtenDataBlocks 2 and lastDataBlock 10, that
                    // is two commands with length "120" and one with "010".
                    int writtenDataBlocks = data.Length / 120;
                    int lastDataBlock = data.Length % 120;


                    for (int i = 0; i < writtenDataBlocks; i++)
                    {
                        // After a failed write the loop keeps iterating but sends nothing more,
                        // since each step checks isDone first.
                        if (isDone)
                        {
                            sCommand = String.Format("{0}120{1}", CommandList.CMD_FILE_WRITE, data.Substring(i * 120, 120));
                            responseRead = printer.sendCommandAndResponse(sCommand);
                            if (responseRead.printerResponse == null || responseRead.printerResponse.Contains("ERR"))
                            {
                                isDone = false;
                            }
                        }
                    }
                    if (isDone && lastDataBlock > 0)
                    {
                        // The remainder uses the {1:000} length format, so a 10-character tail is
                        // announced as "010".
                        sCommand = String.Format("{0}{1:000}{2}", CommandList.CMD_FILE_WRITE, lastDataBlock, data.Substring(writtenDataBlocks * 120, lastDataBlock));
                        responseRead = printer.sendCommandAndResponse(sCommand);
                        if (responseRead.printerResponse == null || responseRead.printerResponse.Contains("ERR"))
                        {
                            isDone = false;
                        }
                    }
                }

            }
            catch (Exception)
            {
                isDone = false;
            }
            // The close reply is stored in responseRead but does not affect isDone.
            sCommand = CommandList.CMD_FILE_CLOSE;
            responseRead = printer.sendCommandAndResponse(sCommand);

            return isDone;
        }

        /// <summary>
        /// Scrittura del file a blocchi sulla memoria interna
        /// </summary>
        /// <param name="fileName"> nome del file</param>
        /// <param name="buffer"> buffer da scrivere sul file</param>
        /// <param name="append"> se true scrive in append sul file</param>
        /// <param name="open"> se true dobbiamo aprire il file </param>
        /// <returns> ritorna true se la scrittura è andata a buon fine </returns>
        public bool FSysWriteFileBlock(string fileName, byte[] buffer, bool append, bool open)
        {
            // Writes a byte buffer in 1024-byte blocks. Each block is announced with a "7406"
            // command carrying a 4-digit size, then sent as raw bytes through sendCommandRaw. The
            // file is opened first only when open is true (mode 04, or 06 for append), but the
            // close in finally is sent on every call. A null or empty fileName returns false
            // before any command. Other failures, including exceptions, which are logged, return
            // false.
            bool isDone = false;
            String sCommand = "";
            APIReadResponse apiRes;
            bool fail = false;

            if (fileName == null)
            {
                return false;
            }
            if (fileName.Equals(""))
            {
                return false;
            }

            int lengthFile = fileName.Length;

            try
            {
                int length = buffer.Length;

                byte[] buf = new byte[length];

                Array.Copy(buffer, 0, buf, 0, length);

                string modeFileOpen = "04";
                if (append)
                {
                    modeFileOpen = "06";
                }

                if (open)
                {
                    // Command is CMD_FILE_OPEN + "00" + mode + {1:D3} length + name. For example,
                    // "data.bin" with append gives "00" + "06" + "008" + "data.bin".
                    sCommand = String.Format(CommandList.CMD_FILE_OPEN + "00" + "{0}{1:D3}{2}", modeFileOpen, lengthFile, fileName);

                    apiRes = printer.sendCommandAndResponse(sCommand);
                    // The open needs errorCode 0 as well as a reply without "ERR". A null reply
                    // object also fails.
                    if (apiRes == null || apiRes.errorCode != 0 || apiRes.printerResponse.Contains("ERR"))
                    {
                        fail = true;
                    }
                }


                if (!fail)
                {
                    // Example: 2500 bytes give writeblock 2 and last_write_block 452. That means
                    // two "74061024" announcements with 1024 raw bytes each, then "74060452" with
                    // the last 452 bytes.
                    int countBlock = 1024;
                    int writeblock = buffer.Length / 1024;
                    int last_write_block = buffer.Length % 1024;

                    for (int cnt = 0; cnt < writeblock; cnt++)
                    {
                        // Each full block costs 150 ms of sleep on top of the command round trips,
                        // so 100 blocks add 15 seconds.
                        System.Threading.Thread.Sleep(50);
                        byte[] data_tosend = null;
                        {

                            int dimTosend = buf.Length;

                            // The loop only runs when the buffer holds at least 1024 bytes, so
                            // this cap always sets dimTosend to 1024, and the source offset is cnt
                            // * 1024.
                            if (dimTosend > 1024)
                            {
                                dimTosend = 1024;
                            }



                            data_tosend = new byte[dimTosend];
                            Array.Copy(buf, cnt * countBlock, data_tosend, 0, dimTosend);

                        }

                        int _tosending = data_tosend.Length;
                        sCommand = string.Format("7406{0:D4}", _tosending);

                        apiRes = printer.sendCommandAndResponse(sCommand);
                        System.Threading.Thread.Sleep(100);
                        // Raw bytes are sent only after the announcement is accepted with
                        // errorCode 0 and no "ERR". A refused announcement stops all further
                        // blocks.
                        if (apiRes.errorCode == 0 && !apiRes.printerResponse.Contains("ERR"))
                        {



                            printer.sendCommandRaw(data_tosend);
                        }
                        else
                        {
                            fail = true;
                            break;
                        }
                    }

                    // The remainder block follows the same announce-then-send order. It is skipped
                    // when an earlier block failed or when the length is a multiple of 1024.
                    if (!fail && last_write_block > 0)
                    {
                        byte[] data_tosend = null;


                        data_tosend = new byte[last_write_block];
                        Array.Copy(buf, writeblock * countBlock, data_tosend, 0, last_write_block);

                        int _tosending = data_tosend.Length;
                        sCommand = string.Format("7406{0:D4}", _tosending);
                        apiRes = printer.sendCommandAndResponse(sCommand);
                        // The remainder waits 50 ms after its announcement before its raw bytes
                        // are sent.
                        System.Threading.Thread.Sleep(50);

                        if (apiRes.errorCode == 0 && !apiRes.printerResponse.Contains("ERR"))
                        {
                            printer.sendCommandRaw(data_tosend);
                        }
                        else
                        {
                            fail = true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // This method alone logs its exception, through AppLog.LogMessageOnFile, before
                // the finally block closes the file.
                UtilityRTLib.Log.AppLog.LogMessageOnFile(ex.Message);
                fail = true;
            }
            finally
            {
                // finally closes the file on every path after the name check, including calls with
                // open false and failed opens. The close reply is not checked.
                sCommand = CommandList.CMD_FILE_CLOSE;
                apiRes = printer.sendCommandAndResponse(sCommand);
            }

            if (!fail)
            {
                isDone = true;
            }

            return isDone;
        }
        /// <summary>
        /// Funzione ausiliaria per creare una directory sulla memoria interna
        /// </summary>
        /// <param name="dirName">path della directory da creare</param>
        /// <returns></returns>
        public bool FSysCreateDir(string dirName)
        {
            // Creates one directory with CMD_CREATE_DIR + 3-digit length + path, and returns true
            // when the reply text has no "ERR". There is no try block, so exceptions from the
            // printer call reach the caller. FSysInitDir sends the same command but judges by
            // errorCode instead.
            bool isDone = false;
            responseRead = new APIReadResponse();

            int lengthFile = dirName.Length;

            string sCommand = String.Format("{0}{1:000}{2}", CommandList.CMD_CREATE_DIR, lengthFile, dirName);
            responseRead = printer.sendCommandAndResponse(sCommand);

            if (responseRead.printerResponse != null && !responseRead.printerResponse.Contains("ERR"))
            {
                isDone = true;
            }

            return isDone;
        }

        /// <summary>
        /// Funzione ausiliaria per copiare un file sulla memoria interna
        /// </summary>
        /// <param name="source">path del file sorgente</param>
        /// <param name="destination">path del file destinazione</param>
        /// <returns>ritorna 0 se la copia ha successo</returns>
        public int FSysCopyFile(string source, string destination)
        {
            // Copies a file in three commands on CMD_WRAPPER_FILECOPY: "0" with the source path,
            // "1" with the destination path, then "2" alone. ret starts at 3 and drops by one per
            // accepted step, so 0 means success, 3 that the source was refused, 2 the destination,
            // and 1 the final step. An exception leaves the count reached so far, so a null source
            // returns 3.
            int ret = 3;
            String sCommand = "";
            responseRead = new APIReadResponse();

            try
            {
                // Example: source "a.txt" gives CMD_WRAPPER_FILECOPY + "0" + "005" + "a.txt".
                sCommand = String.Format("{0}0{1:000}{2}", CommandList.CMD_WRAPPER_FILECOPY, source.Length, source);

                responseRead = printer.sendCommandAndResponse(sCommand);

                if (responseRead.printerResponse != null && !responseRead.printerResponse.Contains("ERR"))
                {
                    ret--;
                }

                // ret below 3 here means exactly that the source step succeeded. The same pattern
                // gates the third step on ret below 2.
                if (ret < 3)
                {
                    sCommand = String.Format("{0}1{1:000}{2}", CommandList.CMD_WRAPPER_FILECOPY, destination.Length, destination);
                    responseRead = printer.sendCommandAndResponse(sCommand);
                    if (responseRead.printerResponse != null && !responseRead.printerResponse.Contains("ERR"))
                    {
                        ret--;
                    }


                    if (ret < 2)
                    {
                        sCommand = CommandList.CMD_WRAPPER_FILECOPY + "2";
                        responseRead = printer.sendCommandAndResponse(sCommand);

                        if (responseRead.printerResponse != null && !responseRead.printerResponse.Contains("ERR"))
                        {
                            ret--;
                        }

                    }
                }
            }
            catch (Exception)
            {
            }

            return ret;
        }

        /// <summary>
        /// Funzione ausiliaria che legge un file dalla memoria interna
        /// </summary>
        /// <param name="fileName">path del file da leggere</param>
        /// <returns>ritorna la stringa del file</returns>
        public string FSysReadFile(string fileName)
        {
            // Reads a named file as text. It opens with "00" plus mode "01", the same layout the
            // write methods use, reads 120-character blocks and appends each reply from index 3 on
            // until a null or "ERR" reply, then closes. A null fileName throws before the try. An
            // exception inside the try returns what was read and skips the close.
            String strReply = "";
            responseRead = new APIReadResponse();
            String sCommand;
            bool continue_while = false;
            int lengthFile = fileName.Length;

            try
            {
                sCommand = String.Format("{0}0001{1:000}{2}", CommandList.CMD_FILE_OPEN, lengthFile, fileName);

                responseRead = printer.sendCommandAndResponse(sCommand);

                if (responseRead.printerResponse != null && !responseRead.printerResponse.Contains("ERR"))
                {
                    continue_while = true;
                }


                // A failed open leaves the loop unentered, but the close below is still sent.
                while (continue_while)
                {
                    sCommand = CommandList.CMD_FILE_READ + "120";
                    responseRead = printer.sendCommandAndResponse(sCommand);

                    if (responseRead.printerResponse != null && !responseRead.printerResponse.Contains("ERR"))
                    {
                        if (responseRead.printerResponse.Length > 3)
                        {
                            strReply += responseRead.printerResponse.Substring(3);
                        }
                    }
                    else
                    {
                        continue_while = false;
                    }
                }
                sCommand = CommandList.CMD_FILE_CLOSE;
                responseRead = printer.sendCommandAndResponse(sCommand);
            }
            catch (Exception)
            {
            }
            return strReply;
        }

        /// <summary>
        /// Funzione ausiliaria che legge il file status
        /// </summary>
        /// <returns>ritorna il file status in formato array</returns>
        public List<String> FSysReadFilePrnStatusAsArray()
        {
            // Reads the status file through FSysReadFilePrnStatus, parses it with INIFile and
            // returns the first section's properties as "key|value" strings in their stored order;
            // a property X=1 becomes "X|1". Later sections are ignored. Empty text returns an
            // empty list, and text with no sections returns the empty section-name list.
            String strFileStatus = FSysReadFilePrnStatus();
            List<String> listFileStatus = new List<String>();

            if (strFileStatus == null || strFileStatus == "")
            {
                return listFileStatus;
            }

            INIFile fileStatus = new INIFile(strFileStatus);

            listFileStatus = fileStatus.getAllSectionNames();

            if (listFileStatus.Count > 0)
            {
                // The list first received the section names and is cleared before reuse, so no
                // section name ends up in the result.
                listFileStatus.Clear();
                for (int countProperty = 0; countProperty < fileStatus.listSections[0].properties.Count; countProperty++)
                {
                    listFileStatus.Add(fileStatus.listSections[0].properties[countProperty].key + "|" + fileStatus.listSections[0].properties[countProperty].value);
                }
            }

            return listFileStatus;
        }

        /// <summary>
        /// funzione ausiliaria che legge il file status dal sistema
        /// </summary>
        /// <returns>ritorna il file status</returns>
        public String FSysReadFilePrnStatus()
        {
            // Reads the printer status file. It opens with the fixed argument "0901", which names
            // no file, then reads 120-character blocks and appends each reply from index 3 on
            // until a null or "ERR" reply. The close sits after the try block, so it is sent even
            // after an exception, and an exception from the close itself reaches the caller.
            String strReply = "";
            String sCommand;
            bool continue_while = false;
            responseRead = new APIReadResponse();

            try
            {
                sCommand = CommandList.CMD_FILE_OPEN + "0901";

                responseRead = printer.sendCommandAndResponse(sCommand);

                if (responseRead.printerResponse != null && !responseRead.printerResponse.Contains("ERR"))
                {
                    continue_while = true;
                }

                while (continue_while)
                {
                    sCommand = String.Format("{0}120", CommandList.CMD_FILE_READ);
                    responseRead = printer.sendCommandAndResponse(sCommand);

                    if (responseRead.printerResponse != null && !responseRead.printerResponse.Contains("ERR"))
                    {
                        if (responseRead.printerResponse.Length > 3)
                        {
                            strReply += responseRead.printerResponse.Substring(3);
                        }
                    }
                    else
                    {
                        continue_while = false;
                    }
                }
            }
            catch (Exception)
            {

            }

            sCommand = CommandList.CMD_FILE_CLOSE;
            responseRead = printer.sendCommandAndResponse(sCommand);
            return strReply;
        }

        /// <summary>
        /// funzione ausiliaria che effetua il seek in un file 
        /// </summary>
        /// <param name="fileName">nome del file</param>
        /// <param name="offset">offset da cui iniziare il seek</param>
        /// <param name="onlyRead">solo lettura del file</param>
        /// <param name="append">scrittura in append</param>
        /// <returns>restituisce la stringa del file</returns>
        public String FSysSeekFile(string fileName, int offset, bool onlyRead, bool append)
        {
            // Opens fileName and moves to offset, leaving the file open for later calls on
            // success. It returns the text of the last reply, or null for a null or empty name.
            // Mode is 02 when onlyRead is true (append is then ignored), otherwise 04, or 06 with
            // append. Success is judged by errorCode only, not by "ERR" in the text.
            responseRead = new APIReadResponse();

            if (fileName == null)
            {
                return null;
            }
            if (fileName.Equals(""))
            {
                return null;
            }

            int lengthFile = fileName.Length;

            try
            {
                string open_mode = "02";

                if (!onlyRead)
                {
                    open_mode = "04";
                    if (append)
                    {
                        open_mode = "06";
                    }
                }

                String sCommand = String.Format(CommandList.CMD_FILE_OPEN + "00" + "{0}{1:D3}{2}", open_mode, lengthFile, fileName);

                responseRead = printer.sendCommandAndResponse(sCommand);

                if (responseRead != null && responseRead.errorCode == 0)
                {
                    // Seek layout is "7401", the 10-digit offset, then a fixed trailing "1".
                    // Offset 512 gives "740100000005121".
                    sCommand = String.Format("7401{0:D10}1", offset);
                    responseRead = printer.sendCommandAndResponse(sCommand);
                }

                // This checks whichever reply came last, so a failed open (no seek sent) and a
                // failed seek both lead to a close sent through sendCommand rather than
                // sendCommandAndResponse.
                if (responseRead.errorCode != 0)
                {
                    printer.sendCommand(CommandList.CMD_FILE_CLOSE);
                }
            }
            catch (Exception)
            {

            }

            return responseRead.printerResponse;
        }



        /// <summary>
        /// funzione ausiliaria per la lettura dell'index
        /// </summary>
        /// <param name="fileName"> path del file da aprire</param>
        /// <returns> ritorna il file </returns>
        public byte[] FSysGetIndexScn(string fileName)
        {
            // Sends no open of its own, so it reads from a file opened earlier, for example by
            // FSysSeekFile. It sends CMD_FILE_READ + "004", takes the 8 reply characters after the
            // 3-character prefix and passes them to GeneralFunctions.hexToBytes. fileName is only
            // checked for null or empty. The close in finally runs on every path after that check.
            List<byte> data = new List<byte>();
            responseRead = new APIReadResponse();

            if (fileName == null)
            {
                return null;
            }
            if (fileName.Equals(""))
            {
                return null;
            }

            int lengthFile = fileName.Length;


            try
            {

                string sCommand = CommandList.CMD_FILE_READ + "004";

                // A reply shorter than 11 characters makes Substring throw. The catch leaves data
                // empty, so the method returns an empty array rather than null.
                byte[] retCmd = GeneralFunctions.hexToBytes(printer.sendCommandAndResponse(sCommand).printerResponse.Substring(3, 8));
                if (retCmd != null && retCmd.Length > 3)
                {
                    // Bytes are kept when there are more than 3 and they are not a 5-byte value
                    // starting with 'E', 'R', 'R'. A 4-byte result always passes.
                    if (retCmd.Length != 5 || !(retCmd[0] == 'E' && retCmd[1] == 'R' && retCmd[2] == 'R'))
                    {

                        for (int i = 0; i < retCmd.Length; i++)
                        {
                            data.Add(retCmd[i]);
                        }

                    }
                }
            }
            catch (Exception)
            {

            }

            finally
            {
                String sCommand = CommandList.CMD_FILE_CLOSE;
                responseRead = printer.sendCommandAndResponse(sCommand);
            }



            // Copies the collected bytes into an array. With nothing collected, the result has
            // length 0.
            int index = 0;
            byte[] b = new byte[data.Count];

            foreach (byte val in data)
            {
                b[index++] = val;
            }


            return b;
        }

        /// <summary>
        /// Funzione ausiliaria per la scrittura del file sulla memoria interna
        /// </summary>
        /// <param name="fileName">path del file da scrivere</param>
        /// <param name="buffer">buffer da inserire nel file</param>
        /// <param name="offset">offset dove iniziare la scrittura</param>
        /// <param name="append">se true scrive in append</param>
        /// <param name="open">se true apre il file</param>
        /// <returns>ritorna true se la scrittura ha successo</returns>
        public bool FSysWriteFileRawByteHex(string fileName, byte[] buffer, int offset, bool append, bool open)
        {
            // Writes buffer to fileName as hex text, in 60-byte "7405" commands plus one shorter
            // command for the rest. It opens the file first only when open is true (mode 04, or 06
            // for append). Unlike FSysWriteFileBlock, no raw bytes or pauses are used, and each
            // command carries its own data. A null or empty fileName returns false before any
            // command; any error reply, nonzero errorCode or exception returns false.
            bool isDone = false;
            String sCommand = "";
            APIReadResponse apiResponse;
            bool fail = false;

            if (fileName == null)
            {
                return false;
            }
            if (fileName.Equals(""))
            {
                return false;
            }

            int lengthFile = fileName.Length;

            try
            {
                int length = buffer.Length;
                byte[] buf = new byte[length];
                Array.Copy(buffer, 0, buf, 0, length);

                string modeFileOpen = "04";
                if (append)
                {
                    modeFileOpen = "06";
                }


                if (open)
                {
                    // Open layout matches FSysWriteFileBlock: CMD_FILE_OPEN, "00", mode, {1:D3}
                    // name length, then the name.
                    sCommand = String.Format(CommandList.CMD_FILE_OPEN + "00{0}{1:D3}{2}", modeFileOpen, lengthFile, fileName);
                    apiResponse = printer.sendCommandAndResponse(sCommand);
                    if (apiResponse == null ||
                          apiResponse.errorCode != 0 || apiResponse.printerResponse.Contains("ERR"))
                    {
                        fail = true;
                    }
                }

                if (!fail)
                {
                    int countBlock = 60;
                    // Example: 130 bytes give writeblock 2 and last_write_block 10. That means two
                    // commands of "7405060" + 120 hex characters, then "7405010" + 20 hex
                    // characters.
                    int writeblock = buf.Length / 60;
                    int last_write_block = buf.Length % 60;

                    for (int cnt = 0; cnt < writeblock; cnt++)
                    {

                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        for (int j = 0; j < countBlock; j++)
                        {
                            sb.Append(string.Format("{0:X2}", buf[cnt * countBlock + j]));
                        }

                        string encodedSectionLive = sb.ToString();

                        // The count is the hex length halved, which for a full block is always 60.
                        // The remainder passes last_write_block directly, which is the same
                        // quantity.
                        sCommand = string.Format("7405{0:D3}{1}", encodedSectionLive.Length / 2, encodedSectionLive);

                        apiResponse = printer.sendCommandAndResponse(sCommand);

                        if (apiResponse == null || (apiResponse.errorCode != 0) || apiResponse.printerResponse.Contains("ERR"))
                        {
                            fail = true;
                        }

                        if (fail)
                        {
                            break;
                        }

                    }



                    if (!fail && last_write_block > 0)
                    {

                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        for (int j = 0; j < last_write_block; j++)
                        {
                            sb.Append(string.Format("{0:X2}", buf[writeblock * countBlock + j]));
                        }

                        string encodedSectionLive = sb.ToString();
                        sCommand = string.Format("7405{0:D3}{1}", last_write_block, encodedSectionLive);
                        apiResponse = printer.sendCommandAndResponse(sCommand);

                        if (apiResponse == null || (apiResponse.errorCode != 0) || apiResponse.printerResponse.Contains("ERR"))
                        {
                            fail = true;
                        }
                    }


                }
            }
            catch (Exception)
            {
                fail = true;
            }
            finally
            {
                // The file is closed in finally even if opening or writing failed; its reply is read,
                // or the next command would take it for its own.
                sCommand = CommandList.CMD_FILE_CLOSE;
                printer.sendCommandAndResponse(sCommand);
            }

            if (!fail)
            {
                isDone = true;
            }

            return isDone;
        }

        /// <summary>
        /// Funzione ausiliaria per la creazione di una directory
        /// </summary>
        /// <param name="path">path della directory</param>
        /// <returns>ritorna il risultato dell'esecuzione</returns>
        public bool FSysInitDir(string path)
        {
            // Creates a directory with the same command layout as FSysCreateDir, but treats only
            // errorCode 0 as success and ignores the reply text. It has no try block or null
            // check, so a null path, a null reply object or a failing printer call throws to the
            // caller.
            bool isDone = false;
            String sCommand = "";
            APIReadResponse retRes;

            sCommand = String.Format("{0}{1:D3}{2}", CommandList.CMD_CREATE_DIR, path.Length, path);
            retRes = printer.sendCommandAndResponse(sCommand);
            if (retRes.errorCode == 0)
            {
                isDone = true;
            }

            return isDone;
        }
        #endregion
    }
}
