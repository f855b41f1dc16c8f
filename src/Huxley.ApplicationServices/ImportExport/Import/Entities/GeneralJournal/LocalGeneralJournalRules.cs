/*
 * General journal import rules whose only behaviour on top of the base rules is to read every
 * line's amount from the single "Amount" column. InitImportRules passes straight through to the
 * base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.ApplicationServices.ImportExport;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.DataFactories.GeneralJournal;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities.GeneralJournal
{
    /// <summary>
    /// Import Rule of General Journal.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class LocalGeneralJournalRules<T> : GeneralJournalImportRuleBase<T>
    where T : class, IAggregateRoot
    {
        #region "Properties"
        /// <summary>
        /// Function for retrieving the all amount values; this depends on the region
        /// </summary>
        protected override Func<int, IList<string>> GetAllAmountValuesFunc
        {
            get
            {
                // Returns a function of the record count, so the list is built on each call from
                // the current line values.
                return recordCount =>
                   {
                       // Unlike the Premier rules, the amount comes straight from "Amount" with no
                       // debit and credit merging.
                       return JournalService.GetAllLineValues("Amount")
                           .ToList(recordCount);
                   };
            }
        }
        #endregion
        #region "Constructors"
        public LocalGeneralJournalRules(ICompanyFile cf, GeneralJournalImportService importService)
            : base(cf, importService)
        {
        }
        #endregion

        #region "Validation"
        public override void InitImportRules()
        {
            base.InitImportRules();
        }
        #endregion
    }

}
