/*
 * Bit flags for payment kinds, one bit each, so values combine with bitwise OR.
 */
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Banking;
using System;
using VALNEVIK.Huxley.API.Services.Banking;

namespace VALNEVIK.Huxley.ApplicationServices.Banking
{
	[Flags]
	public enum PaymentType
	{
		None = 0x00,
		/// <summary>
		/// For example, SpendMoney | PayBill gives 3.
		/// </summary>
		SpendMoney = 0x01,
		PayBill = 0x02,
		PayEmployee = 0x04,
		PayLiabilities = 0x08,
		All = None
	}
}
