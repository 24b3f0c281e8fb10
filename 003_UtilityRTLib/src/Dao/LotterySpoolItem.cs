/*
 * Carries one lottery receipt through the LotteryRemoteSpool table as a plain record: get/set
 * method pairs over private fields, with no logic besides the text form of the RA date. Status
 * holds one of the six constants, from TMP_TO_WRITE to SENT. Nothing here checks that value or the
 * order in which the states follow each other. Text fields start as empty strings, dateTimeRA
 * starts at midnight on the first day of year 1, and the operation type starts at SALE. A newly
 * created item therefore already reads as a sale with no RA date.
 */
using System;

namespace UtilityRTLib.Dao
{
    /// <summary>
    /// One row of the LotteryRemoteSpool table: a lottery receipt record read from the printer
    /// (RowFile is its offset in the printer's file of 216-byte records) and its sending state.
    /// </summary>
    public class LotterySpoolItem
    {
        /// <summary>
        /// Status values, stored as plain ints through setStatus; any int is accepted.
        /// </summary>
        public const int TMP_TO_WRITE = 0;
        public const int TMP_WROTE = 1;
        public const int TO_SEND = 2;
        public const int EXPORT_PACKAGE = 3;
        public const int PROCESSING = 4;
        /// <summary>
        /// Answered by the lottery service: ResponseCode holds the receipt's outcome.
        /// </summary>
        public const int SENT = 5;

        /// <summary>
        /// Empty instead of null, so a getter returns null only after its setter was given null.
        /// </summary>
        private string signedXML = "";
        private string unsignedXML = "";
        private string rawJSON = "";
        private string environment = "";
        private string idResponse = "";
        private string numTicket = "";
        private string numClosure = "";
        private string responseXML = "";
        private string responseExitCode = "";
        private string responseCode = "";
        private string responseDesc = "";
        private string numTicketRA = "";
        private string numClosureRA = "";
        private string serialDevice = "";
        /// <summary>
        /// Row identifiers; parentID links to another row's id value.
        /// </summary>
        private int id;
        private int status;
        private int parentID;
        private int sendCounter;
        /// <summary>
        /// Offset of the record within the printer's file.
        /// </summary>
        private int rowFile;
        private DateTime dateTime;
        private DateTime dateTimeEdit;
        /// <summary>
        /// Default RA date: midnight on the first day of year 1, which gives the text form shown at
        /// getDateTimeRAString.
        /// </summary>
        private DateTime dateTimeRA = new DateTime(1, 1, 1, 0, 0, 0);
        /// <summary>
        /// SALE is also the value castToStringTicketType falls back to for text it cannot parse.
        /// </summary>
        private LotteryTicketType operationType = LotteryTicketType.SALE;

        public string getSignedXML() { return signedXML; }
        public void setSignedXML(string value) { signedXML = value; }
        public string getUnsignedXML() { return unsignedXML; }
        public void setUnsignedXML(string value) { unsignedXML = value; }
        public string getRawJSON() { return rawJSON; }
        public void setRawJSON(string value) { rawJSON = value; }
        public string getEnvironment() { return environment; }
        public void setEnvironment(string value) { environment = value; }
        public string getIdResponse() { return idResponse; }
        public void setIdResponse(string value) { idResponse = value; }
        public string getNumTicket() { return numTicket; }
        public void setNumTicket(string value) { numTicket = value; }
        public string getNumClosure() { return numClosure; }
        public void setNumClosure(string value) { numClosure = value; }
        public string getResponseXML() { return responseXML; }
        public void setResponseXML(string value) { responseXML = value; }
        public string getResponseExitCode() { return responseExitCode; }
        public void setResponseExitCode(string value) { responseExitCode = value; }
        public string getResponseCode() { return responseCode; }
        public void setResponseCode(string value) { responseCode = value; }
        public string getResponseDesc() { return responseDesc; }
        public void setResponseDesc(string value) { responseDesc = value; }
        public string getNumTicketRA() { return numTicketRA; }
        public void setNumTicketRA(string value) { numTicketRA = value; }
        public string getNumClosureRA() { return numClosureRA; }
        public void setNumClosureRA(string value) { numClosureRA = value; }
        public string getSerialDevice() { return serialDevice; }
        public void setSerialDevice(string value) { serialDevice = value; }
        public int getId() { return id; }
        public void setId(int value) { id = value; }
        public int getStatus() { return status; }
        public void setStatus(int value) { status = value; }
        public int getParentID() { return parentID; }
        public void setParentID(int value) { parentID = value; }
        public int getSendCounter() { return sendCounter; }
        public void setSendCounter(int value) { sendCounter = value; }
        public int getRowFile() { return rowFile; }
        public void setRowFile(int value) { rowFile = value; }
        public void setDateTime(DateTime value) { dateTime = value; }
        public DateTime getDateTimeEdit() { return dateTimeEdit; }
        public void setDateTimeEdit(DateTime value) { dateTimeEdit = value; }
        /// <summary>
        /// The RA date is read back only as text, in the order seconds, minutes, hours, day, month,
        /// four-digit year. For example, a time of 14:05:30 gives 300514 as the first six digits.
        /// </summary>
        public void setDateTimeRA(DateTime value) { dateTimeRA = value; }
        /// <summary>
        /// "00000001010001" when no date was set.
        /// </summary>
        public string getDateTimeRAString() { return dateTimeRA.ToString("ssmmHHddMMyyyy"); }
        public LotteryTicketType getOperationType() { return operationType; }
        public void setOperationType(LotteryTicketType value) { operationType = value; }
    }
}
