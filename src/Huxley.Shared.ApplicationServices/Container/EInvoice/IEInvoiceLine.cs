/*
 * Describes one e-invoice line. Unit count, prices and discount may be null, while TaxRate is a
 * double and Total a required decimal.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	public interface IEInvoiceLine
	{
		string Description { get; set; }

		string UnitOfMeasure { get; set; }

		decimal? UnitCount { get; set; }

		decimal? UnitPriceExGST { get; set; }

		decimal? UnitPriceIncGST { get; set; }

		string TaxCode { get; set; }

		double TaxRate { get; set; }

		decimal? DiscountPercent { get; set; }

		decimal Total { get; set; }
	}
}
