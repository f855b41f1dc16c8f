/*
 * Maps each import type and subtype pair to the service interface that handles it, and builds
 * configured import service instances for a company file. A static declaration table is filtered
 * by a product-code gate. Each entry that passes is resolved through the application's service
 * factory, stamped with its main type and subtype, then given its optional initializer. Callers
 * either ask for one service by type pair or get every service the company's product allows. Type
 * metadata can also be built for a service, with some property labels reworded when the compliance
 * region is Asia.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using EntityReference = VALNEVIK.Huxley.API.Entities.EntityReference;
using Configuration = VALNEVIK.Huxley.API.Configuration;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import
{
    public static class ImportUtilities
    {
        /// <summary>
        /// The import service declarations.
        /// </summary>
        private static readonly IReadOnlyCollection<ImportServiceDeclaration> ImportServices = new[]
        {
            ImportServiceDeclaration.Create<ITaxCodeImportService>(ImportExportTypes.TaxCode, ImportExportSubTypes.TaxCode_General),
            ImportServiceDeclaration.Create<ITaxCodeImportService>(ImportExportTypes.TaxCode, ImportExportSubTypes.TaxCode_GeneralShortFormat, x => ((ITaxCodeImportService)x).IsConsolidated = true),
            ImportServiceDeclaration.Create<IAccountImportService>(ImportExportTypes.Account, ImportExportSubTypes.Account_General),
            ImportServiceDeclaration.Create<IAccountBudgetImportService>(ImportExportTypes.Account, ImportExportSubTypes.AccountBudget_Amounts),
            ImportServiceDeclaration.Create<IAccountImportService>(ImportExportTypes.Data, ImportExportSubTypes.ReceiveFromAccountant),
            ImportServiceDeclaration.Create<IItemImportService>(ImportExportTypes.Item, ImportExportSubTypes.Item_General),
            ImportServiceDeclaration.Create<IJobImportService>(ImportExportTypes.Job, ImportExportSubTypes.Job_General),
            ImportServiceDeclaration.Create<ICustomListValueImportService>(ImportExportTypes.CustomListValue, ImportExportSubTypes.CustomListValue_Value),
            ImportServiceDeclaration.Create<IActivityImportService>(ImportExportTypes.Activity, ImportExportSubTypes.Activity_General),
            ImportServiceDeclaration.Create<IActivitySlipImportService>(ImportExportTypes.ActivitySlip, ImportExportSubTypes.ActivitySlip_General),
            ImportServiceDeclaration.Create<ITimesheetImportService>(ImportExportTypes.Timesheet, ImportExportSubTypes.Timesheet_General),
            ImportServiceDeclaration.Create<IGeneralJournalImportService>(ImportExportTypes.GeneralJournal, ImportExportSubTypes.GeneralJournal_General),
            ImportServiceDeclaration.Create<IPayBillImportService>(ImportExportTypes.PayBill, ImportExportSubTypes.PayBill_General),
            ImportServiceDeclaration.Create<ICashPaymentImportService>(ImportExportTypes.CashPayment, ImportExportSubTypes.CashPayment_General),
            ImportServiceDeclaration.Create<IReceivePaymentImportService>(ImportExportTypes.ReceivePayment, ImportExportSubTypes.ReceivePayment_General),
            ImportServiceDeclaration.Create<ICashReceiptImportService>(ImportExportTypes.CashReceipt, ImportExportSubTypes.CashReceipt_General),
            ImportServiceDeclaration.Create<IInventoryAdjustmentImportService>(ImportExportTypes.InventoryAdjustment, ImportExportSubTypes.InventoryAdjustment_General),
            ImportServiceDeclaration.Create<ITransactionJournalImportService>(ImportExportTypes.TransactionJournal, ImportExportSubTypes.TransactionJournal_General),
            ImportServiceDeclaration.Create<ICardImportService>(ImportExportTypes.Card, ImportExportSubTypes.Card_General),
            ImportServiceDeclaration.Create<ICardSupplierImportServices>(ImportExportTypes.Card, ImportExportSubTypes.Card_Supplier),
            ImportServiceDeclaration.Create<ICardEmployeeImportServices>(ImportExportTypes.Card, ImportExportSubTypes.Card_Employee),
            ImportServiceDeclaration.Create<ICardPersonalImportServices>(ImportExportTypes.Card, ImportExportSubTypes.Card_Personal),
            ImportServiceDeclaration.Create<IContactLogImportService>(ImportExportTypes.ContactLog, ImportExportSubTypes.ContactLog_General),
            ImportServiceDeclaration.Create<ISalesServiceImportService>(ImportExportTypes.Sales, ImportExportSubTypes.Sales_Service),
            ImportServiceDeclaration.Create<ISalesItemImportService>(ImportExportTypes.Sales, ImportExportSubTypes.Sales_Item),
            ImportServiceDeclaration.Create<ISalesProImportService>(ImportExportTypes.Sales, ImportExportSubTypes.Sales_Pro),
            ImportServiceDeclaration.Create<ISalesTimebillingImportService>(ImportExportTypes.Sales, ImportExportSubTypes.Sales_Timebilling),
            ImportServiceDeclaration.Create<ISalesMiscImportService>(ImportExportTypes.Sales, ImportExportSubTypes.Sales_Misc),
            ImportServiceDeclaration.Create<IPurchaseServiceImportService>(ImportExportTypes.Purchase, ImportExportSubTypes.Purchase_Service),
            ImportServiceDeclaration.Create<IPurchaseItemImportService>(ImportExportTypes.Purchase, ImportExportSubTypes.Purchase_Item),
            ImportServiceDeclaration.Create<IPurchaseProImportService>(ImportExportTypes.Purchase, ImportExportSubTypes.Purchase_Pro),
            ImportServiceDeclaration.Create<IPurchaseMiscImportService>(ImportExportTypes.Purchase, ImportExportSubTypes.Purchase_Misc),
            ImportServiceDeclaration.Create<IJobImportService>(ImportExportTypes.TimesheetJob, ImportExportSubTypes.TimesheetJob_General),
        }.ToList();

        /// <summary>
        /// Immutable description of one table entry. The private constructor forces creation
        /// through Create&lt;T&gt;, whose constraint keeps ServiceInterface an IIntImportService
        /// type, so the cast in the private CreateImportService overload matches the declared
        /// interface.
        /// </summary>
        private class ImportServiceDeclaration
        {
            public ImportExportTypes Type { get; }
            public ImportExportSubTypes Subtype { get; }
            public Type ServiceInterface { get; }
            /// <summary>
            /// May be null. When present, it runs after MainType and SubType are set, so it can
            /// rely on both.
            /// </summary>
            public Action<IIntImportService> Initializer { get; }

            private ImportServiceDeclaration(ImportExportTypes type, ImportExportSubTypes subtype, Type serviceInterface, Action<IIntImportService> initializer)
            {
                Type = type;
                Subtype = subtype;
                ServiceInterface = serviceInterface;
                Initializer = initializer;
            }

            public static ImportServiceDeclaration Create<T>(ImportExportTypes type, ImportExportSubTypes subtype, Action<IIntImportService> initializer = null)
                where T : IIntImportService => new ImportServiceDeclaration(type, subtype, typeof(T), initializer);
        }

        /// <summary>
        /// Decides whether the company's product offers a type, gating on the main type only,
        /// except for Sales. Timesheet, Activity and ActivitySlip need a product code above
        /// Dynamic. Job, PayBill, ReceivePayment, InventoryAdjustment, Purchase and TimesheetJob
        /// are refused only for AccountingLite. Every type not listed is allowed.
        /// </summary>
        private static bool ShouldCreateImportService(this ICompanyFile @this, ImportExportTypes type, ImportExportSubTypes subType)
        {
            var product = @this.ProductProfile.ProductCode;

            switch (type)
            {
                // Timesheet
                case ImportExportTypes.Timesheet:
                    // The greater-than test depends on the numeric order of the ProductCode enum
                    // values, not on a named set of products.
                    return product > Configuration.ProductCode.Dynamic;

                case ImportExportTypes.Job:
                    return product != Configuration.ProductCode.AccountingLite;

                // Activity
                case ImportExportTypes.Activity:
                    return product > Configuration.ProductCode.Dynamic;

                case ImportExportTypes.ActivitySlip:
                    return product > Configuration.ProductCode.Dynamic;

                case ImportExportTypes.PayBill:
                    return product != Configuration.ProductCode.AccountingLite;

                case ImportExportTypes.ReceivePayment:
                    return product != Configuration.ProductCode.AccountingLite;

                case ImportExportTypes.InventoryAdjustment:
                    return product != Configuration.ProductCode.AccountingLite;

                // Purchases
                case ImportExportTypes.Purchase:
                    return product != Configuration.ProductCode.AccountingLite;

                case ImportExportTypes.TimesheetJob:
                    return product != Configuration.ProductCode.AccountingLite;

                // Sales
                case ImportExportTypes.Sales:
                    // Only the time-billing subtype is gated. For example, Sales_Service makes the
                    // first operand true and short-circuits, so it passes for any product, while
                    // Sales_Timebilling passes only when the product code ranks above Dynamic.
                    return subType != ImportExportSubTypes.Sales_Timebilling || product > Configuration.ProductCode.Dynamic;

                default:
                    return true;
            }
        }

        /// <summary>
        /// Creates the service from its runtime interface type through the application factory,
        /// passing the company file. MainType and SubType are assigned before the optional action
        /// runs, which is the order the declaration initializers rely on. An explicit cast throws
        /// InvalidCastException if the created object is not an IIntImportService.
        /// </summary>
        private static IIntImportService CreateImportService(this ICompanyFile @this, ImportExportTypes mainType, ImportExportSubTypes subType, Type serviceType, Action<IIntImportService> postCreatedAction = null)
        {
            var service = (IIntImportService) @this.Application.CreateService(serviceType, @this);
            service.MainType = mainType;
            service.SubType = subType;
            postCreatedAction?.Invoke(service);
            return service;
        }

        /// <summary>
        /// Returns null when the pair is not in the table or the product gate rejects it. The gate
        /// is evaluated for every declaration, but because LINQ is lazy only the single matching
        /// entry is actually instantiated.
        /// </summary>
        public static IIntImportService CreateImportService(this ICompanyFile @this, ImportExportTypes mainType, ImportExportSubTypes subType)
        {
            return ImportServices
                .Where(a => @this.ShouldCreateImportService(a.Type, a.Subtype) && a.Type == mainType && a.Subtype == subType)
                .Select(a => @this.CreateImportService(a.Type, a.Subtype, a.ServiceInterface, a.Initializer)).SingleOrDefault();
        }

        /// <summary>
        /// ToList runs the factory once, immediately, for each allowed declaration. Re-enumerating
        /// the result therefore reuses the same instances rather than creating new services, while
        /// each call to this method builds a fresh set.
        /// </summary>
        public static IEnumerable<IIntImportService> CreateImportServices(this ICompanyFile @this)
        {
            return ImportServices
                .Where(a => @this.ShouldCreateImportService(a.Type, a.Subtype))
                .Select(a => @this.CreateImportService(a.Type, a.Subtype, a.ServiceInterface, a.Initializer)).ToList();
        }

        /// <summary>
        /// Copies the service's own type, subtype, record format, identifiers and properties into a
        /// new metadata object. Property labels are passed through unchanged except under the Asia
        /// compliance region.
        /// </summary>
        public static ImportTypeMetadata GetTypeMetadata(this IIntImportService service)
        {
            return new ImportTypeMetadata
            {
                Type = service.MainType,
                SubType = service.SubType,
                RecordFormat = service.RecordFormat,
                Identifiers = service.GetTypeIdentifiers(),
                Properties = service.GetProperties().Select(property =>
                {
                    if (service.CompanyFile.ProductProfile.ComplianceRegion != Configuration.ComplianceRegion.Asia)
                    {
                        return property;
                    }

                    // The exact-match test runs first, so this label is rewritten to "Amount" and
                    // never reaches the "#" branch. At most one rewrite applies to each property.
                    if (property.PremierLabel == "Ex-Tax Amount")
                    {
                        // A new ImportExportPropertyInfo is built from the original and given the
                        // new label, instead of assigning the label to the object returned by
                        // GetProperties.
                        return new ImportExportPropertyInfo(property)
                        {
                            PremierLabel = "Amount",
                        };
                    }
                    // A null label makes the null-conditional yield null, which is not equal to
                    // true, so the property falls through unchanged. Every "#" is replaced; for
                    // example, "Invoice #" becomes "Invoice No.".
                    if (property.PremierLabel?.Contains("#") == true)
                    {
                        return new ImportExportPropertyInfo(property)
                        {
                            PremierLabel = property.PremierLabel.Replace("#", "No."),
                        };
                    }
                    return property;

                }).ToList()
            };
        }
    }
}
