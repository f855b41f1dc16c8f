/*
 * Exposes account budget details for export through the shared ExportService pipeline, which loads
 * the items, turns each into one line record and encodes it. It changes only the formatter, which
 * leaves every column except account number and name empty for header accounts.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    [RegisterProfiledType(typeof(IAccountBudgetExportService), ProductCode.Unknown, ComplianceRegion.Unknown)]
    [EndpointContract(typeof(IAccountBudgetExportService))]
    public class AccountBudgetExportService : ExportService<IAccountBudgetDetails, IAccountBudgetPresentationExportService>, IAccountBudgetExportService
    {
        public AccountBudgetExportService(ICompanyFile cf) : base(cf)
        {
        }

        /// <summary>
        /// The parameters are ignored, and a new formatter is built for each export run.
        /// </summary>
        protected override IExportFormatter<IAccountBudgetDetails> GetFormatter(object[] parameters)
        {
            return new AccountBudgetExportFormatter(CompanyFile);
        }

    }
}
