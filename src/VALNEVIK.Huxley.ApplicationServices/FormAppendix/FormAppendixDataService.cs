/*
 * Builds the payment appendix printed with a sale invoice PDF. CreateAppendixData passes a series
 * of gates (positive id, online company file, invoice found with a matching UID, ArLink payment
 * method, active online payment registration), and any failure returns data marked only as
 * ineligible. It then works out the balance, ordered payment schedule rows and next due date, uses
 * company preferences to choose the how-to-pay and schedule sections, and for how-to-pay asks the
 * Popeye service for the online invoice link, QR code and BPay details. Preferences are loaded
 * once per service instance and reused.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.FormAppendix;
using VALNEVIK.Huxley.API.ApplicationServices.Popeye;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.OnlinePayments;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.ApplicationServices.ImportExport;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.FormAppendix
{
    /// <summary>
    /// Registered as the IFormAppendixDataService for the Premier product profile with the
    /// Australia compliance region.
    /// </summary>
    [RegisterProfiledType(typeof(IFormAppendixDataService), ProductCode.Premier, ComplianceRegion.Australia)]
    [EndpointContract(typeof(IFormAppendixDataService))]
    public class FormAppendixDataService : ApplicationServiceBase, IFormAppendixDataService
    {
        /// <summary>
        /// Sent as the Source when requesting the online invoice URL.
        /// </summary>
        private const string DefaultPopeyeSource = "arl-pdf";
        private IIntCompanyPreferences _companyPreferences;

        public FormAppendixDataService(ICompanyFile companyFile)
            : base(companyFile)
        {
        }

        /// <summary>
        /// Loaded on first use; if the service is missing or the preferences are not
        /// IIntCompanyPreferences, the field stays null, loading is retried on the next access, and
        /// callers treat the preference flags as false.
        /// </summary>
        private IIntCompanyPreferences CompanyPreferences
        {
            get
            {
                if (_companyPreferences == null)
                {
                    var preferencesService = CompanyFile.Application.CreateService<ICompanyPreferencesService>(CompanyFile);
                    _companyPreferences = preferencesService?.GetPreferences() as IIntCompanyPreferences;
                }

                return _companyPreferences;
            }
        }

        public IFormAppendixData CreateAppendixData(int saleEventId, string templateName, Guid invoiceUid)
        {
            if (!CanBuildInvoiceAppendixData(saleEventId))
            {
                return Ineligible();
            }

            if (!CompanyFile.IsOnlineFile)
            {
                return Ineligible();
            }

            var saleEvent = GetSaleInvoice(saleEventId, invoiceUid);
            if (saleEvent == null)
            {
                return Ineligible();
            }

            if (!IsSecurePaymentEnabled(saleEvent))
            {
                return Ineligible();
            }

            var balanceDue = saleEvent.GetBalanceDue();
            var paymentSchedules = BuildPaymentSchedules(saleEvent).ToList();
            // Schedules appear only when the invoice has at least one schedule and the company
            // preference asks for them.
            var showPaymentSchedules = paymentSchedules.Any() && ShouldShowPaymentSchedules();
            var showHowToPaySection = ShouldShowHowToPaySection(balanceDue);
            var dueDate = GetPaymentDueDate(saleEvent);
            // The appendix counts as eligible when at least one of the two sections will show; a
            // settled invoice with schedule printing off yields IsEligible false.
            var data = new FormAppendixData
            {
                IsEligible = showHowToPaySection || showPaymentSchedules,
                ShowHowToPaySection = showHowToPaySection,
                ComplianceRegion = CompanyFile.ProductProfile.ComplianceRegion,
                InvoiceNumber = saleEvent.EventId,
                DueDate = dueDate,
                BalanceDue = balanceDue
            };

            if (showHowToPaySection)
            {
                // The due date passed here is the next unpaid installment's date when schedules
                // exist, not necessarily the invoice due date.
                FillOnlinePaymentDetails(data, saleEvent, templateName, dueDate, balanceDue);
            }

            data.ShowPaymentSchedules = showPaymentSchedules;
            if (showPaymentSchedules)
            {
                FillPaymentSchedules(data, paymentSchedules);
            }

            return data;
        }

        private static bool CanBuildInvoiceAppendixData(int saleEventId)
        {
            return saleEventId > 0;
        }

        private bool ShouldShowHowToPaySection(decimal balanceDue)
        {
            // A zero or negative balance never shows the how-to-pay section, whatever the
            // preference says.
            if (balanceDue <= 0)
            {
                return false;
            }

            return CompanyPreferences?.PrintOnlinePaymentInvoicePdfAppendix ?? false;
        }

        private bool ShouldShowPaymentSchedules()
        {
            return CompanyPreferences?.PrintPaymentSchedulesOnInvoicePdf ?? false;
        }

        private ISaleEvent GetSaleInvoice(int saleEventId, Guid invoiceUid)
        {
            // An empty UID rejects the request before any lookup.
            if (invoiceUid == Guid.Empty)
            {
                return null;
            }

            var saleService = CompanyFile.Application.CreateService<ISaleEventService>(CompanyFile);
            var saleEvent = saleService.GetItemById(saleEventId);
            // The stored UID must match the supplied one, so an id that points to a different
            // invoice, or to one with no UID, yields null.
            return saleEvent?.UID == invoiceUid ? saleEvent : null;
        }

        private static IFormAppendixData Ineligible()
        {
            return new FormAppendixData
            {
                IsEligible = false
            };
        }

        private bool IsSecurePaymentEnabled(ISaleEvent saleEvent)
        {
            // A missing payment method is treated as ArLink; any other method disables the
            // appendix.
            if (saleEvent == null || saleEvent.OnlinePaymentMethod.GetValueOrDefault((int)OnlinePaymentMethod.ArLink) != (int)OnlinePaymentMethod.ArLink)
            {
                return false;
            }

            var containerService = CompanyFile.Application.CreateService<IOnlinePaymentSettingsContainerService>(CompanyFile);
            var settings = containerService.GetOnlinePaymentSettingsContainer();
            return settings.OnlinePaymentsRegistrationStatus == OnlinePaymentsRegistrationStatus.Active;
        }

        private void FillOnlinePaymentDetails(IFormAppendixData data, ISaleEvent saleEvent, string templateName, DateTime bpayDueDate, decimal balanceDue)
        {
            var popeyeService = CompanyFile.Application.CreateService<IPopeyeService>(CompanyFile);
            // A missing data file GUID becomes the empty GUID string.
            var companyId = CompanyFile.Licence.DataFileGuid.GetValueOrDefault().ToString();
            var onlineInvoiceUrl = popeyeService.GetOnlineInvoiceURL(new PopeyeAPIInvoiceUrlInfo
            {
                InvoiceId = saleEvent.Id.ToString(CultureInfo.InvariantCulture),
                CompanyId = companyId,
                FormName = templateName,
                Source = DefaultPopeyeSource
            });

            if (onlineInvoiceUrl != null)
            {
                data.OnlineInvoiceUrl = onlineInvoiceUrl.EncryptedUrl;
                data.OnlineInvoiceQRCode = onlineInvoiceUrl.QRCode;
            }

            // BPay details are requested only when CanApplyBPay is true; null counts as false.
            if (!saleEvent.CanApplyBPay.GetValueOrDefault())
            {
                return;
            }

            // The balance goes to BPay in whole cents, for example 123.45 becomes "12345".
            var bpayAmountInCents = (balanceDue * 100).ToString("0", CultureInfo.InvariantCulture);
            var bpayDetails = popeyeService.GetBPayDetails(new PopeyeAPIBPayInfo
            {
                InvoiceId = saleEvent.UID.GetValueOrDefault().ToString(),
                CompanyId = companyId,
                DueDate = bpayDueDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                InvoiceNumber = saleEvent.EventId,
                Amount = bpayAmountInCents
            });

            if (bpayDetails == null)
            {
                return;
            }

            data.BillerCode = bpayDetails.BillerCode;
            data.CRN = bpayDetails.CRN;
            // BPay details show only when both biller code and CRN are non-blank.
            data.ShowBPayDetails = !string.IsNullOrWhiteSpace(data.BillerCode) &&
                                   !string.IsNullOrWhiteSpace(data.CRN);
        }

        private static void FillPaymentSchedules(IFormAppendixData data, IEnumerable<IFormAppendixPaymentSchedule> paymentSchedules)
        {
            foreach (var paymentSchedule in paymentSchedules)
            {
                data.PaymentSchedules.Add(paymentSchedule);
            }
        }

        private static IEnumerable<IFormAppendixPaymentSchedule> BuildPaymentSchedules(ISaleEvent saleEvent)
        {
            if (saleEvent.PaymentSchedules == null)
            {
                return Enumerable.Empty<IFormAppendixPaymentSchedule>();
            }

            // Rows are ordered by installment number and built lazily; CreateAppendixData
            // materialises them with ToList.
            return saleEvent.PaymentSchedules
                .OrderBy(schedule => schedule.InstallmentNumber)
                .Select(schedule => new FormAppendixPaymentSchedule
                {
                    Description = schedule.Description,
                    DueDateText = schedule.DueDate.HasValue
                        ? "Due " + schedule.DueDate.Value.ToString("dd/MM/yy", CultureInfo.InvariantCulture)
                        : string.Empty,
                    Status = GetPaymentScheduleStatus(schedule.ScheduleStatus),
                    AmountText = schedule.ReceivableAmount.ToString("C2")
                });
        }

        private static DateTime GetPaymentDueDate(ISaleEvent saleEvent)
        {
            if (saleEvent.PaymentSchedules == null)
            {
                return saleEvent.DueDate;
            }

            // Skips installments paid in full and takes the lowest-numbered remaining one that has
            // a due date. For example, with installment 1 paid and 2 partly paid, installment 2's
            // date is used.
            var nextScheduledInstallment = saleEvent.PaymentSchedules
                .Where(schedule => schedule.ScheduleStatus != InvoicePaymentScheduleStatus.PaidInFull)
                .OrderBy(schedule => schedule.InstallmentNumber)
                .FirstOrDefault(schedule => schedule.DueDate.HasValue);

            // If every installment is paid or undated, the invoice's own due date is used.
            return nextScheduledInstallment?.DueDate.Value ?? saleEvent.DueDate;
        }

        private static string GetPaymentScheduleStatus(InvoicePaymentScheduleStatus status)
        {
            switch (status)
            {
                case InvoicePaymentScheduleStatus.PartiallyPaid:
                    return "Partially paid";
                case InvoicePaymentScheduleStatus.PaidInFull:
                    return "Paid";
                // Any status other than partially paid or paid in full prints as "Unpaid".
                default:
                    return "Unpaid";
            }
        }
    }

    /// <summary>
    /// A schedule row held as display text only, already formatted for printing in the appendix.
    /// </summary>
    [Serializable]
    public class FormAppendixPaymentSchedule : IFormAppendixPaymentSchedule
    {
        public string Description { get; set; }
        public string DueDateText { get; set; }
        public string Status { get; set; }
        public string AmountText { get; set; }
    }
}
