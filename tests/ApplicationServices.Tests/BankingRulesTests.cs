/*
 * Opens company files through TestCompanyFile.Open, takes services from each file, and asserts
 * what they return or throw for the banking paths: statement imports by format and region,
 * clearing for reconciliation, choosing bank feed matches to approve, the bank feed lock,
 * recurring schedules and templates, spend money, receive money, deposit adjustments, reconcile
 * refreshes, purchases, journals and the bank register. Import and AssertRefused send statement
 * text through the import service and check the error code it is refused with. Transaction and
 * JournalTransactionLine build journal lines for the service to clear. Match supplies bank feed
 * matches. GenericService.CallsFor and RunNewStack.CallsFor read back, per company file, the calls
 * a save made, so the tests can check how an event was recorded without stored rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Banking;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.SqlServer;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.ApplicationServices.Lists;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.Services.API.Events;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ApplicationServices.Banking.Helpers;
using VALNEVIK.Huxley.API.Entities.Lines;
using Xunit;

namespace ApplicationServices.Tests
{
    /// <summary>The checks and branches the banking services rest on: statement formats and readers, reconciling matches.</summary>
    public class BankingRulesTests
    {
        /// <summary>
        /// The text becomes ASCII bytes, so a statement must fit in ASCII to reach the import
        /// unchanged; each call opens a company file for the Accounting product in the given
        /// region, Australia when none is given.
        /// </summary>
        private static IStatementImportFinalResult Import(string text, ComplianceRegion region = ComplianceRegion.Australia)
        {
            return TestCompanyFile.Open(ProductCode.Accounting, region).Service<IStatementImportService>().ImportStatement(Encoding.ASCII.GetBytes(text));
        }

        /// <summary>
        /// Assert.Throws passes only for exactly HuxleyServiceException, not a subclass, and only
        /// then is its Code compared.
        /// </summary>
        private static void AssertRefused(ExceptionCodes code, Action import)
        {
            Assert.Equal(code, Assert.Throws<HuxleyServiceException>(import).Code);
        }

        [Fact]
        public void StatementsOfAnUnknownFormatOrRegionAreRefusedWithTheirCodes()
        {
            // Kept apart from Import so the last refusal goes through ImportTransactionsFromFile
            // rather than ImportStatement.
            var service = TestCompanyFile.Open().Service<IStatementImportService>();
            // A headerless CSV row of date, signed amount, payee and balance, the shape the CSV
            // test reads by its content.
            var csv = "15/03/2024,-45.50,POWER CO,1000.00\n";

            // Prose matches no statement format, and a QIF file of the investment type is refused
            // like an unknown file rather than read as bank lines.
            AssertRefused(ExceptionCodes.BankFile_Import_UnknownFileType, () => Import("Dear customer, your statement is attached"));
            AssertRefused(ExceptionCodes.BankFile_Import_UnknownFileType, () => Import("!Type:Invst\nD15/03/2024\n^\n"));
            // The same CSV is a known format but is refused for the Global region with its own
            // code.
            AssertRefused(ExceptionCodes.StatementImport_FormatNotSupportedByRegion, () => Import(csv, ComplianceRegion.Global));
            // ImportTransactionsFromFile refuses this CSV as an unknown file type, although
            // ImportStatement reads rows of this shape.
            AssertRefused(ExceptionCodes.BankFile_Import_UnknownFileType, () => service.ImportTransactionsFromFile(Encoding.ASCII.GetBytes(csv)));
            // The XML and OFX headers are recognised, so the unclosed STMTTRN fails in the reader
            // with a reader error rather than as an unknown type.
            AssertRefused(ExceptionCodes.BankFile_Import_Reader_Error, () => Import("<?xml version=\"1.0\"?><?OFX OFXHEADER=\"200\" VERSION=\"220\"?><OFX><STMTTRN></OFX>"));
        }

        [Fact]
        public void QifLinesThatCannotBeReadAreReportedWithTheirOriginalValuesAndMonthFirstDatesAreRecognised()
        {
            // Three QIF records: a month-first date with an apostrophe before the year, an
            // impossible day 32, and a date padded with spaces whose amount is in U instead of T.
            var result = Import("!Type:CCard\nD03/15'24\nT-12.00\nPCafe\n^\nD03/32/24\nT-9.00\nN77\nPBakery\n^\nD 4/ 1/24\nU5\nPRefund\n^");

            // Amounts are signed here from IsCredit; the first record gives 15 March at -12 and
            // the third 1 April at +5, so a U amount is read like a T amount and a positive one is
            // a credit.
            Assert.Equal(new[] { (new DateTime(2024, 3, 15), -12m), (new DateTime(2024, 4, 1), 5m) },
                result.BankStatementLines.Select(l => (l.Date, l.IsCredit ? l.Amount : -l.Amount)));
            // The day-32 record gives no line, only one Error result that keeps the date, cheque
            // number (N), payee and amount as the raw text of the file.
            var error = Assert.Single(result.StatementImportResults);
            Assert.Equal((ImportResultType.Error, "03/32/24", "77", "Bakery", "-9.00"), (error.Type, error.OriginalDate, error.OriginalCheque, error.OriginalPayee, error.OriginalAmount));
            Assert.IsType<FormatException>(error.ImportException);
        }

        [Fact]
        public void OfxXmlStatementsGiveTheirBalancesAndOfcStatementsTheirLedger()
        {
            // A credit card statement in OFX XML: the first amount uses a comma as its decimal
            // mark, the second posted date is a year alone, and the ledger and available balances
            // differ.
            var ofx = Import("<?xml version=\"1.0\"?>\n<?OFX OFXHEADER=\"200\" VERSION=\"220\"?>\n<OFX><CREDITCARDMSGSRSV1><CCSTMTTRNRS><CCSTMTRS><CURDEF>NZD</CURDEF>" +
                             "<CCACCTFROM><ACCTID>4111</ACCTID></CCACCTFROM><BANKTRANLIST><DTSTART>20240301</DTSTART><DTEND>20240331</DTEND>" +
                             "<STMTTRN><TRNTYPE>POS</TRNTYPE><DTPOSTED>20240302</DTPOSTED><TRNAMT>-8,50</TRNAMT><FITID>9</FITID><NAME>Cafe</NAME></STMTTRN>" +
                             "<STMTTRN><TRNTYPE>POS</TRNTYPE><DTPOSTED>2024</DTPOSTED><TRNAMT>-1.00</TRNAMT><FITID>10</FITID></STMTTRN></BANKTRANLIST>" +
                             "<LEDGERBAL><BALAMT>-8.50</BALAMT><DTASOF>20240331</DTASOF></LEDGERBAL><AVAILBAL><BALAMT>991.50</BALAMT><DTASOF>20240401</DTASOF></AVAILBAL>" +
                             "</CCSTMTRS></CCSTMTTRNRS></CREDITCARDMSGSRSV1></OFX>");
            // OFC with unclosed SGML-style tags: bank, branch and account ids, a ledger balance,
            // and a nine-digit cheque number.
            var ofc = Import("<OFC><DTD>2<CPAGE>1252<ACCTSTMT><ACCTFROM><BANKID>12<BRANCHID>3000<ACCTID>0123456<ACCTTYPE>0</ACCTFROM>" +
                             "<STMTRS><DTSTART>20240301<DTEND>20240331<LEDGER>310.00<STMTTRN><TRNTYPE>1<DTPOSTED>20240310<TRNAMT>-90.00<FITID>7<CHKNUM>000123456<NAME>Rent</STMTTRN>" +
                             "</STMTRS></ACCTSTMT></OFC>");

            // FITID becomes the line ID, and "-8,50" becomes an amount of 8.50 with IsCredit
            // false, so the sign moves into the flag.
            var card = ofx.BankStatementLines.Single();
            Assert.Equal(("9", 8.50m, false, "Cafe"), (card.ID, card.Amount, card.IsCredit, card.Payee));
            // The transaction posted on a bare year is reported as an error and yields no line.
            Assert.Equal(ImportResultType.Error, ofx.StatementImportResults.Single().Type);
            // Read through dynamic because the balances and currency are on the object's runtime
            // type; the account is "||4111", empty bank and branch joined to ACCTID by bars, the
            // balance is LEDGERBAL, the available balance AVAILBAL and the currency CURDEF.
            var information = (dynamic)ofx.BankStatementInformation;
            Assert.Equal(("||4111", -8.50m, 991.50m, "NZD"), ((string)information.BankAccount, (decimal?)information.BalanceAmount, (decimal?)information.AvailableBalance, (string)information.CurrencyFormat));
            var rent = ofc.BankStatementLines.Single();
            // CHKNUM "000123456" gives the reference "00012345", its first eight characters, and
            // -90.00 gives 90 as a debit.
            Assert.Equal((90m, false, "00012345", "Rent"), (rent.Amount, rent.IsCredit, rent.Reference, rent.Payee));
            // The account is bank, branch and account joined by bars, the balance comes from
            // LEDGER and its date from DTEND.
            Assert.Equal(("12|3000|0123456", 310m, new DateTime(2024, 3, 31)), (ofc.BankStatementInformation.BankAccount, ofc.BankStatementInformation.BalanceAmount, ofc.BankStatementInformation.BalanceDate));
        }

        [Fact]
        public void CsvStatementsAreReadByTheirHeaderOrByTheirContent()
        {
            // A CSV with account and balance lines before its header row; the header names debit,
            // credit and serial columns, one narrative is quoted around a comma, a credit has a
            // thousands separator, and one date is a word.
            var westpac = Import("Everyday Account,032000 123456,Closing balance 2154.50\nOpening balance,01/03/2024,1000.00\n\nBank Account,Date,Narrative,Debit Amount,Credit Amount,Balance,Serial\n" +
                                 "032000123456,15/03/2024,\"POWER CO, SYDNEY\",45.50,,954.50,1023\n032000123456,16/03/2024,SALARY,,\"1,200.00\",2154.50,\n032000123456,yesterday,ATM,20.00,,,\n");
            // A CSV with no header, every field quoted, and one amount in parentheses instead of a
            // minus sign.
            var commBank = Import("\"15/03/2024\",\"-45.50\",\"POWER CO\",\"+954.50\"\n\"16/03/2024\",\"(10.00)\",\"FEE\",\"+944.50\"\n");

            // A debit column amount gives IsCredit false and a credit column amount IsCredit true,
            // "1,200.00" is read as 1200, the quoted comma stays in the payee, and Serial becomes
            // the reference, empty when the cell is.
            Assert.Equal(new[] { (new DateTime(2024, 3, 15), false, 45.50m, "POWER CO, SYDNEY", "1023"), (new DateTime(2024, 3, 16), true, 1200m, "SALARY", "") },
                westpac.BankStatementLines.Select(l => (l.Date, l.IsCredit, l.Amount, l.Payee, l.Reference)));
            // The row dated "yesterday" is reported with its date, payee and amount as written.
            Assert.Equal(("yesterday", "ATM", "20.00"), (westpac.StatementImportResults.Single().OriginalDate, westpac.StatementImportResults.Single().OriginalPayee, westpac.StatementImportResults.Single().OriginalAmount));
            // "(10.00)" is read like "-10.00", an amount of 10, the same as the minus-signed row.
            Assert.Equal(new[] { (45.50m, "POWER CO"), (10m, "FEE") }, commBank.BankStatementLines.Select(l => (l.Amount, l.Payee)));
        }

        [Fact]
        public void NewZealandCsvStatementsKeepThePaymentReferences()
        {
            // A New Zealand header with Details, Particulars, Code and Reference columns, which
            // the Australian CSV rows lack.
            var result = Import("Type,Details,Particulars,Code,Reference,Amount,Date\nBill Payment,City Council,Rates,Q3,RATES2024,-310.00,05/03/2024\n", ComplianceRegion.NewZealand);

            // Details becomes the payee, the Reference column becomes SecondaryReference,
            // Reference stays empty, and -310.00 gives 310.
            dynamic line = result.BankStatementLines.Single();
            Assert.Equal(("City Council", "Rates", "Q3", "RATES2024", "", 310m), ((string)line.Payee, (string)line.Particulars, (string)line.Code, (string)line.SecondaryReference, (string)line.Reference, (decimal)line.Amount));
        }

        [Fact]
        public void ClearingForReconciliationClearsExactMatchesAndOffersAmountOnlyMatches()
        {
            var file = TestCompanyFile.Open();
            var bank = file.Stored<IAccount>();
            var service = file.Service<IStatementImportService>();
            // Rent is a 90 credit to the bank account on 10 March; the two sales are 50 debits on
            // 12 and 20 March, neither on the 13 March date of the statement deposit.
            var rent = Transaction(file, bank.Id, "000123", new DateTime(2024, 3, 10), 90m, true);
            var sale = Transaction(file, bank.Id, "SALE1", new DateTime(2024, 3, 12), 50m, false);
            var otherSale = Transaction(file, bank.Id, "SALE2", new DateTime(2024, 3, 20), 50m, false);
            var lines = Import("!Type:Bank\nD10/03/2024\nT-90.00\n^\nD13/03/2024\nT50.00\n^").BankStatementLines.ToList();

            // The -90 line on 10 March agrees with the rent in date and amount; the +50 line on 13
            // March agrees with both sales in amount only.
            service.ClearForReconciliation(new[] { rent, sale, otherSale }, lines);

            // Only the match in date and amount marks the statement line matched and clears the
            // journal line.
            Assert.Equal((true, true, false, false), (lines[0].Matched, rent.Transaction.JournalLines[0].Cleared, lines[1].Matched, sale.Transaction.JournalLines[0].Cleared));
            // The line that agrees only in amount is left unmatched and offered both sales, in the
            // order they were passed.
            Assert.Equal(new[] { sale, otherSale }, lines[1].PartialMatchedTransactions);
        }

        private static IJournalTransactionLine Transaction(VALNEVIK.Huxley.BusinessLayer.Framework.Core.CompanyFile file, int accountId, string reference, DateTime date, decimal amount, bool isCredit)
        {
            var transaction = file.Stored<IJournalTransaction>();
            transaction.EventIdentifier = reference;
            transaction.DateOccurred = date;
            var line = file.Stored<IJournalLine>();
            line.AccountId = accountId;
            line.IsCredit = isCredit;
            line.Amount.Value = amount;
            transaction.JournalLines.Add(line);
            return new JournalTransactionLine(transaction);
        }

        /// <summary>
        /// LineNumber is always 0, the index of the single line Transaction adds.
        /// </summary>
        private sealed class JournalTransactionLine : IJournalTransactionLine
        {
            public JournalTransactionLine(IJournalTransaction transaction)
            {
                Transaction = transaction;
            }

            public IJournalTransaction Transaction { get; private set; }
            public int LineNumber { get { return 0; } }
        }

        /// <summary>
        /// A bank feed match with no business event; the settlement id and refund flag are
        /// optional.
        /// </summary>
        private sealed class Match : IMatchBankTransactionsWithJournalLines
        {
            public Match(int bankFeedTransactionId, int journalLineId, string settlementId = null, bool isMatchedByRefundRule = false)
            {
                BankFeedTransactionId = bankFeedTransactionId;
                JournalLineId = journalLineId;
                SettlementId = settlementId;
                IsMatchedByRefundRule = isMatchedByRefundRule;
            }

            public int BankFeedTransactionId { get; private set; }
            public int JournalLineId { get; private set; }
            public int? BusinessEventId { get { return null; } }
            public bool IsMatchedByRefundRule { get; private set; }
            public string SettlementId { get; private set; }
        }

        [Fact]
        public void AutoApprovalKeepsOnlyOneToOneMatchesSettlementsAndRefunds()
        {
            // Cast to the concrete service to reach GetUniqueMatches.
            var service = (BankFeedsMatchTransactionContainerService)TestCompanyFile.Open().Service<IBankFeedsMatchTransactionContainerService>();
            var single = new Match(1, 100);
            var ambiguous = new[] { new Match(2, 200), new Match(2, 201) };
            var sharedLine = new[] { new Match(3, 300), new Match(4, 300) };
            var settlement = new[] { new Match(5, 500, "S1"), new Match(5, 501, "S1") };
            var refund = new Match(6, 100, isMatchedByRefundRule: true);

            // The matches are passed in one sequence, so the result shows which kinds are kept and
            // in what order.
            var kept = service.GetUniqueMatches(new[] { single }.Concat(ambiguous).Concat(sharedLine).Concat(settlement).Concat(new[] { refund })).ToList();

            // One-to-one matches, every match sharing a settlement and refund matches are kept in
            // input order; a transaction with several lines and a line with several transactions
            // are dropped, though the refund's line is claimed twice.
            Assert.Equal(new IMatchBankTransactionsWithJournalLines[] { single, settlement[0], settlement[1], refund }, kept);
            // Null input gives null rather than an empty sequence.
            Assert.Null(service.GetUniqueMatches(null));
        }

        [Fact]
        public void AutoApprovalNeedsThePreferenceAndABankAccountForTheFeed()
        {
            var file = TestCompanyFile.Open();
            var service = file.Service<IBankFeedsMatchTransactionContainerService>();
            // With auto-approval off, null comes back before the null transactions or the feed id
            // are looked at.
            Assert.Null(service.MatchAndApproveTransactions(null, "T-1"));

            ((IIntCompanyPreferences)file.Service<ICompanyPreferencesService>().GetPreferences()).AutoApproveBankFeedMatches = true;

            // Once the preference is set, the call is refused with the code for no bank account
            // matching the feed.
            var error = Assert.Throws<HuxleyApplicationException>(() => service.MatchAndApproveTransactions(null, "T-1"));
            Assert.Equal(ExceptionCodes.BSB_NO_BANK_ACCOUNT_MATCH, error.Code);
        }

        [Fact]
        public void ABankFeedLockIsHeldUntilItsHandleIsDisposed()
        {
            // Two locks on the same name and connection string contend with each other; the third,
            // with another connection string, does not.
            var bankFeedLock = new SqlDistributedLock("lock_bank_transaction_insert", "Server=cf1");
            var other = new SqlDistributedLock("lock_bank_transaction_insert", "Server=cf1");

            using (bankFeedLock.Acquire(TimeSpan.FromSeconds(1)))
            {
                // While the first handle is held, TryAcquire returns null instead of throwing, and
                // Acquire throws TimeoutException once its 10 milliseconds pass.
                Assert.Null(other.TryAcquire(TimeSpan.Zero));
                Assert.Throws<TimeoutException>(() => other.Acquire(TimeSpan.FromMilliseconds(10)));
                Assert.NotNull(new SqlDistributedLock("lock_bank_transaction_insert", "Server=cf2").TryAcquire());
            }
            // Disposing the first handle frees the lock, so the other lock object can take it.
            using (var handle = other.TryAcquire())
            {
                Assert.NotNull(handle);
            }
        }

        [Fact]
        public void DeletingAScheduleKeepsATemplateAnotherScheduleStillUses()
        {
            var file = TestCompanyFile.Open();
            var template = file.Stored<ITransferMoneyEventTemplate>();
            var action = file.Stored<ICreateTransferMoneyFromTemplateAction>();
            // Both actions use the same template, one on a sub-periodic schedule and one on a
            // periodic schedule.
            action.TemplateId = template.Id;
            var schedule = file.Stored<ISubPeriodicSchedule>();
            schedule.Actions.Add(action.Id);
            var other = file.Stored<ICreateTransferMoneyFromTemplateAction>();
            other.TemplateId = template.Id;
            file.Stored<IPeriodicSchedule>().Actions.Add(other.Id);
            var service = file.Service<IRecurringTransactionsListService>();

            // Deleting the sub-periodic schedule removes its action, but the template stays
            // because the periodic schedule's action still names it.
            service.DeleteByScheduleId(schedule.Id, ScheduleType.SubPeriodicSchedule, TemplateType.TransferMoneyEventTemplate);

            Assert.Equal(new[] { template }, file.Service<ITransferMoneyTemplateService>().GetAllItems());
            Assert.Equal(new[] { other }, file.Service<ICreateTransferMoneyFromTemplateActionService>().GetAllItems());
            // A schedule type value the service has no branch for is refused with
            // NotSupportedException.
            Assert.Throws<NotSupportedException>(() => service.DeleteByScheduleId(schedule.Id, (ScheduleType)9, TemplateType.TransferMoneyEventTemplate));
        }

        [Fact]
        public void EditingAScheduleToPromptInsteadOfRecordingReplacesItsActionAndDeletesTheOldOne()
        {
            var file = TestCompanyFile.Open();
            var service = file.Service<ITransferMoneyTemplateContainerService>();
            var template = file.Stored<ITransferMoneyEventTemplate>();
            var action = file.Stored<ICreateTransferMoneyFromTemplateAction>();
            action.TemplateId = template.Id;
            var schedule = file.Stored<ISubPeriodicSchedule>();
            schedule.Actions.Add(action.Id);
            // Loading by schedule id fills CreateAction with the action already on that schedule.
            var container = service.GetContainerObjectById(schedule.Id);
            Assert.Equal(action, container.CreateAction);
            container.ScheduleId = schedule.Id;
            container.TemplateId = template.Id;
            // Setting a prompt action is the change from recording the transfer to prompting for
            // it.
            container.PromptUserToCreateAction = file.New<IPromptUserToCreateTransferMoneyFromTemplateAction>();

            Assert.True(service.ProcessContainer(container, out _));

            var prompt = Assert.Single(file.Service<IPromptUserToCreateTransferMoneyFromTemplateActionService>().GetAllItems());
            // The schedule's actions now hold only the new prompt's id, and the old create action
            // is no longer listed.
            Assert.Equal(new[] { prompt.Id }, schedule.Actions);
            Assert.Equal(new[] { prompt }, file.Service<ICreateTransferMoneyFromTemplateActionService>().GetAllItems());
            // A new container with no schedule or template is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => service.ProcessContainer(service.GetNewContainer(), out _));
        }

        [Fact]
        public void ANewSpendMoneyIsRecordedByTheNewStackAndSavesItsChangesBackToItsTemplateWhenAsked()
        {
            var file = TestCompanyFile.Open();
            var template = file.Stored<ICashPaymentEventTemplate>();
            var service = file.Service<ISpendMoneyContainerService>();
            var container = service.GetCompositeObjectNewContainer(null, null).ObjectContainer;
            ((ISAPICashPaymentEvent)container.CashPaymentEvent).SourceTemplateId = template.Id;
            // Asks for the saved spend money to be copied back to the template it came from.
            container.UpdateTemplateOnSave = true;

            Assert.True(service.ProcessContainer(container, out _, out _, out _, out _, out _));

            // The save makes exactly one call through the new stack, and none of the cash payments
            // listed by the cash payment service.
            Assert.Equal("InvokeSpendMoneyProcess", RunNewStack.CallsFor(file).Single().Key);
            // CopyEventToTemplate receives the source template as its second argument.
            Assert.Contains(GenericService.CallsFor(file), c => c.Key == "CopyEventToTemplate" && c.Value[1] == template);
            Assert.Empty(file.Service<ICashPaymentService>().GetAllItems());
            Assert.Throws<ArgumentException>(() => service.ProcessContainer(service.GetNewContainer(), out _));
        }

        [Fact]
        public void AReceiveMoneyLeavesItsTemplateAsItWasUnlessAskedAndUpdatesASuppliersRefundDetails()
        {
            var file = TestCompanyFile.Open();
            var template = file.Stored<ICashReceiptEventTemplate>();
            var supplier = file.Stored<ISupplier>();
            var service = file.Service<IReceiveMoneyContainerService>();
            var container = service.GetCompositeObjectNewContainer(null, (int?)null).ObjectContainer;
            ((ISAPICashReceiptEvent)container.CashReceiptEvent).SourceTemplateId = template.Id;
            // A supplier card with payment details and UpdatePaymentDetails set, but with
            // UpdateTemplateOnSave left unset.
            container.CashReceiptEvent.CardId = supplier.Id;
            container.CashReceiptEvent.PaymentBankingDetails = file.New<ICardPaymentDetails>();
            container.CashReceiptEvent.PaymentBankingDetails.Notes = "refund to card";
            container.UpdatePaymentDetails = true;
            container.CashReceiptCardType = CardType.Supplier;

            Assert.True(service.ProcessContainer(container, out _, out _, out _));

            // Without UpdateTemplateOnSave, no copy to the template is made, while the notes are
            // copied to the supplier's refund details.
            Assert.Equal("InvokeReceiveMoneyProcess", RunNewStack.CallsFor(file).Single().Key);
            Assert.DoesNotContain(GenericService.CallsFor(file), c => c.Key == "CopyEventToTemplate");
            Assert.Equal("refund to card", supplier.RefundDetails.Notes);
        }

        [Fact]
        public void BankDepositAdjustmentsNeedAnAmountAPositiveOneAndWarnOfAnAccountOfTheWrongType()
        {
            var file = TestCompanyFile.Open();
            var sales = file.Stored<IAccount>();
            sales.AccountType = AccountType.Income;
            var service = file.Service<IBankDepositAdjustmentsService>();
            // none has no amounts, negative has a -4 adjustment with its section to be validated,
            // and onIncome puts a fee of 3 on an income account.
            var none = service.GetBankDepositAdjustments(1);
            var negative = service.GetBankDepositAdjustments(1);
            negative.AdjustmentAmount.Value = -4m;
            negative.ValidateAdjustmentSection = true;
            var onIncome = service.GetBankDepositAdjustments(1);
            onIncome.FeeAmount.Value = 3m;
            onIncome.ExpenseAccountId = sales.Id;

            // Without amounts, Process returns null and reports a single ValueMustBePositive
            // result.
            Assert.Null(service.Process(none, out var noneResults, false));
            // With the last argument true, the warning about the income account stops the save:
            // null comes back and no cash payment is stored.
            Assert.Null(service.Process(onIncome, out var warnings, true));
            Assert.Empty(file.Service<ICashPaymentService>().GetAllItems());
            // With false the same adjustment is saved despite the warning, and the cash payment
            // service then lists one payment.
            Assert.NotNull(service.Process(onIncome, out _, false));

            Assert.Equal(ValidationCodes.ValueMustBePositive, Assert.Single(noneResults).Code);
            // Validating only AdjustmentAmount gives a single error, ValueOutOfRange, for the -4.
            var negativeResult = Assert.Single(service.Validate(negative, "AdjustmentAmount"));
            Assert.Equal((Severity.Error, ValidationCodes.ValueOutOfRange), (negativeResult.Severity, negativeResult.Code));
            var warning = Assert.Single(warnings);
            Assert.Equal((Severity.Warning, ValidationCodes.AccountTypeRequired, "ExpenseAccountId"), (warning.Severity, warning.Code, warning.PropertyName));
            Assert.Single(file.Service<ICashPaymentService>().GetAllItems());
        }

        [Fact]
        public void ReconcilingRefreshesOnlyTheChangedLinesWhenTheClientsCopyIsCurrentAndShowsNothingForAnUnknownAccount()
        {
            var file = TestCompanyFile.Open();
            var service = file.Service<IReconcileAccountsContainerService>();
            // The client's copy: version 10, 3 rows, highest record id 50.
            var held = new DeltaRefreshVersion { MaxVersion = 10, RowCount = 3, MaxRecordId = 50 };

            // Version 12 with arguments 4 and 1 gives a delta refresh; changing the 4 to 5 alone
            // gives a full one.
            Assert.True(service.IsDeltaRefresh(held, 12, 4, 1));
            Assert.False(service.IsDeltaRefresh(held, 12, 5, 1));
            // An older version, an empty copy, a negative row count and a null copy all give a
            // full refresh.
            Assert.False(service.IsDeltaRefresh(held, 9, 3, 0));
            Assert.False(service.IsDeltaRefresh(new DeltaRefreshVersion(), 0, 0, 0));
            Assert.False(service.IsDeltaRefresh(new DeltaRefreshVersion { RowCount = -1 }, 12, 4, 1));
            Assert.False(service.IsDeltaRefresh(null, 12, 4, 1));

            // For account id 404 the container holds account id 0, a total of 0 and no summary
            // lines.
            var unknown = service.GetReconcileAccountsContainerObject(null, new ReconcileAccountsFilterDTO(404)).ObjectContainer;
            Assert.Equal((0, 0m), (unknown.Account.Id, unknown.ReconcileTotal));
            Assert.Empty(unknown.ReconcileAccountSummaryList);
        }

        [Fact]
        public void APurchaseOfNoAmountIsRefused()
        {
            var service = TestCompanyFile.Open().Service<IPurchaseHelperService>();

            // A new purchase item with no amount fails with the single
            // SingleEventAmountPositiveRange result.
            var error = Assert.Throws<HuxleyValidationException>(() => service.Process(service.GetNewItem(), out _));

            Assert.Equal(ValidationCodes.SingleEventAmountPositiveRange, Assert.Single(error.ValidationResults).Code);
        }

        [Fact]
        public void EditingARecurringJournalsTemplateSavesTheJournalToTheTemplateAndAContainerWithNoJournalIsRefused()
        {
            var file = TestCompanyFile.Open();
            var template = file.Stored<IGeneralAccountingEventTemplate>();
            var action = file.Stored<ICreateGeneralAccountingEventFromTemplateAction>();
            action.TemplateId = template.Id;
            var service = file.Service<IRecordJournalContainerService>();
            var container = service.GetNewContainer();
            // Template edit mode with the action that names the template.
            container.IsInEditTemplateMode = true;
            container.ActionId = action.Id;

            Assert.True(service.ProcessContainer(container, out _, out _));

            // The container's journal is copied to the template as the first argument, and nothing
            // runs through the new stack, so no journal is recorded.
            Assert.Contains(GenericService.CallsFor(file), c => c.Key == "CopyEventToTemplate" && c.Value[0] == container.GeneralAccountingEvent);
            Assert.Empty(RunNewStack.CallsFor(file));
            container.GeneralAccountingEvent = null;
            // With the journal set to null, the same container is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => service.ProcessContainer(container, out _, out _));
        }

        [Fact]
        public void TheBankRegisterRecordsASalePaidAtOnceWithAMemoNamingTheCardAndSaleAndAPurchasePaymentAfterTheCardOrDefault()
        {
            var file = TestCompanyFile.Open();
            var service = file.Service<IBankRegisterContainerService>();
            var container = service.GetCompositeObject().ObjectContainer;
            // Account 1 is the account the payment goes to; the card name goes into the memo.
            container.EventAccountId = 1;
            container.CardName = "Jo's Cafe";
            var sale = container.NewSaleHelperObject;
            sale.EventId = "INV7";
            sale.LineAccountId = 4;
            sale.EventAmount = 55m;
            container.HelperObjectToSave = sale;
            // Saving the sale helper stores a sale with one miscellaneous line on account 4 for
            // 55, and a customer payment for that sale.
            Assert.True(service.ProcessContainer(container, out _));
            var purchase = container.NewPurchaseHelperObject;
            purchase.EventAmount = 20m;
            container.HelperObjectToSave = purchase;
            // The purchase is saved twice, first with the card name and then with no card name.
            Assert.True(service.ProcessContainer(container, out _));
            container.CardName = null;
            Assert.True(service.ProcessContainer(container, out _));

            var saleEvent = Assert.Single(file.Service<ISaleEventService>().GetAllItems());
            var customerPayment = Assert.Single(file.Service<IReceivePaymentEventService>().GetAllItems());
            Assert.Equal(("INV7", 4, 55m), (saleEvent.EventId, ((ISaleEventMiscellaneousLine)saleEvent.Lines.Single()).AccountId.Value, ((ISaleEventMiscellaneousLine)saleEvent.Lines.Single()).Amount.Value));
            // The payment is on account 1 and its memo is the card name, " for SJ" and the event
            // id.
            Assert.Equal((1, "Jo's Cafe for SJINV7", saleEvent.Id), (customerPayment.AccountId.Value, customerPayment.Memo, customerPayment.Lines.Single().SaleEventId.Value));
            // The purchase payments take the card name as memo, or "DEFAULT" when it is null.
            Assert.Equal(new[] { "Jo's Cafe", "DEFAULT" }, file.Service<IPayBillEventService>().GetAllItems().Select(p => p.Memo));
            // A new sale helper item with no amount is refused by its own service.
            Assert.Throws<HuxleyValidationException>(() => file.Service<ISaleHelperService>().Process(file.Service<ISaleHelperService>().GetNewItem(), out _));
            sale.EventAmount = -55m;
            container.HelperObjectToSave = sale;
            // Negative amounts are refused for the sale and the purchase, and no further sale or
            // purchase payment is stored.
            Assert.Throws<HuxleyValidationException>(() => service.ProcessContainer(container, out _));
            purchase.EventAmount = -20m;
            container.HelperObjectToSave = purchase;
            Assert.Throws<HuxleyValidationException>(() => service.ProcessContainer(container, out _));
            Assert.Equal((1, 2), (file.Service<ISaleEventService>().GetAllItems().Count(), file.Service<IPayBillEventService>().GetAllItems().Count()));
        }
    }
}
