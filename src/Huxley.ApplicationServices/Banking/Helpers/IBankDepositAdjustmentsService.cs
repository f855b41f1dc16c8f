/*
 * Contract for IBankDepositAdjustments. GetBankDepositAdjustments gives the helper for an account
 * id, and SetFeeTax and SetAdjustmentTax apply a tax code to a tax-inclusive amount and return the
 * helper. Process takes the helper, and one overload also gives validation results and a flag to
 * check for warnings.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    public interface IBankDepositAdjustmentsService : IService, IValidator
    {
        IBankDepositAdjustments SetFeeTax(IBankDepositAdjustments helper, ITaxCode taxCode, decimal inclusiveAmount);
        IBankDepositAdjustments SetAdjustmentTax(IBankDepositAdjustments helper, ITaxCode taxCode, decimal inclusiveAmount);
        IBankDepositAdjustments GetBankDepositAdjustments(int accountId);
        IBankDepositAdjustments Process(IBankDepositAdjustments bankDepositAdjustments, out IEnumerable<IValidationResult> results, bool checkForWarnings);
        IBankDepositAdjustments Process(IBankDepositAdjustments bankDepositAdjustments);
    }
}
