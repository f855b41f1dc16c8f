// Stand-in for the product's API model: the contract of the bank payment services (PaymentServiceAU/NZ implement it) (VALNEVIK.Huxley.API.Services.Banking).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Banking
{
    public interface IPaymentsService : IService
    {
        IEnumerable<IBankFileFormatOptions> GetBankFormatOptions(ICashPaymentEvent paymentEvent);
        IBankFileFormatOptions GetOnlineBankFormatOption();
        IEnumerable<IValidationResult> Validate(ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime transmissionDate, DateTime systemProcessingDate, IBankFileFormatOptions bankFileFormatOptions);
        ICashPaymentEvent ProcessPayment(ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime transmissionDate, DateTime systemProcessingDate, IBankFileFormatOptions bankFileFormatOptions, bool generateBankFile, out byte[] bankFileBuffer);
        byte[] RecreateBankFile(ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime systemProcessingDate, IBankFileFormatOptions bankFileFormatOptions);
        PurplePayResponse OnlineProcess(string sessionToken, ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime systemProcessingDate);
    }
}
