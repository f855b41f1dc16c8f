/*
 * Checks an imported tax code string against the organisation's tax codes, held in a dictionary
 * keyed by id, and against a list of category rules supplied by the caller. ValidateTaxCodeType
 * first checks the code's length, characters and existence through GetTaxCodeByCode. It then
 * expands a consolidated code into its child codes through GetChildTaxCodes and GetTaxCodeById,
 * maps each child's TaxCodeType to a TaxCodeCategory, and tests it against the rules and the
 * import type. The first failing test returns its ValidationCodes value, and Ok is returned when
 * none fails. The lookup helpers only read the dictionary passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Utilities.Context;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    internal class TaxCodeHelper
    {
        /// <summary>
        /// Tax codes keyed by id; the instance passed in is kept as is, so later changes made by
        /// its owner are seen by every lookup.
        /// </summary>
        private readonly IDictionary<int, ITaxCode> _taxCodes;

        public TaxCodeHelper(IDictionary<int, ITaxCode> taxCodes)
        {
            // A null dictionary is rejected here so that the lookups never need to check for it.
            if (taxCodes == null)
            {
                throw new ArgumentNullException("taxCodes");
            }

            _taxCodes = taxCodes;
        }

        /// <summary>
        /// Coarse grouping of TaxCodeType values used by the validation rules and produced by
        /// GetTaxCodeCategory; Unknown (zero) is both the default value and the result for any type
        /// that is not mapped.
        /// </summary>
        internal enum TaxCodeCategory
        {
            Unknown = 0x00,
            NonGst = 0x01,
            Gst = 0x02,
            Lct = 0x03,
            ImportDuty = 0x04,
            InputTaxed = 0x05,
            Invalid = 0x06
        }

        internal enum ImportType
        {
            Journal,
            Sales,
            Purchase,
            ReceiveMoney,
            SpendMoney
        }

        /// <summary>
        /// Returns the first failing ValidationCodes for the code, or Ok. In each rule tuple, Item1
        /// is a category, Item2 a flag and Item3 the code returned when that rule applies. A null
        /// or empty code is not checked at all and yields Ok.
        /// </summary>
        public ValidationCodes ValidateTaxCodeType(List<Tuple<TaxCodeCategory?, bool?, ValidationCodes?>> taxValidationRule, string taxCodes, ImportType importType, bool isHuxleyFormat)
        {
            if (!string.IsNullOrEmpty(taxCodes))
            {
                // Looked up before the format checks but used only after them; null means no tax
                // code in the dictionary has exactly this Code.
                ITaxCode orgTaxCodeItem = GetTaxCodeByCode(taxCodes);

                // Checks run in the order length, characters, existence, so for example "ABCD"
                // fails as too long even if it also doesn't exist.
                if (taxCodes.Length > 3)
                {
                    return ValidationCodes.InvalidVALNEVIKTaxCodeTooLong;
                }
                else if (!Regex.IsMatch(taxCodes, @"^[a-zA-Z0-9\-]*$"))
                {
                    // The pattern accepts only ASCII letters, digits and hyphens: "G-1" passes,
                    // while "G 1" fails.
                    return ValidationCodes.InvalidVALNEVIKTaxCodeCharacteristics;
                }
                else if (orgTaxCodeItem == null)
                {
                    return ValidationCodes.InvalidVALNEVIKTaxCodeNotExist;
                }

                // A consolidated code with children is checked child by child; any other code is
                // checked as itself.
                var allUnitTaxes = GetChildTaxCodes(orgTaxCodeItem);

                foreach (var taxItem in allUnitTaxes)
                {
                    // Rules whose category equals this unit tax's category.
                    var allTaxTypes = taxValidationRule.Where(x => x.Item1.HasValue && x.Item1.Value == GetTaxCodeCategory(taxItem.CodeType));

                    if (allTaxTypes.Any())
                    {
                        if (allTaxTypes.Where(x => x.Item1.HasValue
                                                    && ((x.Item1.Value == TaxCodeCategory.Invalid && importType != ImportType.Purchase) || x.Item1.Value == TaxCodeCategory.Unknown)
                                                    && x.Item1.Value != TaxCodeCategory.Invalid
                                                    && x.Item1.Value != TaxCodeCategory.Unknown && x.Item2.HasValue && x.Item2.Value).Any())
                        {
                            return ValidationCodes.InvalidVALNEVIKTaxCodeInvalidType;
                        }

                        // For the Huxley format, a unit tax that matched a rule needs no further
                        // checks here.
                        if (isHuxleyFormat)
                        {
                            continue;
                        }

                        // Outside Purchase imports, a flagged rule for a different category (not
                        // Invalid or Unknown) makes the first matching rule's Item3 the result,
                        // when it has one; otherwise checking carries on.
                        if (taxValidationRule.Where(x => x.Item1.HasValue
                                                && x.Item1.Value != GetTaxCodeCategory(taxItem.CodeType)
                                                && x.Item1.Value != TaxCodeCategory.Invalid
                                                && x.Item1.Value != TaxCodeCategory.Unknown && importType != ImportType.Purchase
                                                && x.Item2.HasValue && x.Item2.Value).Any())
                        {
                            if (allTaxTypes.First().Item3.HasValue)
                            {
                                return allTaxTypes.First().Item3.Value;
                            }
                        }

                        if (!allTaxTypes.Where(x => x.Item2.HasValue && x.Item2.Value && x.Item1.Value != GetTaxCodeCategory(taxItem.CodeType)).Any())
                        {
                            continue;
                        }
                        else
                        {
                            return taxValidationRule.Where(x => x.Item2.HasValue && x.Item2.Value && x.Item1.Value != GetTaxCodeCategory(taxItem.CodeType)).First().Item3.Value;
                        }
                    }

                    // Unit taxes matched by no rule are checked by import type instead.
                    if (importType == ImportType.Sales)
                    {
                        if (allTaxTypes.Where(x => x.Item1.HasValue && x.Item1.Value == TaxCodeCategory.Lct).Count() > 1)
                        {
                            return ValidationCodes.InvalidVALNEVIKTaxCodeInvalidForSales;
                        }

                        // For Sales, the GST, non-GST and LCT categories pass; import duty,
                        // OperateIn (Invalid) and unmapped (Unknown) types give
                        // UnsupportedTaxCodeTypeImport.
                        if ((GetTaxCodeCategory(taxItem.CodeType) != TaxCodeCategory.ImportDuty
                            && !(GetTaxCodeCategory(taxItem.CodeType) == TaxCodeCategory.Invalid && importType != ImportType.Purchase)
                            && GetTaxCodeCategory(taxItem.CodeType) != TaxCodeCategory.Unknown))
                        {
                            continue;
                        }

                        return ValidationCodes.UnsupportedTaxCodeTypeImport;
                    }
                    else
                    {
                        // Outside Sales, an LCT unit tax is rejected for every import type except
                        // ReceiveMoney; other categories pass.
                        if (GetTaxCodeCategory(taxItem.CodeType) == TaxCodeCategory.Lct && importType != ImportType.ReceiveMoney)
                        {
                            return ValidationCodes.InvalidVALNEVIKTaxCodeInvalidForPurchase;
                        }
                    }
                }
            }

            return ValidationCodes.Ok;
        }

        /// <summary>
        /// A consolidated code with at least one child id is replaced by the child codes resolved
        /// through GetTaxCodeById. Any other code, including null, comes back as a one-element
        /// sequence. The Select is lazy, so the children are looked up only when the result is
        /// enumerated.
        /// </summary>
        internal IEnumerable<ITaxCode> GetChildTaxCodes(ITaxCode taxCode)
        {
            if (taxCode != null && taxCode.CodeType == TaxCodeType.Consolidated
                && taxCode.Children != null && taxCode.Children.Count > 0)
            {
                return taxCode.Children.Select(GetTaxCodeById);
            }
            return new[] { taxCode };
        }

        /// <summary>
        /// Same lookup as GetTaxCodeByCode, reduced to its id; returns null when no code matches.
        /// </summary>
        internal int? GetTaxCodeIdByCode(string code)
        {
            var taxCode = GetTaxCodeByCode(code);

            if (taxCode != null)
            {
                return taxCode.Id;
            }

            return null;
        }

        internal ITaxCode GetTaxCodeByCode(string code)
        {
            if (String.IsNullOrEmpty(code))
            {
                return null;
            }
            // Linear scan with exact, case-sensitive comparison; when codes repeat, the first one
            // the dictionary enumerates wins.
            return _taxCodes.Values.FirstOrDefault(tc => tc.Code == code);
        }

        internal ITaxCode GetTaxCodeById(int id)
        {
            // Ids for which IsNew() holds return null without touching the dictionary.
            if (id.IsNew())
            {
                return null;
            }
            ITaxCode taxcode;
            if (_taxCodes.TryGetValue(id, out taxcode))
            {
                return taxcode;
            }
            return null;
        }

        /// <summary>
        /// Maps ExemptIn, ExemptOut and NotReportIn to NonGst, Tariff to ImportDuty, OperateIn to
        /// Invalid, and every type not listed to Unknown.
        /// </summary>
        internal TaxCodeCategory GetTaxCodeCategory(TaxCodeType codeType)
        {
            switch (codeType)
            {
                case TaxCodeType.ExemptIn:
                case TaxCodeType.ExemptOut:
                case TaxCodeType.NotReportIn:
                    {
                        return TaxCodeCategory.NonGst;
                    }
                case TaxCodeType.Gst:
                    {
                        return TaxCodeCategory.Gst;
                    }
                case TaxCodeType.Lct:
                    {
                        return TaxCodeCategory.Lct;
                    }
                case TaxCodeType.Tariff:
                    {
                        return TaxCodeCategory.ImportDuty;
                    }
                case TaxCodeType.OperateIn:
                    {
                        return TaxCodeCategory.Invalid;
                    }
                default:
                    {
                        return TaxCodeCategory.Unknown;
                    }
            }
        }
    }
}
