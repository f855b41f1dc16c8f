/*
 * Validate reports whether a value passes; Message, Parameters and an optional ValidationCode
 * accompany it.
 */
using VALNEVIK.Huxley.API.Core.Banking;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.Validation
{
	internal interface IValidateFieldAttribute
	{
		string Message { get; set; }
		bool Validate(object value);
		object[] Parameters { get; }
		API.ValidationCodes? ValidationCode { get; }
	}
}
