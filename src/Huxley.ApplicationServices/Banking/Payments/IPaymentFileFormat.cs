/*
 * Processes payment lines one at a time with a separate Flush; header and each line validate
 * separately into result lists.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments
{
	internal interface IPaymentFileFormat
	{
		void ProcessLine(IBankPaymentLine line);
		void Flush();

		List<IValidationResult> ValidateHeader();
		List<IValidationResult> ValidateLine(IBankPaymentLine bankLine);
	}
}
