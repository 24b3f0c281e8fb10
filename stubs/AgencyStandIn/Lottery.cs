// Tax agency replacement: the receipts lottery service. POST /lotteria/scontrini takes a package of
// lottery receipts {"dispositivo": id, "documenti": [{"id", "tipo", "chiusura", "numero", "dataOra",
// "codiceLotteria", "importo", ("chiusuraRif", "numeroRif", "dataRif")}]} and answers each receipt:
// "AC" accepted (a device registered at census, a lottery code of 8 capital letters or digits),
// "SC" already received (same device, type, closure and number), otherwise refused with LT01 (lottery
// code not well formed) or LT02 (device not registered). It keeps every receipt with its outcome.
// Answer: {"idRicevuta", "esito" ("AC" when every receipt is accepted, else "KO"), "documenti": [{"id", "codice", "descrizione"}]}.
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace AgencyStandIn
{
    partial class Agency
    {
        /// <summary>Lottery receipts received, by "device|type|closure|number": the receipt and its outcome code.</summary>
        readonly Dictionary<string, JsonNode> LotteryReceipts = new Dictionary<string, JsonNode>();
        int lotteryReceipt = 0;

        void RegisterLottery()
        {
            Routes["POST /lotteria/scontrini"] = request =>
            {
                JsonNode package = JsonNode.Parse(request.Body);
                string device = (string)package["dispositivo"];
                JsonArray outcomes = new JsonArray();
                bool allAccepted = true;
                foreach (JsonNode doc in package["documenti"].AsArray())
                {
                    string key = device + "|" + doc["tipo"] + "|" + doc["chiusura"] + "|" + doc["numero"];
                    string code = "AC", description = "Accettato";
                    if (LotteryReceipts.ContainsKey(key) && (string)LotteryReceipts[key]["codice"] == "AC")
                    {
                        code = "SC";
                        description = "Scontrino gia' ricevuto";
                    }
                    else if (!Regex.IsMatch((string)doc["codiceLotteria"] ?? "", "^[A-Z0-9]{8}$"))
                    {
                        code = "LT01";
                        description = "Codice lotteria non valido";
                    }
                    else if (!Devices.ContainsKey(device))
                    {
                        code = "LT02";
                        description = "Dispositivo non censito";
                    }
                    allAccepted &= code == "AC" || code == "SC";
                    if (code != "SC")
                    {
                        JsonNode kept = doc.DeepClone();
                        kept["codice"] = code;
                        LotteryReceipts[key] = kept;
                    }
                    outcomes.Add(new JsonObject { ["id"] = doc["id"].DeepClone(), ["codice"] = code, ["descrizione"] = description });
                }
                lotteryReceipt++;
                JsonObject answer = new JsonObject
                {
                    ["idRicevuta"] = "LOT" + lotteryReceipt.ToString("D8"),
                    ["esito"] = allAccepted ? "AC" : "KO",
                    ["documenti"] = outcomes
                };
                return new Response(200, answer.ToJsonString(), "application/json");
            };
        }
    }
}
