namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation
{
    using System.Collections.Generic;
    using System.Linq;

    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Core.Validation;
    using VALNEVIK.Huxley.ValidationFramework;

    /// <summary>
    /// Defines the arguments that are passed to the import rule handler.
    /// </summary>
    public class ImportRuleArgs
    {
        #region Properties

        /// <summary>
        /// Gets or sets the company file.
        /// </summary>
        /// <value>The company file.</value>
        public ICompanyFile CompanyFile { get; private set; }
        
        /// <summary>
        /// Gets or sets the domain object.
        /// </summary>
        /// <value>The domain object.</value>
        public IDomainObject ExistingEntity { get; private set; }

        /// <summary>
        /// Returns true if the row is a header row
        /// </summary>
        public bool IsHeader { get; set; }

        /// <summary>
        /// The record count for the current file. If the current line/record is the header then return 0
        /// </summary>
        public int RecordIndex { get; set; }

        /// <summary>
        /// Returns the first result in the list
        /// </summary>
        public IValidationResult Result
        {
            // The constructor seeds one result, so handlers can set e.Result.Code directly without
            // adding one first. If Results is emptied, this returns null.
            get { return Results.FirstOrDefault(); }
        }

        /// <summary>
        /// Gets or sets the results.
        /// </summary>
        /// <value>The results.</value>
        public IList<IValidationResult> Results { get; private set; }

        /// <summary>
        /// Gets or sets the rule.
        /// </summary>
        /// <value>The rule.</value>
        public ImportRule Rule { get; private set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportRuleArgs"/> class.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <param name="companyFile">The company file.</param>
        /// <param name="existingEntity">The existing entity.</param>
        public ImportRuleArgs(ImportRule rule, ICompanyFile companyFile, IDomainObject existingEntity)
        {
            // Handlers reach their parameters and PropertyName through Rule.
            Rule = rule;
            CompanyFile = companyFile;
            ExistingEntity = existingEntity;

            // Only the reference is read-only. Handlers may add further results to the list.
            Results = new List<IValidationResult>();
            Results.Add(new ValidationResult());
        }
    }
}
