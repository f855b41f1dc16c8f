using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import;
using VALNEVIK.Huxley.Services.API.Configuration;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation
{
    /// <summary>
    /// Extension of the ImportBaseService for Sales representations
    /// that exposes multiple validation managers to conduct specific validations
    /// for sales events (Invoices, Orders and Quotes).
    /// </summary>
    public abstract class SalesCustomValidatingImportService<T> : ImportBaseService where T : class, IAggregateRoot
    {
        protected enum SalesTypes
        {
            Invoices,
            SalesOrder,
            Quotation
        }

        private ImportValidationManager<ISaleEvent> _validationInvoicesManager;
        private ImportValidationManager<ISaleQuote> _validationQuotationManager;
        private ImportValidationManager<ISaleOrder> _validationOrderManager;

        /// <summary>
        /// Gets or sets the validation manager used for validation for ISaleEvent object.
        /// </summary>
        public ImportValidationManager<ISaleEvent> ImportSalesInvoicesValidationManager
        {
            get { return _validationInvoicesManager; }
            set { _validationInvoicesManager = value; }
        }

        /// <summary>
        /// Gets or sets the validation manager used for validation for ISaleQuote object.
        /// </summary>
        public ImportValidationManager<ISaleQuote> ImportSaleQuotationValidationManager
        {
            get { return _validationQuotationManager; }
            set { _validationQuotationManager = value; }
        }

        /// <summary>
        /// Gets or sets the validation manager used for validation for Isaleorder object.
        /// </summary>
        public ImportValidationManager<ISaleOrder> ImportSaleOrderValidationManager
        {
            get { return _validationOrderManager; }
            set { _validationOrderManager = value; }
        }

        /// <summary>
        /// Used by object to identify which sales type the current validation
        /// manager is used for.
        /// </summary>
        protected SalesTypes _salesType;

        protected SalesCustomValidatingImportService(ICompanyFile cf)
            : base(cf)
        {
            _validationInvoicesManager = new ImportValidationManager<ISaleEvent>(cf);
            _validationQuotationManager = new ImportValidationManager<ISaleQuote>(cf);
            _validationOrderManager = new ImportValidationManager<ISaleOrder>(cf);

            // These virtual methods run from the base constructor, before a derived constructor
            // body, so overrides must not depend on fields the derived class sets there. The
            // managers are created first because the overrides add rules to them. Common rules are
            // added before type-specific ones, so they run first.
            AddCommonFieldsValidations();
            AddImportInvoicesRules();
            AddImportQuoteRules();
            AddImportOrderRules();
        }

        /// <summary>
        /// Add the common fields validation that apply to Invoice, Order and Quote.
        /// </summary>
        private void AddCommonFieldsValidations()
        {
            AddCommonFieldsValidations<ISaleEvent>(_validationInvoicesManager);
            AddCommonFieldsValidations<ISaleOrder>(_validationOrderManager);
            AddCommonFieldsValidations<ISaleQuote>(_validationQuotationManager);
        }

        /// <summary>
        /// Virtual method to add the common validation fields for Sales module - ie. Taxcode, Employee, Suplier and ActivityStatementCategory.
        /// </summary>
        protected virtual void AddCommonFieldsValidations<TObject>(ImportValidationManager<TObject> ImportValidationManager) where TObject : IDomainObject
        {
        }

        /// <summary>
        /// Virtual method to add the importrule for invoice, it uses the ISalesImportService to get all the
        /// existing validation rules and add them into the manager.
        /// </summary>
        protected virtual void AddImportInvoicesRules()
        {
        }

        /// <summary>
        /// Virtual method to add the importrule for salesorder, it uses the ISalesImportService to get all the
        /// existing validation rules and add them into the manager.
        /// </summary>
        protected virtual void AddImportOrderRules()
        {
        }

        /// <summary>
        /// Virtual method to add the importrule for salesquote, it uses the ISalesImportService to get all the
        /// existing validation rules and add them into the manager.
        /// </summary>
        protected virtual void AddImportQuoteRules()
        {
        }

        /// <summary>
        /// Completes required field checks across an entire record leaving it to type specific
        /// import managers to handle individual file fields. Additional validation to test
        /// required is only executed once and only on the first (header) record.
        /// </summary>
        public IEnumerable<IValidationResult> ValidateRawRecord(ImportAction action, IEnumerable<IRecord> records,
            IEnumerable<PropertyMapping> mappings, T entity, ref int lineCounter)
        {
            var results = new List<IValidationResult>();

            bool header = true;
            int recordIndex = 0;

            foreach (IRecord r in records)
            {
                foreach (PropertyMapping mapping in mappings)
                {
                    // Fields is indexed by ColumnNumber. The value is copied to a local because an
                    // indexer cannot be passed by ref.
                    var fieldValue = r.Fields[mapping.ColumnNumber];
                    IEnumerable<IValidationResult> vr = getValidateResult(action, ref fieldValue, mapping.Property, entity,
                        header, recordIndex);

                    results.AddRange(vr);

                    // Written back every time, so any rewrite made by a rule lands in the record.
                    r.Fields[mapping.ColumnNumber] = fieldValue;
                }

                recordIndex++;
                // Only the first record is treated as the header, and every later record is a
                // detail line.
                header = false;
                // lineCounter advances once per record whether or not the record produced results,
                // so the caller's count stays in step with the file across calls.
                lineCounter++;
            }

            return results;
        }

        private IEnumerable<IValidationResult> getValidateResult(ImportAction action, ref string fieldValue,
            string fieldName, object entity, bool header, int recordIndex)
        {
            // _salesType is Invoices until a derived class sets it. The fall-through after the
            // switch also uses the invoice manager, for values outside the enum.
            switch (_salesType)
            {
                case SalesTypes.Invoices:
                    // The cast throws InvalidCastException when entity does not match the current
                    // sales type. A null entity passes the cast.
                    return _validationInvoicesManager.Validate(action, ref fieldValue, fieldName, (ISaleEvent)entity, header, recordIndex);
                case SalesTypes.Quotation:
                    return _validationQuotationManager.Validate(action, ref fieldValue, fieldName, (ISaleQuote)entity, header, recordIndex);
                case SalesTypes.SalesOrder:
                    return _validationOrderManager.Validate(action, ref fieldValue, fieldName, (ISaleOrder)entity, header, recordIndex);
            }

            return _validationInvoicesManager.Validate(action, ref fieldValue, fieldName, (ISaleEvent)entity, header, recordIndex);
        }

        /// <summary>
        /// Validates the business object against the business rules of the
        /// validation manager for the current sales type.
        /// </summary>
        public IEnumerable<IValidationResult> ValidateBusinessObject(ImportAction action, object entity)
        {
            // Routing follows the same rules as getValidateResult, with Invoices as the default
            // and the fall-through.
            switch (_salesType)
            {
                case SalesTypes.Invoices:
                    return _validationInvoicesManager.Validate(action, (ISaleEvent)entity);
                case SalesTypes.Quotation:
                    return _validationQuotationManager.Validate(action, (ISaleQuote)entity);
                case SalesTypes.SalesOrder:
                    return _validationOrderManager.Validate(action, (ISaleOrder)entity);
            }

            return _validationInvoicesManager.Validate(action, (ISaleEvent)entity);
        }
    }
}
