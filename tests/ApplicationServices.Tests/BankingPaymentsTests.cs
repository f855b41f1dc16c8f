/*
 * Runs the payments service and the electronic-payment container services on a test company file,
 * from a bill paid electronically to the bank file and the validation results. The Payment helper
 * sets up an account with banking details, a supplier with bank details, and a cash payment whose
 * line pays one bill. Each test calls a service with that payment and reads any bank file back as
 * non-empty records. New-stack answers are set ahead through RunNewStack, whose record of calls
 * the container test reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Banking;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.API.Projections;
using Xunit;

namespace ApplicationServices.Tests
{
    /// <summary>The payment services and containers, from a bill paid electronically to the bank file they write.</summary>
    public class BankingPaymentsTests
    {
        /// <summary>A company file with a bank account to pay from, a supplier with bank details and a bill of 150.25 owed to it.</summary>
        private sealed class Payment
        {
            public readonly CompanyFile CompanyFile;
            public readonly IAccount Account;
            public readonly ISupplier Supplier;
            /// <summary>
            /// The constructor gives this one bill line. BillLine adds more, as the reversal test
            /// does with a second bill of 48.25.
            /// </summary>
            public readonly ICashPaymentEvent CashPayment;

            /// <summary>
            /// Australia leads to the ABA format; New Zealand picks the bank from the account
            /// number. owed defaults to 150.25, which appears as 15025 in the ABA records.
            /// </summary>
            public Payment(ComplianceRegion region, string accountNumber, string supplierAccountNumber, decimal owed = 150.25m)
            {
                CompanyFile = TestCompanyFile.Open(ProductCode.Accounting, region);
                Account = CompanyFile.Service<IAccountService>().InsertItem(CompanyFile.Service<IAccountService>().GetNewItem());
                var banking = Account.BankingDetails;
                banking.BankDetails.AccountName = "ACME OPERATING";
                banking.BankDetails.AccountNumber = accountNumber;
                // 062-000 is the payer BSB in the ABA file. The AU test later rewrites it as
                // 062000 and expects the same records.
                banking.BankDetails.BankNumber = "062-000";
                banking.CompanyTradingName = "Acme Pty Ltd";
                banking.BankCode = "CBA";
                banking.DirectEntryUserId = "123456";
                // The validation test turns this off to get BankFileCreationNotEnabled.
                banking.CreateBankFile = true;

                var cards = CompanyFile.Service<ICardService>();
                Supplier = cards.GetNewSupplier();
                Supplier.Type = CardType.Supplier;
                Supplier.PaymentDetails.BankDetails.AccountName = "Paper Supplies";
                Supplier.PaymentDetails.BankDetails.AccountNumber = supplierAccountNumber;
                // The supplier's BSB and account reappear as "1063-001  98765432" at the start of
                // the ABA detail record.
                Supplier.PaymentDetails.BankDetails.BankNumber = "063-001";
                cards.InsertItem(Supplier);

                CashPayment = NewPayment();
                CashPayment.Lines.Add(BillLine(owed));
            }

            public ICashPaymentEvent NewPayment()
            {
                var payment = CompanyFile.Service<ICashPaymentService>().GetNewItem();
                // The cash payment is paid from the account set up above.
                payment.AccountId = Account.Id;
                return payment;
            }

            /// <summary>A line paying a new bill payment of the supplier (paid from the account) that owes what is given.</summary>
            public ICashPaymentEventElectronicPaymentFromPayBillLine BillLine(decimal owed)
            {
                var bills = CompanyFile.Service<IPayBillEventService>();
                var bill = bills.GetNewItem();
                bill.AccountId = Account.Id;
                bill.CardId = Supplier.Id;
                bill.Text01 = "INV42";
                // The bill is inserted first, so that its Id exists for the journal's EventId and
                // the line's PayBillEventId.
                bills.InsertItem(bill);
                var journals = CompanyFile.Service<IJournalService>();
                var journal = journals.GetNewItem();
                journal.EventId = bill.Id;
                var credit = GenericEntity.Create<IJournalLine>();
                credit.AccountId = Account.Id;
                credit.IsCredit = true;
                // The journal credits the account with what the bill owes. A negative owed value
                // (-5) gives the zero-amount warning checked below.
                credit.Amount.Value = owed;
                journal.JournalLines.Add(credit);
                journals.InsertItem(journal);
                var line = CompanyFile.Service<ICashPaymentService>().GetNewElectronicPaymentFromPayBillLine();
                line.PayBillEventId = bill.Id;
                // The line pays exactly the amount owed, so each bill is settled in full by its
                // line.
                line.Amount.Value = owed;
                return line;
            }

            public IPaymentsService Service
            {
                get { return CompanyFile.Service<IPaymentsService>(); }
            }
        }

        private static string[] Records(byte[] file)
        {
            // Empty strings are dropped, so a trailing newline is not counted as a record.
            return Encoding.UTF8.GetString(file).Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).ToArray();
        }

        [Fact]
        public void PaymentServiceAUWritesAnAbaFileForTheBillsPaid()
        {
            var payment = new Payment(ComplianceRegion.Australia, "12345678", "98765432");
            var format = payment.Service.GetBankFormatOptions(payment.CashPayment).Single();

            byte[] file;
            // ProcessPayment returns the saved payment and hands back the bank file through the
            // out parameter.
            var saved = payment.Service.ProcessPayment(payment.CashPayment, DateTime.Today, DateTime.Today, DateTime.Now, format, true, out file);

            var records = Records(file);
            Assert.Equal(BankFileFormats.ABA, format.Type);
            Assert.False(saved.IsNew);
            // There are three records: header, the one detail line and the total record, with no
            // self-balancing line.
            Assert.Equal(3, records.Length);
            Assert.All(records, r => Assert.Equal(120, r.Length));
            // The payee record has code 50 and 15025 cents (150.25).
            Assert.StartsWith("1063-001  98765432" + "50" + "0000015025" + "Paper Supplies", records[1]);
            // The total record's net and credit totals are both the single payment, 15025.
            Assert.StartsWith("7999-999" + new string(' ', 12) + "0000015025" + "0000015025", records[2]);
            // Both bank numbers lose their hyphen before the file is recreated. The records must
            // still equal the ones just written with "063-001".
            payment.Supplier.PaymentDetails.BankDetails.BankNumber = "063001";
            payment.Account.BankingDetails.BankDetails.BankNumber = "062000";
            Assert.Equal(records, Records(payment.Service.RecreateBankFile(payment.CashPayment, DateTime.Today, DateTime.Now, format)));
        }

        [Fact]
        public void PaymentServiceNZPicksTheBankByAccountNumberAndWritesItsFile()
        {
            var payment = new Payment(ComplianceRegion.NewZealand, "02-0456-0123456-00", "01-0123-0456789-00");
            var service = payment.Service;
            var format = service.GetBankFormatOptions(payment.CashPayment).Single();

            // The file is recreated straight from the unprocessed payment, without a
            // ProcessPayment call first.
            var file = service.RecreateBankFile(payment.CashPayment, DateTime.Today, DateTime.Now, format);

            // The payer account starts with bank 02, which selects BNZ.
            Assert.Equal(BankFileFormats.BNZ, format.Type);
            Assert.Contains(Records(file), r => r.Contains("Paper Supplies") && r.Contains("15025"));
        }

        [Fact]
        public void PrepareElectronicPaymentsContainerProcessesThePaymentIntoABankFile()
        {
            var payment = new Payment(ComplianceRegion.Australia, "12345678", "98765432");
            var service = payment.CompanyFile.Service<IPrepareElectronicPaymentsContainerService>();
            var container = new PrepareElectronicPaymentsContainer
            {
                CashPayment = payment.CashPayment,
                ComplianceRegion = ComplianceRegion.Australia,
                DateOccurred = DateTime.Today
            };

            IEnumerable<IValidationResult> results;
            byte[] file;
            // One call validates, saves the payment and writes its file. The three assertions
            // below check each part.
            Assert.True(service.ProcessContainerCustom(container, out results, out file));

            Assert.Empty(results);
            Assert.Contains(Records(file), r => r.StartsWith("1063-001  98765432"));
            Assert.Contains(payment.CompanyFile.Service<ICashPaymentService>().GetAllItems(), e => e == payment.CashPayment);
        }

        [Fact]
        public void PrepareElectronicPaymentsContainerKeepsTheSelectedRowsAndMakesLinesForThem()
        {
            var companyFile = TestCompanyFile.Open();
            var service = companyFile.Service<IPrepareElectronicPaymentsContainerService>();

            // The comma-separated ids come back as the new container's PreviouslySelectedIds.
            service.StoreSelectedRowsToCompanyProperty("4,7");
            // Each tuple is (type, id, account id, amount). The returned lines are keyed by the
            // id, so this one is lines[4].
            var lines = service.GetNewLinesBySelectedIds(new List<Tuple<ElectronicPaymentTypes, int, int, decimal>>
            {
                Tuple.Create(ElectronicPaymentTypes.PayBill, 4, 9, 12.5m)
            });

            Assert.Equal(new[] { 4, 7 }, service.GetNewContainer().PreviouslySelectedIds);
            var line = Assert.IsAssignableFrom<ICashPaymentEventElectronicPaymentFromPayBillLine>(lines[4]);
            Assert.Equal(9, line.AccountId);
            Assert.Equal(12.5m, line.Amount.Value);
            // A string of 256 characters is refused with a HuxleyDataException.
            Assert.Throws<HuxleyDataException>(() => service.StoreSelectedRowsToCompanyProperty(new string('1', 256)));
        }

        [Fact]
        public void ManagePaymentsContainerListsTheBatchPaymentsOfTheNewStackAndAsksItTheirStatus()
        {
            var file = TestCompanyFile.Open();
            var batches = new List<IBatchPaymentProjection> { GenericEntity.Create<IBatchPaymentProjection>(), GenericEntity.Create<IBatchPaymentProjection>() };
            var status = GenericEntity.Create<IBatchPaymentStatusProjection>();
            (status.BatchPaymentId, status.Status) = (Guid.NewGuid(), "Paid");
            // These two answers are what the container service receives from the named new-stack
            // calls, as the Same assertions below show.
            RunNewStack.Holds(file, "InvokeLoadManagePayments", new ManagePaymentsContainerResult { BatchPayments = batches });
            RunNewStack.Holds(file, "InvokeGetBatchPaymentStatus", new List<IBatchPaymentStatusProjection> { status });
            var service = file.Service<IManagePaymentsContainerService>();

            var container = service.GetNewContainer();
            var statuses = service.GetBatchPaymentStatus(container);

            Assert.Same(batches, container.BatchPayments);
            Assert.Same(status, Assert.Single(statuses));
            // The last recorded new-stack call got the container itself as its second argument.
            Assert.Same(container, RunNewStack.CallsFor(file).Last().Value[1]);
        }

        [Fact]
        public void PayDirectOnlineIsNotRegisteredWithoutTheOnlineService()
        {
            var service = TestCompanyFile.Open().Service<IPayDirectOnlineContainerService>();

            Assert.Equal(PayDirectRegistrationStatus.NotRegistered, service.CheckAndUpdatePayDirectRegistrationStatus());
        }

        [Fact]
        public void PaymentValidationRefusesWhatCannotBePaidElectronically()
        {
            // The payer account has ten digits, too long for ABA, which gives
            // AccountNumberTooLongForABA.
            var payment = new Payment(ComplianceRegion.Australia, "1234567890", "98765432");
            payment.Account.BankingDetails.CreateBankFile = false;
            payment.Supplier.PaymentDetails.BankDetails.BankNumber = null;
            var format = payment.Service.GetBankFormatOptions(payment.CashPayment).Single();

            // The first date passed is tomorrow, which gives PaymentEffectiveDateCantBeFuture. All
            // four problems are reported together from one call.
            var codes = payment.Service.Validate(payment.CashPayment, DateTime.Today.AddDays(1), DateTime.Today, DateTime.Now, format).Select(r => r.Code).ToList();

            Assert.Contains(ValidationCodes.AccountNumberTooLongForABA, codes);
            Assert.Contains(ValidationCodes.BankFileCreationNotEnabled, codes);
            Assert.Contains(ValidationCodes.MissingBankingDetailsOnPayee, codes);
            Assert.Contains(ValidationCodes.PaymentEffectiveDateCantBeFuture, codes);
            // Clearing the payer account adds AccountIsMandatory, even with valid dates.
            payment.CashPayment.AccountId = null;
            Assert.Contains(ValidationCodes.AccountIsMandatory, payment.Service.Validate(payment.CashPayment, DateTime.Today, DateTime.Today, DateTime.Now, format).Select(r => r.Code));
        }

        [Fact]
        public void PaymentValidationWarnsWhenNothingIsOwedAndRefusesAProcessedBill()
        {
            var payment = new Payment(ComplianceRegion.NewZealand, "02-0456-0123456-00", "01-0123-0456789-00", owed: -5m);
            var format = payment.Service.GetBankFormatOptions(payment.CashPayment).Single();

            // The second date is yesterday. The result is an error for the transmission date,
            // while the -5 bill is only a warning.
            var results = payment.Service.Validate(payment.CashPayment, DateTime.Today, DateTime.Today.AddDays(-1), DateTime.Now, format).ToList();

            Assert.Contains(results, r => r.Code == ValidationCodes.ZeroPaymentAmountPayments && r.Severity == Severity.Warning);
            Assert.Contains(results, r => r.Code == ValidationCodes.PaymentOutsideTransmissionDate && r.Severity == Severity.Error);
        }

        [Fact]
        public void PrepareElectronicPaymentsRefusesBillsAlreadyInABankFileUntilItsPaymentIsReversedAndOffersTheNextNumber()
        {
            var payment = new Payment(ComplianceRegion.Australia, "12345678", "98765432", 275.50m);
            payment.CashPayment.Lines.Add(payment.BillLine(48.25m));
            var service = payment.CompanyFile.Service<IPrepareElectronicPaymentsContainerService>();
            // Both process calls get identical containers, so they differ only in the cash
            // payment.
            PrepareElectronicPaymentsContainer Container(ICashPaymentEvent cashPayment)
            {
                return new PrepareElectronicPaymentsContainer { CashPayment = cashPayment, ComplianceRegion = ComplianceRegion.Australia, DateOccurred = DateTime.Today };
            }
            // Event ids are eight digits, and the first one offered is 00000001.
            Assert.Equal("00000001", service.GetNewContainer().CashPaymentNextEventId);
            // Processing the first payment writes its bank file, after which both of its bills
            // count as processed.
            Assert.True(service.ProcessContainerCustom(Container(payment.CashPayment), out _, out _));
            var again = payment.NewPayment();
            // Every line of this payment is a bill line. The copy pays the same bills for the same
            // amounts.
            foreach (ICashPaymentEventElectronicPaymentFromPayBillLine paid in payment.CashPayment.Lines)
            {
                var line = payment.CompanyFile.Service<ICashPaymentService>().GetNewElectronicPaymentFromPayBillLine();
                line.PayBillEventId = paid.PayBillEventId;
                line.Amount.Value = paid.Amount.Value;
                again.Lines.Add(line);
            }

            // The refusal gives no file and one OriginalEventHasAlreadyBeenProcessed result per
            // bill. It does not use up a number: the processed payment keeps 00000001 and the next
            // one offered is 00000002.
            Assert.False(service.ProcessContainerCustom(Container(again), out var results, out var refusedFile));

            Assert.Null(refusedFile);
            Assert.Equal(2, results.Count(r => r.Code == ValidationCodes.OriginalEventHasAlreadyBeenProcessed));
            Assert.Equal(("00000001", "00000002"), (payment.CashPayment.EventId, service.GetNewContainer().CashPaymentNextEventId));
            // The reversal container is looked up by the processed payment's id and must be put
            // into reversal mode before ProcessContainer.
            var reversal = service.GetReversalCompositeObjectById(null, payment.CashPayment.Id).ObjectContainer;
            reversal.IsReversalMode = true;
            Assert.True(service.ProcessContainer(reversal, out _));
            var bills = again.Lines.Cast<ICashPaymentEventElectronicPaymentFromPayBillLine>().Select(l => payment.CompanyFile.Service<IPayBillEventService>().GetItemById(l.PayBillEventId));
            // After the reversal neither bill is marked as electronically processed, so the same
            // lines can be processed again.
            Assert.Equal(new bool?[] { false, false }, bills.Select(b => b.IsElectronicallyProcessed));
            Assert.True(service.ProcessContainerCustom(Container(again), out _, out _));
        }
    }
}
