// Printer stand-in: the receipts lottery. It keeps the lottery settings (the lottery code of the next
// receipts, enabled, the programmed activation date) and writes the record of each test receipt to
// its lottery file as the printer does: one 216-byte ASCII record appended to LOTTERY_FILE (layout in
// 003's LotterySplash), their number in LOTTERY_INDEX (4 bytes, most significant first). The program
// reads and updates the records through the file commands (Printer.Files). Commands:
// 7501/7502/7503 {closures from, to:D4}{documents from, to:D4} report of the accepted / suspended /
// refused records (reply: how many), 7504 same range: refused records deleted, 7505 {code} lottery
// code, 7506 state (reply {enabled 0/1}{ddMMyy programmed, 000000 none}), 7507 {same} set state,
// 9001 test sale, 9002/9003 {closure:D4}{document:D4}{ddMMyy} test refund / void of that sale.
using System;
using System.Text;

namespace PrinterStandIn
{
    partial class Printer
    {
        const string LOTTERY_FILE = "mmc:0:\\LOTTERY\\LOTTERY.DAT", LOTTERY_INDEX = "mmc:0:\\LOTTERY\\INDEX.SCN";
        const int LOTTERY_ROW = 216;

        string lotteryCode = "";
        string lotteryState = "0000000";
        /// <summary>Closure the document numbers count in, and the last document number.</summary>
        int lotteryDocZ = -1, lotteryDoc = 0;

        void RegisterLottery()
        {
            Handlers["7505"] = message => { lotteryCode = message.Substring(4); return ""; };
            Handlers["7506"] = message => lotteryState;
            Handlers["7507"] = message => { lotteryState = message.Substring(4, 7); return ""; };
            Handlers["9001"] = message => LotteryReceipt('0', "");
            Handlers["9002"] = message => LotteryReceipt('1', message.Substring(4, 14));
            Handlers["9003"] = message => LotteryReceipt('2', message.Substring(4, 14));
            Handlers["7501"] = message => LotteryRecords(message, "A", ' ');
            Handlers["7502"] = message => LotteryRecords(message, "01", ' ');
            Handlers["7503"] = message => LotteryRecords(message, "R", ' ');
            Handlers["7504"] = message => LotteryRecords(message, "R", 'D');
        }

        /// <summary>Appends the record of a receipt of type 0 sale, 1 refund, 2 void; reply {closure:D4}{document:D4}.</summary>
        string LotteryReceipt(char type, string reference)
        {
            if (lotteryDocZ != ZNumber + 1)
            {
                lotteryDocZ = ZNumber + 1;
                lotteryDoc = 0;
            }
            lotteryDoc++;
            DayOpen = true;
            string referenced = reference.Length == 0 ? "" : reference.Substring(0, 12) + "20" + reference.Substring(12, 2);
            string row = "0     " + type + lotteryDocZ.ToString("D4") + lotteryDoc.ToString("D4")
                + DateTime.Now.ToString("ddMMyyyyHHmmss") + lotteryCode.PadRight(8).Substring(0, 8)
                + SerialNumber.PadRight(11) + "0000000100" + referenced;

            byte[] old;
            Files.TryGetValue(LOTTERY_FILE, out old);
            old = old ?? new byte[0];
            byte[] file = new byte[old.Length + LOTTERY_ROW];
            Array.Copy(old, file, old.Length);
            Encoding.ASCII.GetBytes(row.PadRight(LOTTERY_ROW)).CopyTo(file, old.Length);
            Files[LOTTERY_FILE] = file;
            int count = file.Length / LOTTERY_ROW;
            Files[LOTTERY_INDEX] = new byte[] { (byte)(count >> 24), (byte)(count >> 16), (byte)(count >> 8), (byte)count };
            Dirs.Add("mmc:0:\\LOTTERY");
            return lotteryDocZ.ToString("D4") + lotteryDoc.ToString("D4");
        }

        /// <summary>Records in the message's range whose state is one of states (set to newState unless blank); reply their number.</summary>
        string LotteryRecords(string message, string states, char newState)
        {
            int fromZ = int.Parse(message.Substring(4, 4)), toZ = int.Parse(message.Substring(8, 4));
            int fromDoc = int.Parse(message.Substring(12, 4)), toDoc = int.Parse(message.Substring(16, 4));
            byte[] file;
            int count = 0;
            if (Files.TryGetValue(LOTTERY_FILE, out file))
            {
                for (int offset = 0; offset + LOTTERY_ROW <= file.Length; offset += LOTTERY_ROW)
                {
                    int z = int.Parse(Encoding.ASCII.GetString(file, offset + 7, 4));
                    int doc = int.Parse(Encoding.ASCII.GetString(file, offset + 11, 4));
                    if (states.IndexOf((char)file[offset]) < 0 || z < fromZ || z > toZ || doc < fromDoc || doc > toDoc)
                        continue;
                    count++;
                    if (newState != ' ')
                        file[offset] = (byte)newState;
                }
            }
            return count.ToString("D4");
        }
    }
}
