using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public partial class EInvoiceContainerService
    {
        /// <summary>The reasons an invoice response may give (UNCL 4343 status clarification reasons), PPD for a part payment.</summary>
        private static readonly string[] ResponseReasonCodes = { "NON", "REF", "LEG", "REC", "QUA", "DEL", "PRI", "QTY", "ITM", "PAY", "UNR", "FIN", "PPD", "OTH" };

        /// <summary>
        /// Whether the response code suits the status: a rejection (RE), a query (UQ) or a conditional acceptance (CA) must say why with a
        /// reason code; the other statuses may leave it out, and any code given must be a known reason.
        /// </summary>
        private static bool IsValidResponseCode(string statusCode, string responseCode)
        {
            if (string.IsNullOrEmpty(responseCode))
            {
                return statusCode != "RE" && statusCode != "UQ" && statusCode != "CA";
            }

            return ResponseReasonCodes.Contains(responseCode);
        }
    }
}
