/*
 * Declares the pay-bill helper object as an empty subclass of SimpleTransferHelperObject that
 * implements IPayBillHelperObject. All of its data comes from the base class. PayBillHelperService
 * creates it in GetNewItem and reads its event fields and EventAmount to build a cash payment.
 */
using VALNEVIK.Huxley.API.Accounting.Services;
using VALNEVIK.Huxley.API.BusinessRules;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums.Accounting;
using VALNEVIK.Huxley.API.Exceptions;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Banking;
using VALNEVIK.Huxley.API.Services.Tax;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.IAPI;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    public class PayBillHelperObject : SimpleTransferHelperObject, IPayBillHelperObject
    {
    }
}
