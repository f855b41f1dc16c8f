/*
 * Builds one pay bill event from a group of import records and adds one event line per record.
 * Columns are matched by mapping property name. Event-level fields such as card, account, event
 * id, memo, texts, date and delivery intention come either from the first non-empty value across
 * records or from the first record only. Purchase number and amount are read for each line. Every
 * line is posted to the company's default pay-bill account, and the event date starts as today
 * unless a date column sets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Creditors;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.CreditorService;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    internal class PayBillFormatter : MultilineImportFormatter<API.Entities.IPayBillEvent>
    {
        /// <summary>
        /// Used to create the event service for new lines and to read the default pay-bill account.
        /// </summary>
        private readonly ISAPICompanyFile _companyFile;

        internal PayBillFormatter(ISAPICompanyFile companyFile, IDataCache dataCache)
            :base(dataCache)
	    {
		    _companyFile = companyFile;
	    }

        /// <summary>
        /// Each record in data becomes one line, with the mappings applied in sequence to that
        /// record's fields.
        /// </summary>
        public override API.Entities.IPayBillEvent SetEntity(API.Entities.IPayBillEvent entity, 
            IEnumerable<IRecord> data, 
            System.Collections.Generic.IEnumerable<PropertyMapping> mappings, 
            DuplicateCheckMode mode,
            IdentifyBy identifyBy)
        {
            var eventService = _companyFile.Application.CreateService<IPayBillEventService>(_companyFile);
            // Counts the records already processed; the header-only cases below act only while it
            // is 0, that is, on the first record.
            var lineNo = 0;
            // Read once and given to every line after that line's mappings run.
            var AccountId = _companyFile.DefaultAccountSettingsService.GetDefaultAccount(API.Entities.DefaultAccountSettingType.PayBill).AccountId;

            ((API.Entities.IBusinessDocument)entity).DateOccurred = DateUtility.TodayForServices();
            
            foreach (var item in data)
            {
                // Address parts are reset for each record, so a later record with any address text
                // replaces the event address built from earlier records.
                var address = new[] { "", "", "", "" };
                var lineItem = eventService.GetNewEventLine();

                foreach (var mapping in mappings)
                {
                    var value = item.Fields[mapping.ColumnNumber];
                    switch (mapping.Property)
                    {
                        // Inside this switch, break and continue both move on to the next mapping,
                        // because nothing follows the switch in the loop. The three card columns
                        // share one target: the first non-empty value across all records sets
                        // CardId, and later values are ignored.
                        case "LastName":
                        case "RecordId":
                        case "CardId":
                            if (string.IsNullOrEmpty(value))
                                break;

                            if (entity.CardId.HasValue) continue;
                            entity.CardId = value.ToInteger();
                            break;

                        case "Address1":
                            // Within a record, only the first non-empty value mapped to each
                            // address slot is kept.
                            if (!string.IsNullOrEmpty(address[0]) || string.IsNullOrEmpty(value)) continue;
                            address[0] = value;
                            break;
                        case "Address2":
                            if (!string.IsNullOrEmpty(address[1]) || string.IsNullOrEmpty(value)) continue;
                            address[1] = value;
                            break;
                        case "Address3":
                            if (!string.IsNullOrEmpty(address[2]) || string.IsNullOrEmpty(value)) continue;
                            address[2] = value;
                            break;
                        case "Address4":
                            if (!string.IsNullOrEmpty(address[3]) || string.IsNullOrEmpty(value)) continue;
                            address[3] = value;
                            break;

                        case "AccountId":
                            if (string.IsNullOrEmpty(value))
                                break;

                            // As with the card, the first non-empty account value across all
                            // records wins.
                            if (entity.AccountId.HasValue)
                                continue;
                            entity.AccountId = value.ToInteger();
                            break;

                        case "EventId":
                            if (lineNo > 0 || string.IsNullOrEmpty(value)) continue;
                            ((API.Entities.IBusinessDocument)entity).EventId = value;
                            break;

                        // When the first record's memo is empty, the event gets a fixed default
                        // memo. This happens only if a Memo column is mapped.
                        case "Memo":
                            if (lineNo > 0) continue;
                            if (!string.IsNullOrEmpty(value))
                            {
                                entity.Memo = value;
                            }
                            else
                            {
                                entity.Memo = "Imported Pay Bill";
                            }
                            break;

                        case "ChequeAlreadyPrinted":
                            if(lineNo > 0) continue;
                            // Any non-empty text counts as already printed, so "N" or "0" also
                            // sets it to true.
                            entity.ChequeAlreadyPrinted = !string.IsNullOrEmpty(value);
                            break;

                        // Several column names feed each text field. Among the aliases, the last
                        // non-empty one in mapping order wins, on the first record only.
                        case "Text01":
                        case "Particulars":
                        case "StatementText":
                            if (lineNo > 0 || string.IsNullOrEmpty(value)) continue;
                            entity.Text01 = value;
                            break;
                        case "Text02":
                        case "Code":
                            if (lineNo > 0 || string.IsNullOrEmpty(value)) continue;
                            entity.Text02 = value;
                            break;
                        case "Text03":
                        case "Reference":
                            if (lineNo > 0 || string.IsNullOrEmpty(value)) continue;
                            entity.Text03 = value;
                            break;
                        // An empty or unparseable date falls back to today.
                        case "DateOccurred":
                            if (lineNo > 0) continue;
                            ((API.Entities.IBusinessDocument)entity).DateOccurred = value.ToDateTime() ?? DateUtility.TodayForServices();
                            break;
                        case "DeliveryIntention":
                            if (lineNo > 0) continue;
                            // Matching is case-sensitive. Only E, B and A select Template,
                            // Recurring and Approve; any other text, including an empty cell,
                            // means Print.
                            switch (value)
                            {
                                case "E":
                                    entity.DocumentActionIntended = API.Enums.DocumentAction.Template;
                                    break;
                                case "B":
                                    entity.DocumentActionIntended = API.Enums.DocumentAction.Recurring;
                                    break;
                                case "A":
                                    entity.DocumentActionIntended = API.Enums.DocumentAction.Approve;
                                    break;
                                default:
                                    entity.DocumentActionIntended = API.Enums.DocumentAction.Print;
                                    break;
                            }
                            break;

                        case "PurchaseNumber":
                        case "SupplierNumber":
                            // Non-integer purchase numbers are skipped. If both columns hold
                            // integers, the later mapping sets the line's PurchaseEventId.
                            if (!value.IsInteger()) continue;
                            lineItem.PurchaseEventId = value.ToInteger().Value;
                            break;
                        case "Amount":
                            // An amount that does not parse becomes 0.
                            lineItem.Amount.Value = value.ToDecimal() ?? 0;
                            break;
                    }
                }

                lineItem.AccountId = AccountId;
                entity.Lines.Add(lineItem);

                // Empty slots are kept in the join, so Address1 "X" and Address3 "Y" give X, a
                // blank line, Y and a trailing line break.
                if (address.Any(x => !string.IsNullOrEmpty(x)))
                {
                    entity.Address = string.Join(Environment.NewLine, address);
                }
                lineNo++;
            }

            return entity;
        }
    }
}
