/*
 * Rule callback that may rewrite the value in place through ref and returns a bool.
 */
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation
{
	public delegate bool ImportRuleHandler(ref string value, ImportRuleArgs e);
}
