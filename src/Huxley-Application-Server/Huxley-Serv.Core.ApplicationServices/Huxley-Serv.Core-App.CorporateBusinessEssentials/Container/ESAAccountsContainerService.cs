/*
 * Writes opening balances, where each dictionary entry names an account by id and the balance to
 * set on it. Each account is loaded, given the new balance, validated and then updated through
 * ISAPIAccountService. The data session is submitted once, after every entry has passed.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IESAAccountsContainerService), ProductCode.Any, ComplianceRegion.Any)]
    [EndpointContract(typeof(IESAAccountsContainerService))]
    public class ESAAccountsContainerService :
        ObjectContainerBusinessServiceBase<ESAAccountsContainer, IESAAccountsContainer>,
        IESAAccountsContainerService
    {

        public ESAAccountsContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// Calls the application's CreateService for this company file on every call; no field
        /// holds the result.
        /// </summary>
        private IAccountService GetAccountService()
        {
            return CompanyFile.Application.CreateService<IAccountService>(CompanyFile);
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IESAAccountsContainer container, bool ignoreWarnings)
        {
            var openingBalances = container.AccountBalance;

            var results = new List<IValidationResult>();
            // Results accumulate across entries, so the checks below also see earlier accounts'
            // results: if entry one passes with a warning while ignoreWarnings is true, that
            // warning stays in the returned list alongside later results.
            foreach (var openingBal in openingBalances)
            {   
                var columnIdValue = openingBal.Key;
                IAccount account = GetAccountService().GetItemById(columnIdValue);
                account.OpeningBalance.Value = openingBal.Value;

                results.AddRange(ValidateObject(account, session, context));
                // An early return skips SubmitChanges below, so nothing staged by earlier
                // iterations is submitted by this method.
                if (results.Any(x => x.Severity == Severity.Error)) { return results; }

                if(ignoreWarnings == false)
                {
                    // if there are warnings return the results, we are not processing.
                    if (results.Any(x => x.Severity == Severity.Warning)) { return results; }
                }

                IAccount entity;

                results.AddRange(UpdateServiceObject<ISAPIAccountService, IAccount>(account, out entity));
            }

            // With an empty dictionary no account is touched, but the session is still submitted
            // and an empty list is returned.
            session.SubmitChanges();

            return results;
        }
    }
}
