/*
 * Builds the subject and body of customer emails by taking a template and replacing {{...}} tokens
 * with values from the company file, a customer card and the sale record the email is about.
 * GetCustomEmailContent drives the flow. It picks a template, from a hard-coded part-payment text
 * for some New Zealand EFTPOS invoices or from company preferences for other types. It then fills
 * business tokens, then the tokens for the email type, and finally deletes any token still left.
 * EmailVariablesDic is the single table that maps each variable key to its token text and to the
 * email types that offer it; both GetVariables and every substitution read it. Sale events,
 * orders, quotes, cards and preferences are fetched on demand through services obtained from
 * CompanyFile.Application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.ImportExport;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.DatabaseAccess.FieldPersistenceService.CustomEmailContent;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;
using IService = VALNEVIK.Huxley.API.Services.Core.IService;

namespace VALNEVIK.Huxley.ApplicationServices.CustomEmailContent
{
    /// <summary>
    /// Application service behind ICustomEmailContentService; holds no per-call state apart from
    /// the logger, so each GetCustomEmailContent call works only from its arguments and the data it
    /// fetches.
    /// </summary>
    [RegisterProfiledType(typeof(ICustomEmailContentService), ProductCode.Unknown, ComplianceRegion.Unknown)]
    [EndpointContract(typeof(ICustomEmailContentService))]
    public class CustomEmailContentService : ApplicationServices.Core.ApplicationServiceBase, ICustomEmailContentService
    {
        /// <summary>
        /// Logger used only to record a failure in GetCustomEmailContent before it is rethrown as a
        /// HuxleyApplicationException.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Keys into EmailVariablesDic, not the token text itself; Substitution looks a key up to
        /// find the {{...}} code to replace, so each constant here must have a matching dictionary
        /// entry.
        /// </summary>
        private const string BusinessName = "BusinessName";
        private const string BusinessEmail = "BusinessEmail";
        private const string TradingName = "TradingName";
        private const string BusinessPhone = "BusinessPhone";
        private const string BusinessWebsite = "BusinessWebsite";
        private const string CustomerFullName = "CustomerFullName";
        private const string CustomerFirstName = "CustomerFirstName";
        private const string CustomerBusinessName = "CustomerBusinessName";
        private const string ForeignCurrencyCode = "ForeignCurrencyCode";
        private const string SaleInvoiceNumber = "SaleInvoiceNumber";
        private const string SaleInvoiceTotalAmount = "SaleInvoiceTotalAmount";
        private const string SaleInvoiceAmountDue = "SaleInvoiceAmountDue";
        private const string SaleInvoicePartPaymentAmountDue = "SaleInvoicePartPaymentAmountDue";
        private const string SaleInvoiceDateOfIssue = "SaleInvoiceDateOfIssue";
        private const string SaleInvoiceDueDate = "SaleInvoiceDueDate";
        private const string SaleInvoicePartPaymentDueDate = "SaleInvoicePartPaymentDueDate";
        private const string SaleInvoicePartPaymentLastInstallmentDueDate = "SaleInvoicePartPaymentLastInstallmentDueDate";
        private const string SaleInvoicePurchaseOrder = "SaleInvoicePurchaseOrder";
        private const string SaleOrderNumber = "SaleOrderNumber";
        private const string SaleOrderTotalAmount = "SaleOrderTotalAmount";
        private const string SaleOrderAmountDue = "SaleOrderAmountDue";
        private const string SaleOrderDateOfIssue = "SaleOrderDateOfIssue";
        private const string SaleOrderPromiseDate = "SaleOrderPromiseDate";
        private const string SaleOrderPurchaseOrder = "SaleOrderPurchaseOrder";
        private const string SaleQuoteNumber = "SaleQuoteNumber";
        private const string SaleQuoteTotalAmount = "SaleQuoteTotalAmount";
        private const string SaleQuoteDateOfIssue = "SaleQuoteDateOfIssue";
        private const string SaleQuoteExpirationDate = "SaleQuoteExpirationDate";

        /// <summary>
        /// Fallback receipt body, used when the company's preferred receipt body is null or
        /// whitespace; its token is filled later like any user-written template.
        /// </summary>
        internal const string ReceiptEmailDefaultBody = "Hi {{customer_first_name}}, Your receipt is ready";

        /// <summary>
        /// Subject for part-payment invoices that are not overdue; paired with one of the three
        /// part-payment body templates below.
        /// </summary>
        private static readonly string DefaultPartPaymentEmailSubjectTemplate =
            "A payment of {{invoice_part_amount}} for {{invoice_number}} is due";

        /// <summary>
        /// Default part-payment body, used when installments have due dates, including the last
        /// one. If no next due date can be worked out, the " by {{invoice_part_due_date}}" phrase
        /// is cut from this text before substitution.
        /// </summary>
        private static readonly string DefaultPartPaymentEmailBodyTemplate = string.Join(Environment.NewLine,
            "Hi {{customer_first_name}},",
            "",
            "A payment of {{invoice_part_amount}} for {{invoice_number}} is due by {{invoice_part_due_date}}.",
            "",
            "The total invoice amount is {{invoice_total_amount}}, with the final payment due by {{invoice_part_last_due_date}}.",
            "",
            "Feel free to contact us if you have any questions.",
            "",
            "Regards,",
            "",
            "{{your_trading_name}}",
            "{{your_business_email}}");

        /// <summary>
        /// Body used when the highest-numbered installment has no due date, so the sentence about
        /// the final payment's due date is dropped.
        /// </summary>
        private static readonly string DefaultPartPaymentNoLastInstallmentDueDateBodyTemplate =
            string.Join(Environment.NewLine,
                "Hi {{customer_first_name}},",
                "",
                "A payment of {{invoice_part_amount}} for {{invoice_number}} is due by {{invoice_part_due_date}} and the total invoice amount is {{invoice_total_amount}}.",
                "",
                "Feel free to contact us if you have any questions.",
                "",
                "Regards,",
                "",
                "{{your_trading_name}}",
                "{{your_business_email}}");

        /// <summary>
        /// Body used when no installment has a due date at all; it takes precedence over the other
        /// two bodies and mentions no dates.
        /// </summary>
        private static readonly string DefaultPartPaymentNoDueDatesBodyTemplate =
            string.Join(Environment.NewLine,
                "Hi {{customer_first_name}},",
                "",
                "A payment of {{invoice_part_amount}} is due for {{invoice_number}}, which has a total value of {{invoice_total_amount}}.",
                "",
                "Feel free to contact us if you have any questions.",
                "",
                "Regards,",
                "",
                "{{your_trading_name}}",
                "{{your_business_email}}");

        /// <summary>
        /// Subject used when any open installment is past its due date, replacing the normal
        /// part-payment subject.
        /// </summary>
        private static readonly string DefaultPartPaymentOverdueEmailSubjectTemplate =
            "Invoice {{invoice_number}} from {{your_trading_name}} is overdue";

        /// <summary>
        /// Overdue body; it still uses {{invoice_part_amount}}, which for an overdue invoice is
        /// filled with the overdue balance computed in
        /// GetBalanceDueAndDueDateForPartPaymentEmailContent.
        /// </summary>
        private static readonly string DefaultPartPaymentOverdueEmailBodyTemplate = string.Join(Environment.NewLine,
            "Dear {{customer_first_name}},",
            "",
            "Invoice {{invoice_number}} for {{invoice_part_amount}} is now overdue.",
            "",
            "Please make payment as soon as possible.",
            "If you've already paid, please ignore this email.",
            "",
            "Thank you.",
            "{{your_trading_name}}"
        );

        /// <summary>
        /// Table of every supported variable, keyed by the constants above. EMailType is a flag
        /// set, so one entry can be offered for several email types. Both SaleInvoicePurchaseOrder
        /// and SaleOrderPurchaseOrder use the same {{purchase_order}} code, so that token is filled
        /// by whichever of the invoice or order substitutions runs.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, IEmailVariable> EmailVariablesDic
            = new Dictionary<string, IEmailVariable>
            {
                {
                    BusinessName,
                    new EmailVariable
                    {
                        EMailType = EmailType.All,
                        Name = BusinessName,
                        Code = "{{your_business_name}}"
                    }
                },
                {
                    BusinessEmail,
                    new EmailVariable
                    {
                        EMailType = EmailType.All,
                        Name = BusinessEmail,
                        Code = "{{your_business_email}}"
                    }
                },
                {
                    TradingName,
                    new EmailVariable
                    {
                        EMailType = EmailType.All,
                        Name = TradingName,
                        Code = "{{your_trading_name}}"
                    }
                },
                {
                    BusinessPhone,
                    new EmailVariable
                    {
                        EMailType = EmailType.All,
                        Name = BusinessPhone,
                        Code = "{{your_business_phone}}"
                    }
                },
                {
                    BusinessWebsite,
                    new EmailVariable
                    {
                        EMailType = EmailType.All,
                        Name = BusinessWebsite,
                        Code = "{{your_business_website}}"
                    }
                },
                {
                    CustomerFullName,
                    new EmailVariable
                    {
                        EMailType = EmailType.CheckoutEmail | EmailType.NewInvoiceEmail | EmailType.Receipt |
                                    EmailType.Statement | EmailType.QuoteEmail | EmailType.ReceiptMobileApp,
                        Name = CustomerFullName,
                        Code = "{{customer_full_name}}"
                    }
                },
                {
                    CustomerFirstName,
                    new EmailVariable
                    {
                        EMailType = EmailType.CheckoutEmail | EmailType.NewInvoiceEmail | EmailType.Receipt |
                         EmailType.Statement | EmailType.QuoteEmail | EmailType.ReceiptMobileApp,
                        Name = CustomerFirstName,
                        Code = "{{customer_first_name}}"
                    }
                },
                {
                    CustomerBusinessName,
                    new EmailVariable
                    {
                        EMailType = EmailType.CheckoutEmail | EmailType.NewInvoiceEmail | EmailType.Receipt |
                                    EmailType.Statement | EmailType.QuoteEmail | EmailType.ReceiptMobileApp,
                        Name = CustomerBusinessName,
                        Code = "{{customer_business_name}}"
                    }
                },
                {
                    ForeignCurrencyCode,
                    new EmailVariable
                    {
                        EMailType = EmailType.CheckoutEmail | EmailType.NewInvoiceEmail | EmailType.QuoteEmail,
                        Name = ForeignCurrencyCode,
                        Code = "{{foreign_currency_code}}"
                    }
                },
                {
                    SaleInvoiceNumber,
                    new EmailVariable
                    {
                        EMailType = EmailType.NewInvoiceEmail,
                        Name = SaleInvoiceNumber,
                        Code = "{{invoice_number}}"
                    }
                },
                {
                    SaleInvoiceTotalAmount,
                    new EmailVariable
                    {
                        EMailType = EmailType.NewInvoiceEmail,
                        Name = SaleInvoiceTotalAmount,
                        Code = "{{invoice_total_amount}}"
                    }
                },
                {
                    SaleInvoiceAmountDue,
                    new EmailVariable
                    {
                        EMailType = EmailType.NewInvoiceEmail,
                        Name = SaleInvoiceAmountDue,
                        Code = "{{invoice_amount_due}}"
                    }
                },
                {
                    SaleInvoiceDateOfIssue,
                    new EmailVariable
                    {
                        EMailType = EmailType.NewInvoiceEmail,
                        Name = SaleInvoiceDateOfIssue,
                        Code = "{{invoice_date_of_issue}}"
                    }
                },
                {
                    SaleInvoiceDueDate,
                    new EmailVariable
                    {
                        EMailType = EmailType.NewInvoiceEmail,
                        Name = SaleInvoiceDueDate,
                        Code = "{{invoice_due_date}}"
                    }
                },
                {
                    SaleInvoicePurchaseOrder,
                    new EmailVariable
                    {
                        EMailType = EmailType.NewInvoiceEmail,
                        Name = SaleInvoicePurchaseOrder,
                        Code = "{{purchase_order}}"
                    }
                },
                {
                    SaleInvoicePartPaymentAmountDue,
                    new EmailVariable
                    {
                        EMailType = EmailType.NewInvoiceEmail,
                        Name = SaleInvoicePartPaymentAmountDue,
                        Code = "{{invoice_part_amount}}"
                    }
                },
                {
                    SaleInvoicePartPaymentDueDate,
                    new EmailVariable
                    {
                        EMailType = EmailType.NewInvoiceEmail,
                        Name = SaleInvoicePartPaymentDueDate,
                        Code = "{{invoice_part_due_date}}"
                    }
                },
                {
                    SaleInvoicePartPaymentLastInstallmentDueDate,
                    new EmailVariable
                    {
                        EMailType = EmailType.NewInvoiceEmail,
                        Name = SaleInvoicePartPaymentLastInstallmentDueDate,
                        Code = "{{invoice_part_last_due_date}}"
                    }
                },
                {
                    SaleOrderNumber,
                    new EmailVariable
                    {
                        EMailType = EmailType.CheckoutEmail,
                        Name = SaleOrderNumber,
                        Code = "{{order_number}}"
                    }
                },
                {
                    SaleOrderTotalAmount,
                    new EmailVariable
                    {
                        EMailType = EmailType.CheckoutEmail,
                        Name = SaleOrderTotalAmount,
                        Code = "{{order_total_amount}}"
                    }
                },
                {
                    SaleOrderAmountDue,
                    new EmailVariable
                    {
                        EMailType = EmailType.CheckoutEmail,
                        Name = SaleOrderAmountDue,
                        Code = "{{order_amount_due}}"
                    }
                },
                {
                    SaleOrderDateOfIssue,
                    new EmailVariable
                    {
                        EMailType = EmailType.CheckoutEmail,
                        Name = SaleOrderDateOfIssue,
                        Code = "{{order_date_of_issue}}"
                    }
                },
                {
                    SaleOrderPromiseDate,
                    new EmailVariable
                    {
                        EMailType = EmailType.CheckoutEmail,
                        Name = SaleOrderPromiseDate,
                        Code = "{{order_promise_date}}"
                    }
                },
                {
                    SaleOrderPurchaseOrder,
                    new EmailVariable
                    {
                        EMailType = EmailType.CheckoutEmail,
                        Name = SaleOrderPurchaseOrder,
                        Code = "{{purchase_order}}"
                    }
                },
                {
                    SaleQuoteNumber,
                    new EmailVariable
                    {
                        EMailType = EmailType.QuoteEmail,
                        Name = SaleQuoteNumber,
                        Code = "{{quote_number}}"
                    }
                },
                {
                    SaleQuoteTotalAmount,
                    new EmailVariable
                    {
                        EMailType = EmailType.QuoteEmail,
                        Name = SaleQuoteTotalAmount,
                        Code = "{{quote_total_amount}}"
                    }
                },
                {
                    SaleQuoteDateOfIssue,
                    new EmailVariable
                    {
                        EMailType = EmailType.QuoteEmail,
                        Name = SaleQuoteDateOfIssue,
                        Code = "{{quote_date_of_issue}}"
                    }
                },
                {
                    SaleQuoteExpirationDate,
                    new EmailVariable
                    {
                        EMailType = EmailType.QuoteEmail,
                        Name = SaleQuoteExpirationDate,
                        Code = "{{quote_expiration_date}}"
                    }
                }
            };

        /// <summary>
        /// The base class keeps companyFile, which every later lookup of company data, preferences
        /// and services goes through.
        /// </summary>
        public CustomEmailContentService(ICompanyFile companyFile)
            : base(companyFile)
        {
            // _logger is always null at this point in construction, so this always fetches the
            // class logger.
            _logger = _logger ?? LogManager.GetCurrentClassLogger(null);
        }

        /// <summary>
        /// Returns each variable whose flags overlap the requested type via bitwise AND. For
        /// example, asking for Receipt matches the three customer-name entries plus any entry whose
        /// flags include Receipt, such as those tagged All. A zero emailType matches nothing.
        /// </summary>
        public IEnumerable<IEmailVariable> GetVariables(EmailType emailType)
        {
            // The inner ToList only copies the values before filtering; the final ToList makes the
            // result a list, so later changes to the source cannot alter it.
            return EmailVariablesDic.Values.ToList()
                .Where(a => (emailType & a.EMailType) > 0).ToList();
        }

        /// <summary>
        /// Convenience overload with no customData. Statement and receipt types then treat id as a
        /// card id in StatementSubstitution.
        /// </summary>
        public ICustomEmailContent GetCustomEmailContent(EmailType emailType, int id)
        {
            return GetCustomEmailContent(emailType, id, null);
        }

        /// <summary>
        /// Single entry point for rendering. The id means a sale event, order or quote id, or a
        /// card id, depending on emailType. customData is used only by the statement and receipt
        /// types. Any exception is logged and rethrown wrapped in HuxleyApplicationException.
        /// </summary>
        public ICustomEmailContent GetCustomEmailContent(EmailType emailType, int id, object customData)
        {
            try
            {
                // Placeholder only; both branches below replace it.
                var emailContent = new CustomEmailContent();

                // Part-payment content applies only to invoice emails, and IsPartPayment also
                // requires a New Zealand company, EFTPOS online payment and an unpaid schedule
                // balance. Every other invoice uses the preference template.
                if (emailType == EmailType.NewInvoiceEmail && IsPartPayment(id))
                {
                    emailContent = GetPartPaymentEmailContent(id);
                }
                else
                {
                    emailContent = GetEmailContent(emailType);
                }

                // Skips every lookup when neither text holds both "{{" and "}}". A null or
                // template-free text is then returned as is, so Subject or Body may still be null
                // here.
                if (!ContainsEmailVariable(emailContent.Subject) && !ContainsEmailVariable(emailContent.Body))
                {
                    return emailContent;
                }

                // The order matters. Business tokens come first, then type-specific ones, and
                // EmptySubstitution must come last so that tokens with no value, or unknown
                // tokens, are removed rather than sent to the customer. The first Substitution
                // call also turns a null Subject or Body into an empty string, which
                // EmptySubstitution needs.
                emailContent = BusinessSubstitution(emailContent);
                emailContent = EmailTypeSubstitution(emailType, emailContent, id, customData);
                emailContent = EmptySubstitution(emailType, emailContent);

                return emailContent;
            }

            catch (Exception ex)
            {
                _logger.ErrorException($"CustomEmailContentService failed to GetCustomEmailContent()", ex);
                throw new HuxleyApplicationException($"CustomEmailContentService failed to GetCustomEmailContent()", ex);
            }
        }

        /// <summary>
        /// Deletes every remaining {{...}} token. The lazy pattern stops at the first closing
        /// braces, so "Hi {{a}} and {{b}}" becomes "Hi  and ". Because "." does not match a
        /// newline, a token split across lines is left in place. Regex.Replace throws on null
        /// input, so Subject and Body must already be non-null; emailType is not read.
        /// </summary>
        protected internal CustomEmailContent EmptySubstitution(EmailType emailType, CustomEmailContent emailContent)
        {
            emailContent.Subject = Regex.Replace(emailContent.Subject, "{{(.*?)}}", string.Empty);
            emailContent.Body = Regex.Replace(emailContent.Body, "{{(.*?)}}", string.Empty);

            return emailContent;
        }

        /// <summary>
        /// Chooses the part-payment subject and body template. No values are filled here;
        /// SaleInvoiceSubstitution does that later. The sale event is fetched again, and it is not
        /// null because IsPartPayment returned true for the same id.
        /// </summary>
        private CustomEmailContent GetPartPaymentEmailContent(int id)
        {
            var saleEvent = GetSaleEventService().GetItemById(id);

            var emailContent = new CustomEmailContent();

            // The overdue case wins over every other template choice and returns before any
            // due-date handling.
            if (IsOverdueEvent(saleEvent))
            {
                emailContent.Subject = DefaultPartPaymentOverdueEmailSubjectTemplate;
                emailContent.Body = DefaultPartPaymentOverdueEmailBodyTemplate;
                return emailContent;
            }

            // Only the due date is needed here, to decide whether the "due by" phrase can stay;
            // the amount is recomputed during substitution.
            var (_, dueDate) = GetBalanceDueAndDueDateForPartPaymentEmailContent(saleEvent);

            var bodyTemplate = DefaultPartPaymentEmailBodyTemplate;

            // These two checks run in order, so an invoice with no due dates on any installment
            // ends on the no-due-dates body even though its last installment is also missing a
            // date.
            if (IsLastInstallmentMissingDueDate(saleEvent))
            {
                bodyTemplate = DefaultPartPaymentNoLastInstallmentDueDateBodyTemplate;
            }

            if (IsNoDueDatesForAllInstallments(saleEvent))
            {
                bodyTemplate = DefaultPartPaymentNoDueDatesBodyTemplate;
            }

            // A null due date arises when the whole open remainder is already overdue, or when the
            // next pending installment has no date. Removing the phrase keeps the sentence
            // readable once the token would otherwise be blanked. The no-due-dates body has no
            // such phrase, so this replace leaves it unchanged.
            if (!dueDate.HasValue)
            {
                bodyTemplate = bodyTemplate.Replace(" by {{invoice_part_due_date}}", string.Empty);
            }

            emailContent.Subject = DefaultPartPaymentEmailSubjectTemplate;
            emailContent.Body = bodyTemplate;

            return emailContent;
        }

        /// <summary>
        /// Reads the company's preferred subject and body for the type. Only receipts get built-in
        /// fallbacks. Any type not listed in the switch leaves both texts null, and the caller then
        /// returns them unchanged.
        /// </summary>
        private CustomEmailContent GetEmailContent(EmailType emailType)
        {
            var result = new CustomEmailContent();
            var preferences = GetCompanyPreferences();

            switch (emailType)
            {
                case EmailType.NewInvoiceEmail:
                    result.Subject = preferences.DefaultSaleInvoiceEmailSubject;
                    result.Body = preferences.DefaultSaleInvoiceEmailBody;
                    break;
                case EmailType.CheckoutEmail:
                    result.Subject = preferences.DefaultSaleOrderEmailSubject;
                    result.Body = preferences.DefaultSaleOrderEmailBody;
                    break;
                case EmailType.QuoteEmail:
                    result.Subject = preferences.DefaultSaleQuoteEmailSubject;
                    result.Body = preferences.DefaultSaleQuoteEmailBody;
                    break;
                case EmailType.Statement:
                    result.Subject = preferences.DefaultStatementEmailSubject;
                    result.Body = preferences.DefaultStatementEmailBody;
                    break;
                case EmailType.Receipt:
                case EmailType.ReceiptMobileApp:
                    // With no preferred receipt subject, this falls back to "From " plus the
                    // company name, or "From " alone when there is no company record or the name
                    // is null.
                    result.Subject = string.IsNullOrWhiteSpace(preferences.DefaultReceiptEmailSubject)
                        ? $"From {CompanyFile.Company?.CompanyName ?? string.Empty}"
                        : preferences.DefaultReceiptEmailSubject;
                    result.Body = string.IsNullOrWhiteSpace(preferences.DefaultReceiptEmailBody)
                        ? ReceiptEmailDefaultBody
                        : preferences.DefaultReceiptEmailBody;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Sends the content to the substitution for the email type. Receipt and ReceiptMobileApp
        /// share the statement path, which decides how to find the customer from customData.
        /// Unlisted types get no type-specific values.
        /// </summary>
        private CustomEmailContent EmailTypeSubstitution(EmailType emailType, CustomEmailContent emailContent, int id, object customData)
        {
            switch (emailType)
            {
                case EmailType.NewInvoiceEmail:
                    return SaleInvoiceSubstitution(emailContent, id, customData);
                case EmailType.CheckoutEmail:
                    return SaleOrderSubstitution(emailContent, id, customData);
                case EmailType.QuoteEmail:
                    return SaleQuoteSubstitution(emailContent, id, customData);
                case EmailType.Statement:
                    return StatementSubstitution(emailContent, id, customData);
                case EmailType.Receipt:
                    return StatementSubstitution(emailContent, id, customData);
                case EmailType.ReceiptMobileApp:
                    return StatementSubstitution(emailContent, id, customData);
                default:
                    return emailContent;
            }
        }

        /// <summary>
        /// Fills customer, invoice, amount and date tokens for a sale event. If the event is not
        /// found, the content is returned untouched and EmptySubstitution later blanks the tokens.
        /// </summary>
        private CustomEmailContent SaleInvoiceSubstitution(CustomEmailContent emailContent, int id, object customData)
        {
            var invoice = GetSaleEventService().GetItemById(id);
            if (invoice == null)
            {
                return emailContent;
            }

            emailContent = CardSubstitution(emailContent, invoice.CardId);
            emailContent = Substitution(emailContent, SaleInvoiceNumber, invoice.EventId);

            // Foreign sales format amounts with "N2", a plain number with no currency symbol,
            // because the currency is shown through {{foreign_currency_code}}. Local sales use
            // "C2" in the current culture; for example, an amount of 100 plus tax of 15 gives
            // "115.00" with N2, or the culture's currency symbol in front with C2.
            if (invoice.IsForeignSale)
            {
                emailContent = Substitution(emailContent, ForeignCurrencyCode, invoice.ForeignCurrencyCode);
                // With no foreign amount, the total token is left for EmptySubstitution to remove
                // rather than filled with a partial figure.
                if (invoice.AmountForeign != null)
                {
                    emailContent = Substitution(emailContent, SaleInvoiceTotalAmount, (invoice.AmountForeign.Value + invoice.EffectiveTaxAmountForeign).ToString("N2"));
                }

                emailContent = Substitution(emailContent, SaleInvoiceAmountDue, invoice.GetForeignBalanceDue().ToString("N2"));
            }
            else
            {
                // Local sales blank the currency code token, so text such as
                // "{{invoice_total_amount}} {{foreign_currency_code}}" shows no stray code.
                emailContent = Substitution(emailContent, ForeignCurrencyCode, string.Empty);
                emailContent = Substitution(emailContent, SaleInvoiceTotalAmount, (invoice.Amount.Value + invoice.EffectiveTaxAmount.Value).ToString("C2"));
                emailContent = Substitution(emailContent, SaleInvoiceAmountDue, invoice.GetBalanceDue().ToString("C2"));
            }

            // The part-payment tokens are filled for every invoice, not just part-payment ones.
            // With no open schedules, the amount shows as zero in currency format and both dates
            // become empty.
            var (balanceDue, dueDate) = GetBalanceDueAndDueDateForPartPaymentEmailContent(invoice);

            emailContent = Substitution(emailContent, SaleInvoicePartPaymentAmountDue, balanceDue.ToString("C2"));
            // A null date string makes string.Replace delete the token, which has the same effect
            // as blanking it.
            emailContent = Substitution(emailContent, SaleInvoicePartPaymentDueDate,
                dueDate?.ToString("dd/MM/yyyy"));
            emailContent = Substitution(emailContent, SaleInvoicePartPaymentLastInstallmentDueDate,
                GetLastInstallmentDueDateInStringFormat(invoice));

            emailContent = Substitution(emailContent, SaleInvoiceDateOfIssue, invoice.DateOccurred.ToString("dd/MM/yyyy"));
            // Cash-on-delivery and prepaid terms show a fixed label instead of a date. Null credit
            // terms fall to the default branch and use the invoice's DueDate.
            switch (invoice.CreditTerms?.PaymentType)
            {
                case TermsPaymentType.COD:
                    emailContent = Substitution(emailContent, SaleInvoiceDueDate, "C.O.D.");
                    break;
                case TermsPaymentType.PrePaid:
                    emailContent = Substitution(emailContent, SaleInvoiceDueDate, "Pre-Paid");
                    break;
                default:
                    emailContent = Substitution(emailContent, SaleInvoiceDueDate, invoice.DueDate.ToString("dd/MM/yyyy"));
                    break;
            }

            emailContent = Substitution(emailContent, SaleInvoicePurchaseOrder, invoice.ReferenceForCard);

            return emailContent;
        }

        /// <summary>
        /// Overload used before any sale event is loaded; a missing event counts as not part
        /// payment, so the preference template is used.
        /// </summary>
        private bool IsPartPayment(int id)
        {
            var saleEvent = GetSaleEventService().GetItemById(id);
            if (saleEvent == null)
            {
                return false;
            }

            return IsPartPayment(saleEvent);
        }

        /// <summary>
        /// All three conditions must hold. For example, schedules owing 50 of 50 and 50 of 0 sum to
        /// an outstanding balance of 50, which is greater than zero. Any other region or payment
        /// method returns false whatever the balance.
        /// </summary>
        private bool IsPartPayment(ISaleEvent saleEvent)
        {
            var hasUnPaidBalance = saleEvent.PaymentSchedules.Sum(ps => ps.ReceivableAmount - ps.ReceivedAmount) >
                                   decimal.Zero;

            return CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NewZealand &&
                   saleEvent.OnlinePaymentMethod.GetValueOrDefault() == (short)OnlinePaymentMethod.EFTPOS &&
                   hasUnPaidBalance;
        }

        /// <summary>
        /// True only when there is at least one installment and none of them has a due date. An
        /// empty or null schedule list returns false, so the default body is kept.
        /// </summary>
        private bool IsNoDueDatesForAllInstallments(ISaleEvent saleEvent)
        {
            var paymentSchedules = saleEvent.PaymentSchedules;
            if (paymentSchedules == null || paymentSchedules.Count == 0)
            {
                return false;
            }

            return paymentSchedules.Count(ips => ips.DueDate != null) == 0;
        }

        /// <summary>
        /// Checks the installment with the highest InstallmentNumber, not the last one in list
        /// order, since the list is sorted first.
        /// </summary>
        private bool IsLastInstallmentMissingDueDate(ISaleEvent saleEvent)
        {
            var paymentSchedules = saleEvent.PaymentSchedules;
            if (paymentSchedules == null || paymentSchedules.Count == 0)
            {
                return false;
            }

            var lastInstallment = paymentSchedules.OrderBy(ps => ps.InstallmentNumber).LastOrDefault();

            return lastInstallment != null && lastInstallment.DueDate == null;
        }

        /// <summary>
        /// Feeds {{invoice_part_last_due_date}}. It returns an empty string when there are no
        /// schedules or the highest-numbered installment has no due date, so the token is removed.
        /// </summary>
        private string GetLastInstallmentDueDateInStringFormat(ISaleEvent saleEvent)
        {
            var paymentSchedules = saleEvent.PaymentSchedules;
            if (paymentSchedules == null || paymentSchedules.Count == 0)
            {
                return string.Empty;
            }

            var lastInstallment = paymentSchedules.OrderBy(ps => ps.InstallmentNumber).LastOrDefault();

            return lastInstallment?.DueDate?.ToString("dd/MM/yyyy") ?? string.Empty;
        }

        /// <summary>
        /// An event is overdue when any installment still NotDue or PartPaid has a due date
        /// strictly before today. An installment due today is not overdue; one due yesterday with
        /// status NotDue is. Installments without a due date are ignored.
        /// </summary>
        private bool IsOverdueEvent(ISaleEvent saleEvent)
        {
            var paymentSchedules = saleEvent.PaymentSchedules;
            if (paymentSchedules == null || paymentSchedules.Count == 0)
            {
                return false;
            }

            var validPaymentSchedule = paymentSchedules
                .Where(ps => ps.ScheduleStatus == InvoicePaymentScheduleStatus.NotDue ||
                             ps.ScheduleStatus == InvoicePaymentScheduleStatus.PartPaid)
                .OrderBy(ps => ps.InstallmentNumber)
                .ToList();

            if (validPaymentSchedule.Count == 0)
            {
                return false;
            }

            var today = DateTime.Today;

            foreach (var ips in validPaymentSchedule.Where(ips => ips.DueDate != null))
            {
                if (ips.ScheduleStatus == InvoicePaymentScheduleStatus.Paid)
                {
                    continue;
                }

                if (today <= ips.DueDate.Value.Date)
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Works out the amount and due date shown in part-payment emails from the open
        /// installments (NotDue or PartPaid), ordered by InstallmentNumber. The result is (0, null)
        /// when there are no schedules or none are open.
        /// </summary>
        private Tuple<decimal, DateTime?> GetBalanceDueAndDueDateForPartPaymentEmailContent(ISaleEvent saleEvent)
        {
            var paymentSchedules = saleEvent.PaymentSchedules;
            if (paymentSchedules == null || paymentSchedules.Count == 0)
            {
                return new Tuple<decimal, DateTime?>(decimal.Zero, null);
            }

            var validPaymentSchedule = paymentSchedules
                .Where(ps => ps.ScheduleStatus == InvoicePaymentScheduleStatus.NotDue ||
                             ps.ScheduleStatus == InvoicePaymentScheduleStatus.PartPaid)
                .OrderBy(ps => ps.InstallmentNumber)
                .ToList();

            if (validPaymentSchedule.Count == 0)
            {
                return new Tuple<decimal, DateTime?>(decimal.Zero, null);
            }

            var today = DateTime.Today;

            var latestInstallment = validPaymentSchedule.LastOrDefault();
            // When even the last open installment is past due, everything still owed is overdue.
            // The sum of all open outstanding amounts is returned with no due date; this is the
            // case that removes the "due by" phrase.
            if (latestInstallment?.DueDate != null && latestInstallment.DueDate.Value.Date < today)
            {
                return new Tuple<decimal, DateTime?>(
                    validPaymentSchedule.Sum(ips => ips.ReceivableAmount - ips.ReceivedAmount), null);
            }

            // Walks dated open installments in order and records the number of the last one due
            // before today. It stops at the first one due today or later, and installments with no
            // date are skipped. Zero means none is overdue.
            var latestOverdueInstallmentNumber = 0;
            foreach (var ips in validPaymentSchedule.Where(ips => ips.DueDate != null))
            {
                var installmentNumber = ips.InstallmentNumber;
                var installmentDueDate = ips.DueDate;

                if (installmentDueDate.Value.Date >= today)
                {
                    break;
                }

                latestOverdueInstallmentNumber = installmentNumber;
            }

            // The first open installment after the last overdue one supplies the due date. For
            // example, with open installments 2 (due ten days ago, 30 owing) and 3 (due in twenty
            // days, 40 owing), this is installment 3.
            var nextPendingInstallment = validPaymentSchedule.Where(ps =>
                    ps.InstallmentNumber > latestOverdueInstallmentNumber &&
                    ps.ScheduleStatus != InvoicePaymentScheduleStatus.Paid)
                .FirstOrDefault();

            // Outstanding total of open installments up to and including the last overdue one: 30
            // in the example above, and zero when nothing is overdue.
            var latestOverdueInstallmentBalance = validPaymentSchedule.Where(ips =>
                    ips.InstallmentNumber <= latestOverdueInstallmentNumber)
                .Sum(ips => ips.ReceivableAmount - ips.ReceivedAmount);

            // An overdue balance takes priority; otherwise only the next installment's remaining
            // amount is shown. With nothing overdue in the example, the result would be
            // installment 2's 30 and its due date.
            var balanceDue = latestOverdueInstallmentBalance != decimal.Zero
                ? latestOverdueInstallmentBalance
                : nextPendingInstallment.ReceivableAmount - nextPendingInstallment.ReceivedAmount;
            var dueDate = nextPendingInstallment.DueDate;

            return new Tuple<decimal, DateTime?>(balanceDue, dueDate);
        }

        /// <summary>
        /// Fills order tokens the same way as invoices, using N2 for foreign sales and C2 for local
        /// ones. A missing order leaves the content unchanged for EmptySubstitution to clean.
        /// </summary>
        private CustomEmailContent SaleOrderSubstitution(CustomEmailContent emailContent, int id, object customData)
        {
            var saleOrder = GetSaleOrderService().GetItemById(id);
            if (saleOrder == null)
            {
                return emailContent;
            }

            emailContent = CardSubstitution(emailContent, saleOrder.CardId);
            emailContent = Substitution(emailContent, SaleOrderNumber, saleOrder.EventId);
            emailContent = Substitution(emailContent, SaleOrderDateOfIssue, saleOrder.DateOccurred.ToString("dd/MM/yyyy"));
            emailContent = Substitution(emailContent, SaleOrderPurchaseOrder, saleOrder.ReferenceForCard);
            // With no promised date, {{order_promise_date}} is left in place and later deleted by
            // EmptySubstitution.
            if (saleOrder.PromisedDate.HasValue)
            {
                emailContent = Substitution(emailContent, SaleOrderPromiseDate, saleOrder.PromisedDate.Value.ToString("dd/MM/yyyy"));
            }

            if (saleOrder.IsForeignSale)
            {
                emailContent = Substitution(emailContent, ForeignCurrencyCode, saleOrder.ForeignCurrencyCode);
                if (saleOrder.AmountForeign != null)
                {
                    emailContent = Substitution(emailContent, SaleOrderTotalAmount, (saleOrder.AmountForeign.Value + saleOrder.EffectiveTaxAmountForeign).ToString("N2"));
                }

                emailContent = Substitution(emailContent, SaleOrderAmountDue, saleOrder.GetForeignBalanceDue().ToString("N2"));
            }
            else
            {
                emailContent = Substitution(emailContent, ForeignCurrencyCode, string.Empty);
                emailContent = Substitution(emailContent, SaleOrderTotalAmount, (saleOrder.Amount.Value + saleOrder.EffectiveTaxAmount.Value).ToString("C2"));
                emailContent = Substitution(emailContent, SaleOrderAmountDue, saleOrder.GetBalanceDue().ToString("C2"));
            }

            return emailContent;
        }

        /// <summary>
        /// Fills quote tokens; the quote's DueDate is what appears as {{quote_expiration_date}}.
        /// Quotes have no amount-due token. A foreign quote with no foreign amount leaves the total
        /// token for EmptySubstitution.
        /// </summary>
        private CustomEmailContent SaleQuoteSubstitution(CustomEmailContent emailContent, int id, object customData)
        {
            var saleQuote = GetSaleQuoteService().GetItemById(id);
            if (saleQuote == null)
            {
                return emailContent;
            }

            emailContent = CardSubstitution(emailContent, saleQuote.CardId);
            emailContent = Substitution(emailContent, SaleQuoteNumber, saleQuote.EventId);
            if (saleQuote.IsForeignSale)
            {
                emailContent = Substitution(emailContent, ForeignCurrencyCode, saleQuote.ForeignCurrencyCode);
                if (saleQuote.AmountForeign != null)
                {
                    emailContent = Substitution(emailContent, SaleQuoteTotalAmount, (saleQuote.AmountForeign.Value + saleQuote.EffectiveTaxAmountForeign).ToString("N2"));
                }
            }
            else
            {
                emailContent = Substitution(emailContent, ForeignCurrencyCode, string.Empty);
                emailContent = Substitution(emailContent, SaleQuoteTotalAmount, (saleQuote.Amount.Value + saleQuote.EffectiveTaxAmount.Value).ToString("C2"));
            }

            emailContent = Substitution(emailContent, SaleQuoteDateOfIssue, saleQuote.DateOccurred.ToString("dd/MM/yyyy"));
            emailContent = Substitution(emailContent, SaleQuoteExpirationDate, saleQuote.DueDate.ToString("dd/MM/yyyy"));
            return emailContent;
        }

        /// <summary>
        /// Used for statements and both receipt types, which only offer customer tokens. A
        /// statement summary supplies the names directly, a receipt summary supplies a card id, and
        /// any other customData means the id argument itself is taken as the card id.
        /// </summary>
        private CustomEmailContent StatementSubstitution(CustomEmailContent emailContent, int id, object customData)
        {
            if (customData is IPrintStatementsEmailSummary statementEmailSummary)
            {
                emailContent = CustomerSubstitution(emailContent, statementEmailSummary.FirstName,
                    statementEmailSummary.LastName, statementEmailSummary.CompanyName);
            }
            else if (customData is IPrintReceiptsEmailSummary receiptEmailSummary)
            {
                emailContent = CardSubstitution(emailContent, receiptEmailSummary.CardId);
            }
            else
            {
                emailContent = CardSubstitution(emailContent, id);
            }

            return emailContent;
        }

        /// <summary>
        /// Customer tokens are filled only from customer-type cards. A missing card, a null id or
        /// another card type leaves them for EmptySubstitution, which blanks them.
        /// </summary>
        private CustomEmailContent CardSubstitution(CustomEmailContent emailContent, int? cardId)
        {
            var card = GetCard(cardId);
            if (card != null && card.Type == CardType.Customer)
            {
                // The card's Name2 is passed as the first name and Name as the last name.
                emailContent = CustomerSubstitution(emailContent, card.Name2, card.Name, card.CompanyName);
            }

            return emailContent;
        }

        /// <summary>
        /// The full name is first and last joined by a space and trimmed. "Ana" with a null last
        /// name gives "Ana"; two nulls give an empty string.
        /// </summary>
        private CustomEmailContent CustomerSubstitution(CustomEmailContent emailContent, string firstName,
            string lastName,
            string companyName)
        {
            emailContent = Substitution(emailContent, CustomerFirstName, firstName);
            emailContent = Substitution(emailContent, CustomerFullName, (firstName + " " + lastName).Trim());
            emailContent = Substitution(emailContent, CustomerBusinessName, companyName);
            return emailContent;
        }

        /// <summary>
        /// Fills the five business tokens from the company record. It runs for every templated
        /// email whatever its type, and through Substitution it also turns null texts into empty
        /// strings.
        /// </summary>
        private CustomEmailContent BusinessSubstitution(CustomEmailContent emailContent)
        {
            var company = CompanyFile.Company;
            emailContent = Substitution(emailContent, BusinessName, company.CompanyName);
            emailContent = Substitution(emailContent, BusinessEmail, company.Email);
            emailContent = Substitution(emailContent, TradingName, company.TradingName);
            emailContent = Substitution(emailContent, BusinessPhone, company.PhoneNumber);
            emailContent = Substitution(emailContent, BusinessWebsite, company.Website);
            return emailContent;
        }

        private IIntCompanyPreferences GetCompanyPreferences()
        {
            // The cast assumes the preferences service returns the internal preferences type that
            // carries the per-type default subjects and bodies; otherwise an InvalidCastException
            // is wrapped by the caller.
            return (IIntCompanyPreferences)GetCompanyPreferencesService().GetPreferences();
        }

        private ICard GetCard(int? id)
        {
            // A null id gives a null card without calling the card service.
            return id.HasValue ? GetCardService().GetItemById(id.Value) : null;
        }

        /// <summary>
        /// A loose check: the text only needs to contain "{{" somewhere and "}}" somewhere, in any
        /// order, so "}} {{" also counts. It is used only to skip substitution when no token can be
        /// present.
        /// </summary>
        private static bool ContainsEmailVariable(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }

            return input.Contains("{{") && input.Contains("}}");
        }

        /// <summary>
        /// Replaces every exact, case-sensitive occurrence of the key's token in both texts. A key
        /// missing from EmailVariablesDic throws KeyNotFoundException. A null Subject or Body
        /// becomes an empty string, and a null replaceString deletes the token.
        /// </summary>
        private CustomEmailContent Substitution(CustomEmailContent emailContent, string key, string replaceString)
        {
            var emailVariable = EmailVariablesDic[key];
            emailContent.Subject = (emailContent.Subject ?? string.Empty).Replace(emailVariable.Code, replaceString);
            emailContent.Body = (emailContent.Body ?? string.Empty).Replace(emailVariable.Code, replaceString);
            return emailContent;
        }

        /// <summary>
        /// Each helper below gets its service from the application for this company file at the
        /// moment it is called; nothing is cached on the instance.
        /// </summary>
        protected ICompanyPreferencesService GetCompanyPreferencesService()
        {
            return CompanyFile.Application.CreateService<ICompanyPreferencesService>(CompanyFile);
        }

        /// <summary>
        /// Sale event service used for invoices and part-payment checks; GetCustomEmailContent may
        /// call it up to three times for one part-payment invoice.
        /// </summary>
        protected VALNEVIK.Huxley.API.Services.Accounting.IIntSaleEventService GetSaleEventService()
        {
            return CompanyFile.Application.CreateService<VALNEVIK.Huxley.API.Services.Accounting.IIntSaleEventService>(CompanyFile);
        }

        /// <summary>
        /// Order service used only by SaleOrderSubstitution.
        /// </summary>
        protected IIntSaleOrderService GetSaleOrderService()
        {
            return CompanyFile.Application.CreateService<IIntSaleOrderService>(CompanyFile);
        }


        /// <summary>
        /// Quote service used only by SaleQuoteSubstitution.
        /// </summary>
        protected VALNEVIK.Huxley.API.Services.Entities.IIntSaleQuoteService GetSaleQuoteService()
        {
            return CompanyFile.Application.CreateService<VALNEVIK.Huxley.API.Services.Entities.IIntSaleQuoteService>(CompanyFile);
        }

        /// <summary>
        /// Card service used by GetCard to find the customer card for the substitutions.
        /// </summary>
        protected ICardService GetCardService()
        {
            return CompanyFile.Application.CreateService<ICardService>(CompanyFile);
        }      
    }
}
