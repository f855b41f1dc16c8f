using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    /// <summary>
    /// The spend money import's part that finds the payee: the card the row names (by name, card ID or record ID, as the import
    /// identifies cards), and whether the company file names its accounts by alphanumeric identifiers rather than by number.
    /// </summary>
    public partial class CashPaymentImportService
    {
        private static readonly CardType[] PayeeCardTypes = { CardType.Supplier, CardType.Employee, CardType.Personal, CardType.Customer };

        /// <summary>Whether the company file names its accounts by alphanumeric identifiers (its preference).</summary>
        private static new bool UseAlphaAccountidentifier(ICompanyFile cf)
        {
            var preferences = cf.Application.CreateService<ICompanyPreferencesService>(cf).GetPreferences() as IIntCompanyPreferences;
            return preferences != null && preferences.UseAlphaAccountIdentifier;
        }

        /// <summary>
        /// Checks the payee once for the row: a row that names no card pays no card; one that names a card must name exactly one
        /// payee, whose id then stands in all the card fields of the row.
        /// </summary>
        private bool ValidationCardValid(ref string value, ImportRuleArgs e)
        {
            if (_cardValidated)
            {
                return true;
            }
            _cardValidated = true;

            var named = new[] { PROPERTY_LAST_NAME, PROPERTY_FIRST_NAME, PROPERTY_CARD_ID, PROPERTY_RECORD_ID }
                .Where(p => Mappings.Any(m => m.Property == p))
                .Any(p => !string.IsNullOrEmpty(GetRecordValue(p)));
            if (!named)
            {
                return true;
            }

            var cards = GetCards(PayeeCardTypes);
            if (cards.Count != 1)
            {
                value = string.Empty;
                UpdateCardRelatedFields(string.Empty);
                e.Result.Code = cards.Count == 0 ? ValidationCodes.ImportCardNotFound : ValidationCodes.DuplicateCardImported;
                return false;
            }

            value = cards[0].Id.ToString();
            UpdateCardRelatedFields(value);
            return true;
        }
    }
}
