// Stand-in for the business layer's online payment (PurplePay) batch messages (VALNEVIK.Huxley.BusinessLayer.Framework.Payments).
using System.Collections.Generic;

namespace VALNEVIK.Huxley.BusinessLayer.Framework.Payments
{
    public class PurplePayEvent
    {
        public PurplePayEvent(string updateableResourceId, string companyName, string accountName, string targetEnvironment, string processingDate,
            string narration, string particulars, string eventId, decimal amount, string clientName, string clientReference, List<PayeeBankAccountLine> lines)
        {
            CompanyId = updateableResourceId;
            CompanyName = companyName;
            AccountName = accountName;
            TargetEnvironment = targetEnvironment;
            ProcessingDate = processingDate;
            Narration = narration;
            Particulars = particulars;
            EventId = eventId;
            Amount = amount;
            ClientName = clientName;
            ClientReference = clientReference;
            Lines = lines;
        }

        public string CompanyId { get; private set; }
        public string CompanyName { get; private set; }
        public string AccountName { get; private set; }
        public string TargetEnvironment { get; private set; }
        public string ProcessingDate { get; private set; }
        public string Narration { get; private set; }
        public string Particulars { get; private set; }
        public string EventId { get; private set; }
        public decimal Amount { get; private set; }
        public string ClientName { get; private set; }
        public string ClientReference { get; private set; }
        public List<PayeeBankAccountLine> Lines { get; private set; }
    }

    public class PayeeBankAccountLine
    {
        public PayeeBankAccountLine(int cardId, string payeeName, string type, string date, decimal amount, string bsb, string accountName,
            string accountNumber, string reference, string particulars, string code, string memo, string abn)
        {
            CardId = cardId;
            PayeeName = payeeName;
            Type = type;
            Date = date;
            Amount = amount;
            Bsb = bsb;
            AccountName = accountName;
            AccountNumber = accountNumber;
            Reference = reference;
            Particulars = particulars;
            Code = code;
            Memo = memo;
            Abn = abn;
        }

        public int CardId { get; private set; }
        public string PayeeName { get; private set; }
        public string Type { get; private set; }
        public string Date { get; private set; }
        public decimal Amount { get; private set; }
        public string Bsb { get; private set; }
        public string AccountName { get; private set; }
        public string AccountNumber { get; private set; }
        public string Reference { get; private set; }
        public string Particulars { get; private set; }
        public string Code { get; private set; }
        public string Memo { get; private set; }
        public string Abn { get; private set; }
    }

    public class PurplePayBatchResponse
    {
        public PurplePayLink selfLink { get; set; }
    }

    public class PurplePayLink
    {
        public string Url { get; set; }
    }
}
