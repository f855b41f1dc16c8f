/*
 * Reads a bank file into statement-level information and a sequence of statement lines.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Banking;
using VALNEVIK.Huxley.API.Services.Banking;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Import
{
	internal interface IBankFormatReader
	{
		IBankStatementInformation BankStatementInformation();

		IEnumerable<IBankStatementLine> Lines();
	}
}
