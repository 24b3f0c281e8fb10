namespace UtilityRTLib.Dao
{
    /// <summary>
    /// Kind of lottery receipt: a sale, a refund (reso) or a void (annullo).
    /// </summary>
    public enum LotteryTicketType
    {
        SALE = 0,
        REFUND = 1,
        VOID = 2
    }

    public class LotteryItemRow
    {
        public static string castToTicketTypeString(LotteryTicketType type)
        {
            return type.ToString();
        }

        public static LotteryTicketType castToStringTicketType(string type)
        {
            LotteryTicketType result;
            return System.Enum.TryParse(type, out result) ? result : LotteryTicketType.SALE;
        }
    }

    /// <summary>
    /// Outcome code and description the lottery service gave for one receipt.
    /// </summary>
    public class LotteryResponseSC
    {
        private string codice;
        private string descrizione;

        public LotteryResponseSC(string codice, string descrizione)
        {
            this.codice = codice;
            this.descrizione = descrizione;
        }

        public string getCodice() { return codice; }
        public string getDescrizione() { return descrizione; }
    }
}
