/*
 * Tests for the banking application services: statement and bank-feed imports, transfers, spend
 * and receive money, deposits, reconciling, recurring schedules and journals. Every test opens its
 * own TestCompanyFile, so tests share no state. Each test seeds entities with Stored or New, gets
 * services through Service<T>, runs one action and checks the entities stored in that file. Some
 * operations are only recorded rather than stored, and those tests check the RunNewStack.CallsFor
 * log of operation names and arguments instead. The private helpers SavedSchedule, Posted, Account
 * and Journal build the shared fixtures: a saved recurring schedule, a posted journal line, a
 * typed account and a dated journal transaction.
 */
using System;
using System.Linq;
using System.Text;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Banking;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.ApplicationServices.Banking.Helpers;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Lists;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using System.Collections.Generic;
using VALNEVIK.Huxley.Services.API.Journal;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using Xunit;

namespace ApplicationServices.Tests
{
    /// <summary>The banking services: money in and out, deposits, reconciling, bank feeds, statements, journals and recurring transactions.</summary>
    public class BankingTests
    {
        /// <summary>
        /// Traces a QIF file through ImportStatement. "T-45.50" becomes Amount 45.50 with IsCredit
        /// false, so the sign moves into the flag. "T1,200.00" becomes 1200 with IsCredit true, so
        /// the thousands comma must be accepted. N fills Reference, and P and M are joined with a
        /// space into Description. Dates such as D15/03/2024 are read day first.
        /// </summary>
        [Fact]
        public void StatementImportReadsTheLinesOfAQifStatement()
        {
            // In QIF, "!Type:Bank" is the header and each "^" ends an entry. The second entry has
            // no N line, which is why its expected Reference is "".
            var qif = "!Type:Bank\nD15/03/2024\nT-45.50\nN1023\nPPower Co\nMElectricity\n^\nD18/03/2024\nT1,200.00\nPAcme Pty Ltd\n^\n";

            var result = TestCompanyFile.Open().Service<IStatementImportService>().ImportStatement(Encoding.ASCII.GetBytes(qif));

            // The tuples are compared in sequence, so the lines must come back in the order they
            // appear in the file.
            Assert.Equal(new[] { (new DateTime(2024, 3, 15), 45.50m, false, "1023", "Power Co Electricity"), (new DateTime(2024, 3, 18), 1200m, true, "", "Acme Pty Ltd") },
                result.BankStatementLines.Select(l => (l.Date, l.Amount, l.IsCredit, l.Reference, l.Description)));
            // Two well-formed entries leave StatementImportResults empty.
            Assert.Empty(result.StatementImportResults);
        }

        /// <summary>
        /// The same import path with an OFX (SGML) statement, which also fills
        /// BankStatementInformation from the statement header and ledger balance.
        /// </summary>
        [Fact]
        public void StatementImportReadsTheLinesAndAccountOfAnOfxStatement()
        {
            // The header block is followed by a blank line, then a body whose leaf tags such as
            // <CURDEF>AUD have no end tags. The parser has to accept SGML-style elements like
            // these.
            var ofx = "OFXHEADER:100\nDATA:OFXSGML\nVERSION:102\n\n<OFX><BANKMSGSRSV1><STMTTRNRS><STMTRS><CURDEF>AUD\n" +
                      "<BANKACCTFROM><BANKID>062000<ACCTID>12345678<ACCTTYPE>CHECKING</BANKACCTFROM>\n" +
                      "<BANKTRANLIST><DTSTART>20240301<DTEND>20240331\n" +
                      "<STMTTRN><TRNTYPE>DEBIT<DTPOSTED>20240315120000[+10:AEST]<TRNAMT>-45.50<FITID>A1<CHECKNUM>1023<NAME>Power Co<MEMO>Electricity</STMTTRN>\n" +
                      "<STMTTRN><TRNTYPE>DEP<DTPOSTED>20240318<TRNAMT>1200.00<FITID>A2<NAME>Acme &amp; Sons</STMTTRN>\n" +
                      "</BANKTRANLIST><LEDGERBAL><BALAMT>2154.50<DTASOF>20240331</LEDGERBAL></STMTRS></STMTTRNRS></BANKMSGSRSV1></OFX>";

            var result = TestCompanyFile.Open().Service<IStatementImportService>().ImportStatement(Encoding.ASCII.GetBytes(ofx));

            // FITID becomes ID, CHECKNUM becomes Reference, and NAME and MEMO are joined into
            // Description. The DEBIT amount -45.50 becomes 45.50 with IsCredit false. The time and
            // bracketed zone on DTPOSTED are dropped, leaving 15 March. The entity &amp; is
            // decoded to "&".
            Assert.Equal(new[] { ("A1", new DateTime(2024, 3, 15), 45.50m, false, "1023", "Power Co Electricity"), ("A2", new DateTime(2024, 3, 18), 1200m, true, "", "Acme & Sons") },
                result.BankStatementLines.Select(l => (l.ID, l.Date, l.Amount, l.IsCredit, l.Reference, l.Description)));
            var information = result.BankStatementInformation;
            // BankAccount is BANKID, then "||", then ACCTID; ACCTTYPE does not appear in it. The
            // dates come from DTSTART and DTEND. The balance is BALAMT inside LEDGERBAL, not a sum
            // of the lines.
            Assert.Equal(("062000||12345678", new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), 2154.50m),
                (information.BankAccount, information.StatementStartDate, information.StatementEndDate, information.BalanceAmount));
        }

        /// <summary>
        /// Saves a transfer through the container service and checks it through both the transfer
        /// service and the container reload.
        /// </summary>
        [Fact]
        public void TransferMoneyContainerSavesTheTransferBetweenTheTwoAccounts()
        {
            var file = TestCompanyFile.Open();
            var service = file.Service<ITransferMoneyEventContainerService>();
            var container = service.GetNewContainer();
            container.TransferMoneyEvent.FromAccountId = 11;
            container.TransferMoneyEvent.ToAccountId = 12;
            container.TransferMoneyEvent.Amount = 250m;

            // SavedTransferMoneyId is nullable, and .Value throws if processing left it unset, so
            // the test would fail at that point.
            Assert.True(service.ProcessContainerTransferMoney(container, out ITransferMoneyEventContainerResultWithValidation result));

            var saved = file.Service<ITransferMoneyEventService>().GetItemById(result.SavedTransferMoneyId.Value);
            Assert.Equal((11, 12, 250m), (saved.FromAccountId, saved.ToAccountId, saved.Amount));
            // Assert.Same shows that reloading the container by id hands back the very instance
            // the transfer service returned, not an equal copy.
            Assert.Same(saved, service.GetContainerObjectById(saved.Id).TransferMoneyEvent);
        }

        /// <summary>
        /// One match passed in gives exactly one created entry (Single). The new transfer takes its
        /// DateOccurred from FromBankFeedTransactionDate.
        /// </summary>
        [Fact]
        public void BankFeedsMatchCreatesATransferForBankTransactionsMatchedAcrossTwoAccounts()
        {
            var file = TestCompanyFile.Open();
            var match = new MatchMultiBankTransactionsToCreateTransfer { FromAccountId = 11, ToAccountId = 12, Amount = 80m, FromBankFeedTransactionDate = new DateTime(2024, 3, 5) };

            var created = file.Service<IBankFeedsMatchTransactionContainerService>().CreateTransferMoneyBasedMatchedTransactions(new[] { match }).Single();

            var transfer = file.Service<ITransferMoneyEventService>().GetItemById(created.TransferEventId);
            Assert.Equal((11, 12, 80m, new DateTime(2024, 3, 5)), (transfer.FromAccountId, transfer.ToAccountId, transfer.Amount, transfer.DateOccurred));
        }

        /// <summary>
        /// Opened with a product code and the AU compliance region. Saves a new, empty bank feed
        /// rule through its container.
        /// </summary>
        [Fact]
        public void BankFeedsRuleContainerSavesTheRuleAndTheRuleListListsIt()
        {
            var file = TestCompanyFile.Open(ProductCode.VALNEVIK, ComplianceRegion.AU);
            var service = file.Service<IBankFeedsRuleContainerService>();
            var container = service.GetNewContainer();
            container.BankFeedRule = file.New<IBankFeedRule>();

            service.ProcessContainer(container, out IBankFeedRule updated);

            // IsNew turning false is how the test sees the rule was stored. The list container
            // then returns exactly that one rule instance.
            Assert.False(updated.IsNew);
            Assert.Same(updated, service.GetContainerObjectById(updated.Id).BankFeedRule);
            Assert.Equal(new[] { updated }, file.Service<IBankFeedsRuleListContainerService>().GetCompositeObject().ObjectContainer.BankFeedRules);
        }

        /// <summary>
        /// A feed whose linked account was auto-created (account 41) is deleted. The account
        /// removal is only recorded in the RunNewStack log, not performed on the file.
        /// </summary>
        [Fact]
        public void ManageBankFeedsListsTheFeedsAndDeletingOneDeletesItsAutoCreatedAccount()
        {
            var file = TestCompanyFile.Open();
            var feed = file.Stored<IBankFeedAccount>();
            feed.AccountIdDbValue = 41;
            feed.IsLinkedAccountAutoCreated = true;
            var service = file.Service<IManageBankFeedsContainerService>();
            Assert.Equal(new[] { feed }, service.GetCompositeObject().ObjectContainer.BankFeedAccounts);

            service.DeleteBankFeedAccount(feed);

            Assert.Empty(service.GetCompositeObject().ObjectContainer.BankFeedAccounts);
            // Exactly one call is logged for this file. Its Key names the operation, and its
            // argument at index 1 is the list of account ids, here { 41 } taken from
            // AccountIdDbValue.
            var call = Assert.Single(RunNewStack.CallsFor(file));
            Assert.Equal("InvokeBulkDeleteAccount", call.Key);
            Assert.Equal(new[] { 41 }, call.Value[1]);
        }

        /// <summary>
        /// Inserts an import object holding two new lines. The return value is the number of lines
        /// stored (2), and the file's stored IBankFeedTransactionLine entities equal the feed's
        /// lines in the same order.
        /// </summary>
        [Fact]
        public void BankFeedsInsertTransactionStoresTheFeedsTransactionsWithoutALockOnAFileOutsideSqlAzure()
        {
            var file = TestCompanyFile.Open();
            var feed = file.New<VALNEVIK.Huxley.API.Services.BankFeeds.Import.IBankFeedImportObject>();
            feed.BankFeedTransactionLines = new[] { file.New<IBankFeedTransactionLine>(), file.New<IBankFeedTransactionLine>() };

            Assert.Equal(2, file.Service<IBankFeedsInsertTransactionContainerService>().InsertBankFeedTransactions(feed));

            Assert.Equal(feed.BankFeedTransactionLines, file.Entities(typeof(IBankFeedTransactionLine)));
        }

        /// <summary>
        /// Opened with a product code and the AU region. Covers the whole life of a file import for
        /// account 7: import, history, lines, delete, and the empty-file error.
        /// </summary>
        [Fact]
        public void BankFeedsImportStoresTheLinesOfAStatementFileListsTheImportAndDeletesIt()
        {
            var file = TestCompanyFile.Open(ProductCode.ACCOUNTRIGHT, ComplianceRegion.AU);
            var service = file.Service<IBankFeedsImportTransactionService>();

            // The middle entry's amount "ten" is not a number. So of three entries,
            // TotalTransactions is 3 and ImportedTransactions is 2.
            var imported = service.ImportTransactions(7, "march.qif", Encoding.ASCII.GetBytes("!Type:Bank\nD15/03/2024\nT-45.50\n^\nD16/03/2024\nTten\n^\nD18/03/2024\nT120.00\n^\n"));

            Assert.Equal((3, 2), (imported.TotalTransactions, imported.ImportedTransactions));
            var import = Assert.Single(service.GetImportFileHistoryForAccount(7).BankFeedImportInformationLines);
            Assert.Equal("march.qif", import.FileName);
            // Unlike statement import, bank-feed lines keep the sign in Amount (-45.50 stays
            // negative).
            Assert.Equal(new[] { -45.50m, 120m }, service.GetImportedTransactionsFromFile(import.Id).BankFeedTransactionLines.Select(l => l.Amount));
            // Deleting by import id removes both the history entry and every transaction line that
            // came from that file.
            service.DeleteImport(import.Id);
            Assert.Empty(service.GetImportFileHistoryForAccount(7).BankFeedImportInformationLines);
            Assert.Empty(file.Entities(typeof(IBankFeedTransactionLine)));
            // A file with only the header has no entries. Instead of returning zero totals,
            // ImportTransactions throws a HuxleyServiceException carrying this code.
            var error = Assert.Throws<HuxleyServiceException>(() => service.ImportTransactions(7, "empty.qif", Encoding.ASCII.GetBytes("!Type:Bank\n")));
            Assert.Equal(ExceptionCodes.BankFeedNoTransactionsToImportFromFile, error.Code);
        }

        /// <summary>
        /// The helper's flat fields are split across two entities. EventAccountId, DateOccurred and
        /// Memo go onto the payment; LineAccountId, EventAmount and LineDescription go onto its
        /// single line.
        /// </summary>
        [Fact]
        public void SpendMoneyHelperSavesAPaymentWithItsLine()
        {
            var file = TestCompanyFile.Open();
            var service = file.Service<ISpendMoneyHelperService>();
            var spend = service.GetNewItem();
            spend.EventAccountId = 1;
            spend.LineAccountId = 6;
            spend.EventAmount = 120.50m;
            spend.DateOccurred = new DateTime(2024, 3, 15);
            spend.Memo = "Stationery";
            spend.LineDescription = "Paper";

            // Process returns true and an empty results list on success. The test relies on both,
            // and then finds exactly one payment stored.
            Assert.True(service.Process(spend, out var results));

            Assert.Empty(results);
            var payment = Assert.Single(file.Service<ICashPaymentService>().GetAllItems());
            var line = Assert.Single(payment.Lines);
            Assert.Equal((1, new DateTime(2024, 3, 15), "Stationery"), (payment.AccountId, payment.DateOccurred, payment.Memo));
            Assert.Equal((6, 120.50m, "Paper"), (line.AccountId, line.Amount.Value, line.Description));
        }

        /// <summary>
        /// The receive-money counterpart of the spend helper. It uses the Process overload without
        /// a results list and leaves the date and memo unset.
        /// </summary>
        [Fact]
        public void ReceiveMoneyHelperSavesAReceiptWithItsLine()
        {
            var file = TestCompanyFile.Open();
            var service = file.Service<IReceiveMoneyHelperService>();
            var receive = service.GetNewItem();
            receive.EventAccountId = 1;
            receive.LineAccountId = 4;
            receive.EventAmount = 300m;
            receive.LineDescription = "Consulting";

            Assert.True(service.Process(receive));

            var receipt = Assert.Single(file.Service<ICashReceiptService>().GetAllItems());
            var line = Assert.Single(receipt.Lines);
            Assert.Equal((1, 4, 300m, "Consulting"), (receipt.AccountId, line.AccountId, line.Amount.Value, line.Description));
        }

        /// <summary>
        /// Wires a template, an action that points at it through TemplateId, and a schedule that
        /// lists the action's id. No other schedule exists, so deleting the schedule also removes
        /// the action and the template.
        /// </summary>
        [Fact]
        public void RecurringTransactionsListDeletesTheScheduleItsActionAndATemplateNoOtherScheduleUses()
        {
            var file = TestCompanyFile.Open();
            var template = file.Stored<ITransferMoneyEventTemplate>();
            var action = file.Stored<ICreateTransferMoneyFromTemplateAction>();
            action.TemplateId = template.Id;
            var schedule = file.Stored<IPeriodicSchedule>();
            schedule.Actions.Add(action.Id);

            // The schedule type and template type are passed explicitly, because the delete path
            // depends on which kind of schedule and template it is removing.
            file.Service<IRecurringTransactionsListService>().DeleteByScheduleId(schedule.Id, ScheduleType.PeriodicSchedule, TemplateType.TransferMoneyEventTemplate);

            Assert.Empty(file.Service<IPeriodicScheduleService>().GetAllItems());
            Assert.Empty(file.Service<ICreateTransferMoneyFromTemplateActionService>().GetAllItems());
            Assert.Empty(file.Service<ITransferMoneyTemplateService>().GetAllItems());
        }

        /// <summary>
        /// One stored currency is listed first. A new one added to the listed collection is saved
        /// by ProcessContainer, so the reload counts 2.
        /// </summary>
        [Fact]
        public void CurrencyListContainerListsTheCurrenciesAndSavesANewOne()
        {
            var file = TestCompanyFile.Open();
            var euro = file.Stored<ICurrency>();
            var service = file.Service<ICurrencyListContainerService>();
            var container = service.GetCompositeObject().ObjectContainer;
            Assert.Equal(new[] { euro }, container.CurrencyList);

            // The new currency is added straight into the container's own list. That is the
            // collection ProcessContainer saves from.
            container.CurrencyList.Add(file.New<ICurrency>());
            Assert.True(service.ProcessContainer(container, out _));

            Assert.Equal(2, service.GetCompositeObject().ObjectContainer.CurrencyList.Count);
        }

        /// <summary>
        /// Only checks the concrete type the find screen receives as its object container.
        /// </summary>
        [Fact]
        public void FindTransactionsContainerGivesTheFindScreenItsLookups()
        {
            var composite = TestCompanyFile.Open().Service<IFindTransactionsContainerService>().GetCompositeObject();

            Assert.IsType<VALNEVIK.Huxley.ApplicationServices.Container.FindTransactionsContainer>(composite.ObjectContainer);
        }

        /// <summary>
        /// Builds and saves a new automatically recorded schedule through any template container
        /// service, then reloads it by id. The flags are set before setEntity runs, so a caller's
        /// callback could override them. The callback must supply Entity and CreateAction.
        /// </summary>
        private static TContainer SavedSchedule<TContainer>(VALNEVIK.Huxley.BusinessLayer.Framework.Core.CompanyFile file, IObjectContainerBusinessService<TContainer> service, Action<TContainer> setEntity)
            where TContainer : class, IRecurringTransactionScheduleContainerBase
        {
            var container = service.GetNewContainer();
            container.IsNew = true;
            container.SubPeriodicSchedule = file.New<ISubPeriodicSchedule>();
            container.IsAutomaticallyRecorded = true;
            container.SaveMyChanges = true;
            setEntity(container);
            // Processing must succeed with no result messages; otherwise the caller's later
            // asserts would run against a half-saved schedule.
            Assert.True(service.ProcessContainer(container, out var results));
            Assert.Empty(results);
            // The SubPeriodicSchedule's Id is only meaningful after saving. Reloading by it
            // returns the container as stored, not the one that was built.
            return service.GetContainerObjectById(container.SubPeriodicSchedule.Id);
        }

        /// <summary>
        /// The action object is kept outside the callback so the test can check what processing
        /// wrote back into it.
        /// </summary>
        [Fact]
        public void TransferMoneyTemplateContainerSavesTheTemplateTheActionThatRecordsItAndTheSchedule()
        {
            var file = TestCompanyFile.Open();
            var action = file.New<ICreateTransferMoneyFromTemplateAction>();

            var saved = SavedSchedule<ITransferMoneyTemplateContainer>(file, file.Service<ITransferMoneyTemplateContainerService>(), c =>
            {
                c.Entity = file.New<ITransferMoneyEvent>();
                c.CreateAction = action;
            });

            var template = Assert.Single(file.Service<ITransferMoneyTemplateService>().GetAllItems());
            // action.TemplateId now equals the new template's id, so processing writes the id back
            // into the same action instance. SaveChanges is true, matching the SaveMyChanges flag
            // SavedSchedule sets.
            Assert.Equal((template.Id, true), (action.TemplateId, template.SaveChanges));
            // The saved schedule's Actions list holds exactly one entry, that action's id.
            Assert.Equal(new[] { action.Id }, saved.SubPeriodicSchedule.Actions);
            Assert.Equal((action, true), (saved.CreateAction, saved.SaveMyChanges));
        }

        /// <summary>
        /// A recurring payment to card 12 with one 500 line is saved as a template. The action is
        /// then used to make a new payment from that template.
        /// </summary>
        [Fact]
        public void CashPaymentTemplateContainerSavesARecurringSpendMoneyThatMakesAPaymentWithItsPayeeAndLines()
        {
            var file = TestCompanyFile.Open();
            var payment = file.New<ICashPaymentEvent>();
            payment.CardId = 12;
            payment.Memo = "Office rent";
            // The line comes from GetNewLine, which is why Amount is set through Amount.Value
            // rather than assigned.
            var line = file.Service<ICashPaymentService>().GetNewLine();
            line.AccountId = 6;
            line.Amount.Value = 500m;
            payment.Lines.Add(line);
            var saved = SavedSchedule<ICashPaymentTemplateContainer>(file, file.Service<ICashPaymentTemplateContainerService>(), c =>
            {
                c.Entity = payment;
                c.CreateAction = file.New<ICreateCashPaymentEventFromTemplateAction>();
            });
            Assert.Equal(Assert.Single(file.Service<ICashPaymentEventTemplateService>().GetAllItems()).Id, saved.CreateAction.TemplateId);

            // Passing the action id, with nulls for the other arguments, builds a new spend-money
            // payment from that action's template.
            var made = file.Service<ISpendMoneyContainerService>().GetCompositeObjectFromByActionId(null, saved.CreateAction.Id, null).ObjectContainer.CashPaymentEvent;

            // The payment made from the template is still new (IsNew true). Its Amount of 500
            // equals the one line's amount, although the template payment's Amount was never set.
            Assert.Equal((12, "Office rent", true, 500m), (made.CardId.Value, made.Memo, made.IsNew, made.Amount.Value));
            var madeLine = Assert.Single(made.Lines);
            // The made payment's line is a distinct object that carries the same account 6 and
            // amount 500.
            Assert.NotSame(line, madeLine);
            Assert.Equal((6, 500m), (madeLine.AccountId.Value, madeLine.Amount.Value));
        }

        /// <summary>
        /// With IsPeriodicSchedule and no CreateAction, processing makes a
        /// PromptUserToCreateAction. The test then deletes the schedule through the list service.
        /// </summary>
        [Fact]
        public void APromptMeScheduleReopensWithItsTemplateAndIsDeletedWithIt()
        {
            var file = TestCompanyFile.Open();
            var service = file.Service<ICashReceiptTemplateContainerService>();
            var container = service.GetNewContainer();
            // The chained assignment sets both IsPeriodicSchedule and IsNew to true.
            container.IsNew = container.IsPeriodicSchedule = true;
            container.Entity = file.New<ICashReceiptEvent>();
            Assert.True(service.ProcessContainer(container, out _));
            var template = Assert.Single(file.Service<ICashReceiptEventTemplateService>().GetAllItems());

            // The schedule is reopened before the delete, and the assertions on the reopened
            // container run after it.
            var reopened = service.GetContainerObjectById(container.PeriodicSchedule.Id);
            file.Service<IRecurringTransactionsListService>().DeleteByScheduleId(container.PeriodicSchedule.Id, ScheduleType.PeriodicSchedule, TemplateType.CashReceiptEventTemplate);

            // The reopened container's Action is the same object as the container's prompt action,
            // and its TemplateId is the saved template's id.
            Assert.Equal((container.PromptUserToCreateAction, template.Id), (reopened.Action, reopened.Action.TemplateId));
            Assert.Empty(file.Service<ICashReceiptEventTemplateService>().GetAllItems());
            Assert.Empty(file.Service<IPromptUserToCreateCashReceiptEventFromTemplateActionService>().GetAllItems());
            Assert.Empty(file.Service<IPeriodicScheduleService>().GetAllItems());
        }

        /// <summary>
        /// The receive-money form of the SavedSchedule flow: the action ends up pointing at the one
        /// template stored.
        /// </summary>
        [Fact]
        public void CashReceiptTemplateContainerSavesARecurringReceiveMoney()
        {
            var file = TestCompanyFile.Open();
            var saved = SavedSchedule<ICashReceiptTemplateContainer>(file, file.Service<ICashReceiptTemplateContainerService>(), c =>
            {
                c.Entity = file.New<ICashReceiptEvent>();
                c.CreateAction = file.New<ICreateCashReceiptEventFromTemplateAction>();
            });

            Assert.Equal(Assert.Single(file.Service<ICashReceiptEventTemplateService>().GetAllItems()).Id, saved.CreateAction.TemplateId);
        }

        /// <summary>
        /// The sale form of the same flow.
        /// </summary>
        [Fact]
        public void SaleEventTemplateContainerSavesARecurringSale()
        {
            var file = TestCompanyFile.Open();
            var saved = SavedSchedule<ISaleEventTemplateContainer>(file, file.Service<ISaleEventTemplateContainerService>(), c =>
            {
                c.Entity = file.New<ISaleEvent>();
                c.CreateAction = file.New<ICreateSaleEventFromTemplateAction>();
            });

            Assert.Equal(Assert.Single(file.Service<ISaleEventTemplateService>().GetAllItems()).Id, saved.CreateAction.TemplateId);
        }

        /// <summary>
        /// IsCollected set on the container is carried onto the stored template together with
        /// SaveChanges, so both read true.
        /// </summary>
        [Fact]
        public void GeneralAccountingEventTemplateContainerSavesARecurringJournalWithWhetherItsTaxIsCollected()
        {
            var file = TestCompanyFile.Open();
            SavedSchedule<IGeneralAccountingEventTemplateContainer>(file, file.Service<IGeneralAccountingEventTemplateContainerService>(), c =>
            {
                c.Entity = file.New<IGeneralAccountingEvent>();
                c.CreateAction = file.New<ICreateGeneralAccountingEventFromTemplateAction>();
                c.IsCollected = true;
            });

            var template = Assert.Single(file.Service<IGeneralAccountingEventTemplateService>().GetAllItems());
            Assert.Equal((true, true), (template.IsCollected, template.SaveChanges));
        }

        /// <summary>
        /// The generic schedule service hands out the container for the requested transaction type
        /// and processes it without the caller using the type-specific service.
        /// </summary>
        [Fact]
        public void RecurringTransactionScheduleContainerHandsEachScheduleToTheContainerOfItsTransactionType()
        {
            var file = TestCompanyFile.Open();
            var service = file.Service<IRecurringTransactionScheduleContainerService>();
            // Asking for CashPayment returns an ICashPaymentTemplateContainer, so the cast
            // succeeds.
            var container = (ICashPaymentTemplateContainer)service.GetCompositeObjectNewContainer(null, RecurringTransactionContainerType.CashPayment).ObjectContainer;
            container.IsNew = container.IsPeriodicSchedule = true;
            container.Entity = file.New<ICashPaymentEvent>();

            Assert.True(service.ProcessContainer(container, out _));

            var template = Assert.Single(file.Service<ICashPaymentEventTemplateService>().GetAllItems());
            // The prompt action now points at the one stored cash payment template, which shows
            // processing was routed to the cash payment handling.
            Assert.Equal(template.Id, container.PromptUserToCreateAction.TemplateId);
            // A different type value gives the matching container. Here SaleOrder gives an
            // ISaleOrderTemplateContainer.
            Assert.IsAssignableFrom<ISaleOrderTemplateContainer>(service.GetCompositeObjectNewContainer(null, RecurringTransactionContainerType.SaleOrder).ObjectContainer);
        }

        /// <summary>
        /// Both periodic and sub-periodic schedules appear in one list. Insurance, stored second,
        /// is listed before Rent.
        /// </summary>
        [Fact]
        public void RecurringTransactionsContainerListsTheSchedules()
        {
            var file = TestCompanyFile.Open();
            var rent = file.Stored<IPeriodicSchedule>();
            rent.Name = "Rent";
            var insurance = file.Stored<ISubPeriodicSchedule>();
            insurance.Name = "Insurance";

            var composite = file.Service<IRecurringTransactionsContainerService>().GetCompositeObject();

            Assert.Equal(new[] { (insurance.Id, "Insurance"), (rent.Id, "Rent") }, composite.ObjectContainer.ScheduleList.Select(s => (s.Id, s.Name)));
        }

        /// <summary>
        /// Stores a journal transaction for an event and returns a new line added to it. The caller
        /// keeps that reference so it can watch the line's Cleared flag after processing.
        /// </summary>
        private static IJournalLine Posted(VALNEVIK.Huxley.BusinessLayer.Framework.Core.CompanyFile file, int eventId)
        {
            var transaction = file.Stored<IJournalTransaction>();
            transaction.EventId = eventId;
            var line = file.New<IJournalLine>();
            transaction.JournalLines.Add(line);
            return line;
        }

        /// <summary>
        /// Edits an existing payment that already has a posted journal line, then saves it with
        /// IsReadyForReconciliation set.
        /// </summary>
        [Fact]
        public void SpendMoneyContainerSavesAPaymentWhoseLinesAndTotalComeBackAndClearsItsJournalForReconciling()
        {
            var file = TestCompanyFile.Open();
            var payment = file.Stored<ICashPaymentEvent>();
            var posted = Posted(file, payment.Id);
            var service = file.Service<ISpendMoneyContainerService>();
            var container = service.GetCompositeObjectById(null, payment.Id).ObjectContainer;
            var line = file.New<ICashPaymentEventLine>();
            line.AccountId = 6;
            line.Amount.Value = 99.50m;
            container.CashPaymentEvent.Lines.Add(line);
            // The payment amount is set equal to the single line's 99.50.
            container.CashPaymentEvent.Amount.Value = 99.50m;
            // With this flag set, saving marks the payment's posted journal line as cleared, as
            // the final assert checks.
            container.IsReadyForReconciliation = true;

            // This ProcessContainer overload has several out values. Only id, the saved payment's
            // id, is used to reload.
            Assert.True(service.ProcessContainer(container, out var results, out var id, out _, out _, out _));

            var saved = service.GetSpendMoneyContainerById(null, id.Value).ObjectContainer.CashPaymentEvent;
            Assert.Equal((99.50m, 6, 99.50m), (saved.Amount.Value, saved.Lines.Single().AccountId.Value, saved.Lines.Single().Amount.Value));
            Assert.True(posted.Cleared);
        }

        /// <summary>
        /// Updates an existing receipt for a stored customer and asks for the payment details to be
        /// written back to that customer.
        /// </summary>
        [Fact]
        public void ReceiveMoneyContainerSavesAReceiptAndTheCustomersPaymentDetails()
        {
            var file = TestCompanyFile.Open();
            var customer = file.Stored<ICustomer>();
            var receipt = file.Stored<ICashReceiptEvent>();
            var service = file.Service<IReceiveMoneyContainerService>();
            var container = service.GetCompositeObjectById(null, receipt.Id).ObjectContainer;
            container.CashReceiptEvent.CardId = customer.Id;
            container.CashReceiptEvent.Amount.Value = 300m;
            container.CashReceiptEvent.PaymentBankingDetails = file.New<ICardPaymentDetails>();
            container.CashReceiptEvent.PaymentBankingDetails.CardName = "J Citizen";
            // UpdatePaymentDetails, together with CashReceiptCardType Customer, is what makes the
            // card name "J Citizen" land on customer.PaymentDetails.
            container.UpdatePaymentDetails = true;
            container.CashReceiptCardType = CardType.Customer;

            Assert.True(service.ProcessContainer(container, out var results, out var id, out _));

            // The returned id equals the existing receipt's id, so the receipt was updated rather
            // than a second one created.
            Assert.Equal((receipt.Id, 300m), (id.Value, file.Service<ICashReceiptService>().GetItemById(id.Value).Amount.Value));
            Assert.Equal("J Citizen", customer.PaymentDetails.CardName);
        }

        /// <summary>
        /// Both operations are only logged in RunNewStack. The log keeps them in call order: get
        /// payments, then update linked document.
        /// </summary>
        [Fact]
        public void LinkExistingPaymentContainerListsThePaymentsTheNewStackFindsAndLinksADocument()
        {
            var file = TestCompanyFile.Open();
            var service = file.Service<ILinkExistingPaymentContainerService>();

            Assert.NotNull(service.GetPaymentEvents(null, null).ObjectContainer);
            Assert.True(service.LinkDocument(file.New<ILinkedDocument>()));
            Assert.Equal(new[] { "InvokeGetPaymentEvents", "InvokeUpdateLinkedDocument" }, RunNewStack.CallsFor(file).Select(c => c.Key));
        }

        /// <summary>
        /// The company string property "PBD.SelectedRows" holding "3,5" is read by a new container
        /// as the ids [3, 5].
        /// </summary>
        [Fact]
        public void PrepareBankDepositSavesTheDepositAndKeepsTheReceiptsTheUserHadSelected()
        {
            var file = TestCompanyFile.Open();
            var selected = file.Stored<ICompanyPropertyString>();
            selected.Name = "PBD.SelectedRows";
            selected.Value = "3,5";
            var service = file.Service<IPrepareBankDepositContainerService>();
            var container = service.GetNewContainer();
            Assert.Equal(new[] { 3, 5 }, container.StoredSelectedItemIds);
            container.CashReceipt.Amount.Value = 450m;

            // Saving the deposit stores its 450 receipt and clears the receipt's IsNew flag on the
            // container's own object.
            Assert.True(service.ProcessContainer(container, out _));

            Assert.Equal(450m, Assert.Single(file.Service<ICashReceiptService>().GetAllItems()).Amount.Value);
            Assert.False(container.CashReceipt.IsNew);
            // After saving [7], the originally stored property reads "" while the next new
            // container reads [7].
            service.SavedSelectedItemIds(new[] { 7 });
            Assert.Equal("", selected.Value);
            Assert.Equal(new[] { 7 }, service.GetNewContainer().StoredSelectedItemIds);
        }

        /// <summary>
        /// Stores an account and sets its type. The adjustment tests use it for the expense and
        /// income side.
        /// </summary>
        private static IAccount Account(VALNEVIK.Huxley.BusinessLayer.Framework.Core.CompanyFile file, AccountType type)
        {
            var account = file.Stored<IAccount>();
            account.AccountType = type;
            return account;
        }

        /// <summary>
        /// Fetches the adjustments for account 1 and sets only a fee. Process(…, true) then records
        /// the fee as a cash payment from account 1 to the expense account.
        /// </summary>
        [Fact]
        public void BankDepositAdjustmentsRecordsTheBankFeeAsAPaymentFromTheDepositAccount()
        {
            var file = TestCompanyFile.Open();
            var fees = Account(file, AccountType.Expense);
            var service = file.Service<IBankDepositAdjustmentsService>();
            var adjustments = service.GetBankDepositAdjustments(1);
            adjustments.FeeAmount.Value = 2.50m;
            adjustments.ExpenseAccountId = fees.Id;
            adjustments.FeeMemo = "Merchant fee";

            var processed = service.Process(adjustments, out var results, true);

            Assert.Empty(results);
            var payment = Assert.Single(file.Service<ICashPaymentService>().GetAllItems());
            Assert.Equal((1, "Merchant fee", fees.Id, 2.50m), (payment.AccountId.Value, payment.Memo, payment.Lines.Single().AccountId.Value, payment.Lines.Single().Amount.Value));
            // FeeCPEId links the adjustments back to the payment it created. Because no adjustment
            // amount was set, no receipt is made.
            Assert.Equal(payment.Id, processed.FeeCPEId);
            Assert.Empty(file.Service<ICashReceiptService>().GetAllItems());
        }

        /// <summary>
        /// The adjustment amount of 12 becomes a receipt into account 1 with one line on the income
        /// account. Its id is written to AdjustmentCREId.
        /// </summary>
        [Fact]
        public void BankDepositAdjustmentsContainerRecordsTheAdjustmentAsAReceiptIntoTheDepositAccount()
        {
            var file = TestCompanyFile.Open();
            var interest = Account(file, AccountType.Income);
            var service = file.Service<IBankDepositAdjustmentsContainerService>();
            var container = service.GetCompositeObjectNewContainerByAccountId(null, 1).ObjectContainer;
            container.BankDepositAdjustment.AdjustmentAmount.Value = 12m;
            container.BankDepositAdjustment.IncomeAccountId = interest.Id;

            Assert.True(service.ProcessContainer(container, out _));

            var receipt = Assert.Single(file.Service<ICashReceiptService>().GetAllItems());
            Assert.Equal((1, interest.Id, 12m), (receipt.AccountId.Value, receipt.Lines.Single().AccountId.Value, receipt.Lines.Single().Amount.Value));
            Assert.Equal(receipt.Id, container.BankDepositAdjustment.AdjustmentCREId);
        }

        /// <summary>
        /// Reconciles three of five open lines and traces the totals and what stays listed before
        /// and after.
        /// </summary>
        [Fact]
        public void ReconcileAccountsClearsTheTickedLinesSoTheNextLoadListsThemNoMoreAndCountsThemReconciled()
        {
            var file = TestCompanyFile.Open();
            var bank = file.Stored<IAccount>();
            // The four lines are debits of 1000, 450 and 89.90 and a credit of 75. The 1000 line
            // is marked cleared on the next line, so it counts toward the reconciled total and is
            // not listed.
            var deposits = Journal(file, new DateTime(2024, 3, 4), bank.Id, 1000m, 450m, 89.90m, -75m);
            deposits.JournalLines[0].Cleared = true;
            var (receipt, refund) = (file.Stored<ICashReceiptEvent>(), file.Stored<ICashReceiptEvent>());
            // The 30 journal is tied to the receipt and the 60 journal to the refund, so each
            // event's reconcile state can be checked later.
            Journal(file, new DateTime(2024, 3, 5), bank.Id, 30m).EventId = receipt.Id;
            var refunded = Journal(file, new DateTime(2024, 3, 5), bank.Id, 60m);
            refunded.EventId = refund.Id;
            var service = file.Service<IReconcileAccountsContainerService>();
            var filter = new ReconcileAccountsFilterDTO(bank.Id) { StatementDate = new DateTime(2024, 3, 31) };
            // Open lines in the list come in the order 450, 89.90, 75 credit, 30, 60. Indexes 0, 1
            // and 3 therefore pick 450, 89.90 and 30.
            var before = service.GetReconcileAccountsContainerObject(null, filter).ObjectContainer;

            Assert.True(service.Reconcile(before.ReconcileAccountSummaryList.Where((l, i) => i < 2 || i == 3), filter.StatementDate, out _, false));

            var after = service.GetReconcileAccountsContainerObject(null, filter).ObjectContainer;
            // The reconciled total moves from 1000 to 1000 + 450 + 89.90 + 30 = 1569.90. The lines
            // left are the 75 credit and the refund's 60.
            Assert.Equal((1000m, 1569.90m), (before.ReconcileTotal, after.ReconcileTotal));
            Assert.Equal(new[] { deposits.JournalLines[3].Id, refunded.JournalLines[0].Id }, after.ReconcileAccountSummaryList.Select(l => l.JournalLineId));
            var receiveMoney = file.Service<IReceiveMoneyContainerService>();
            // The receipt's 30 line was reconciled and the refund's 60 line was not, so only the
            // receipt reports a reconciled line.
            Assert.Equal((true, false), (receiveMoney.GetContainerObjectById(receipt.Id).IsJournalTransactionWithReconciledLine, receiveMoney.GetContainerObjectById(refund.Id).IsJournalTransactionWithReconciledLine));
            // Calling Reconcile with a null statement date returns false.
            Assert.False(service.Reconcile(after.ReconcileAccountSummaryList, null));
        }

        /// <summary>
        /// A spend saved from the register takes its account from container.EventAccountId and
        /// stores StatementText in Text01.
        /// </summary>
        [Fact]
        public void BankRegisterSavesASpendMoneyOnTheRegistersAccountWithTheStatementText()
        {
            var file = TestCompanyFile.Open();
            var service = file.Service<IBankRegisterContainerService>();
            var container = service.GetCompositeObject().ObjectContainer;
            var spend = container.NewSpendMoneyHelperObject;
            spend.LineAccountId = 6;
            spend.EventAmount = 30m;
            // A time of 15:30 is given, but the payment's DateOccurred compares equal to midnight
            // of 4 March, so the time part is dropped.
            spend.DateOccurred = new DateTime(2024, 3, 4, 15, 30, 0);
            container.HelperObjectToSave = spend;
            container.EventAccountId = 1;
            container.StatementText = "ATM FEE";

            Assert.True(service.ProcessContainer(container, out _));

            var payment = Assert.Single(file.Service<ICashPaymentService>().GetAllItems());
            Assert.Equal((1, "ATM FEE", new DateTime(2024, 3, 4), 30m), (payment.AccountId.Value, payment.Text01, payment.DateOccurred, payment.Lines.Single().Amount.Value));
        }

        /// <summary>
        /// Trace with a 10% GST code: the 55 entered is tax-inclusive, so the sale is 50 plus 5
        /// tax, and a receive payment of 55 pays that sale.
        /// </summary>
        [Fact]
        public void BankRegisterRecordsASaleWhosePaymentPaysTheSalesTotal()
        {
            var file = TestCompanyFile.Open();
            var gst = file.Stored<ITaxCode>();
            gst.CodeType = TaxCodeType.Gst;
            gst.Rate = 10;
            var service = file.Service<IBankRegisterContainerService>();
            var container = service.GetCompositeObject().ObjectContainer;
            var sale = container.NewSaleHelperObject;
            sale.LineAccountId = 4;
            sale.EventAmount = 55m;
            sale.TaxCodeId = gst.Id;
            container.HelperObjectToSave = sale;
            container.EventAccountId = 1;

            Assert.True(service.ProcessContainer(container, out _));

            var saleEvent = Assert.Single(file.Service<ISaleEventService>().GetAllItems());
            var payment = Assert.Single(file.Service<IReceivePaymentEventService>().GetAllItems());
            Assert.Equal((50m, 5m), (saleEvent.Amount.Value, saleEvent.EffectiveTaxAmount.Value));
            Assert.Equal((saleEvent.Id, 55m), (payment.Lines.Single().SaleEventId.Value, payment.Lines.Single().Amount.Value));
        }

        /// <summary>
        /// The stored default account setting of 40 becomes the purchase's AccountId. The helper's
        /// line account 6 and amount 75 go onto a miscellaneous purchase line, and a pay bill from
        /// account 1 to card 9 pays that purchase.
        /// </summary>
        [Fact]
        public void PurchaseHelperRecordsAPurchaseAndThePaymentThatPaysIt()
        {
            var file = TestCompanyFile.Open();
            file.Stored<IDefaultAccountSetting>().AccountId = 40;
            var service = file.Service<IPurchaseHelperService>();
            var helper = service.GetNewItem();
            helper.EventAccountId = 1;
            helper.CardId = 9;
            helper.LineAccountId = 6;
            helper.EventAmount = 75m;
            helper.PaymentMemo = "Cash purchase";

            Assert.True(service.Process(helper, out var results));

            var purchase = Assert.Single(file.Service<IPurchaseEventService>().GetAllItems());
            var payment = Assert.Single(file.Service<IPayBillEventService>().GetAllItems());
            // Purchase lines are typed through the base line interface, so the cast is needed to
            // read AccountId and Amount.
            Assert.Equal((40, 6, 75m), (purchase.AccountId.Value, ((IPurchaseEventMiscellaneousLine)purchase.Lines.Single()).AccountId.Value, ((IPurchaseEventMiscellaneousLine)purchase.Lines.Single()).Amount.Value));
            Assert.Equal((1, 9, "Cash purchase", purchase.Id), (payment.AccountId.Value, payment.CardId.Value, payment.Memo, payment.Lines.Single().PurchaseEventId));
        }

        /// <summary>
        /// Two default settings are stored: the purchases payment account 40 and the bank account
        /// fee account 6. The helper records a cash payment whose line goes to the fee account 6.
        /// </summary>
        [Fact]
        public void PayBillHelperRecordsAPaymentFromTheBankAccountToTheBankFeeAccount()
        {
            var file = TestCompanyFile.Open();
            var purchases = file.Stored<IDefaultAccountSetting>();
            (purchases.SettingType, purchases.AccountId) = (DefaultAccountSettingType.PurchasesPaymentAccount, 40);
            var fees = file.Stored<IDefaultAccountSetting>();
            (fees.SettingType, fees.AccountId) = (DefaultAccountSettingType.BankAccountFee, 6);
            var service = file.Service<IPayBillHelperService>();
            var paybill = service.GetNewItem();
            (paybill.EventAccountId, paybill.CardId, paybill.EventId) = (1, 9, "CHQ101");
            (paybill.EventAmount, paybill.DateOccurred, paybill.Memo) = (42.50m, new DateTime(2024, 3, 15), "Account keeping fee");

            Assert.True(service.Process(paybill, out var results));

            Assert.Empty(results);
            var payment = Assert.Single(file.Service<ICashPaymentService>().GetAllItems());
            // EventId "CHQ101", the date and the memo pass straight onto the cash payment.
            Assert.Equal((1, 9, "CHQ101", new DateTime(2024, 3, 15), "Account keeping fee"), (payment.AccountId.Value, payment.CardId.Value, payment.EventId, payment.DateOccurred, payment.Memo));
            Assert.Equal((6, 42.50m), (payment.Lines.Single().AccountId.Value, payment.Lines.Single().Amount.Value));
        }

        /// <summary>
        /// Both the journal save and DeleteItem(31) are only logged in RunNewStack, in that order.
        /// </summary>
        [Fact]
        public void RecordJournalHandsTheJournalToTheNewStackAndDeletesThroughIt()
        {
            var file = TestCompanyFile.Open();
            var service = file.Service<IRecordJournalContainerService>();
            var container = service.GetNewContainer();

            Assert.True(service.ProcessContainer(container, out _, out _));
            service.DeleteItem(31);

            // After processing, the container's list holds exactly its own general accounting
            // event.
            Assert.Equal(new[] { container.GeneralAccountingEvent }, container.GeneralAccountingEventList);
            Assert.Equal(new[] { "InvokeGeneralAccountingProcess", "InvokeDeleteGeneralAccountingProcess" }, RunNewStack.CallsFor(file).Select(c => c.Key));
            // The id passed to DeleteItem is the second argument of the second logged call.
            Assert.Equal(31, RunNewStack.CallsFor(file)[1].Value[1]);
        }

        /// <summary>A journal transaction of the day stored with lines of the amounts given on the account (debits, and credits where negative).</summary>
        private static IJournalTransaction Journal(CompanyFile file, DateTime date, int accountId, params decimal[] amounts)
        {
            // The transaction and its lines are built with New and only stored at the end, so the
            // lines are already attached when it is stored.
            var transaction = file.New<IJournalTransaction>();
            transaction.DateOccurred = date;
            foreach (var amount in amounts)
            {
                var line = file.New<IJournalLine>();
                (line.AccountId, line.IsCredit, line.Amount.Value) = (accountId, amount < 0, Math.Abs(amount));
                transaction.JournalLines.Add(line);
            }
            // The stored instance is returned, and tests change it afterwards (Cleared, EventId,
            // Memo, SourceJournalType).
            return file.Stored(transaction);
        }

        /// <summary>
        /// Four journals are stored, and only the March CP rent on account 1 passes every filter.
        /// </summary>
        [Fact]
        public void TransactionJournalListsTheAccountsTransactionsFoundWithTheFilters()
        {
            var file = TestCompanyFile.Open();
            var rent = Journal(file, new DateTime(2024, 3, 5), 1, -1200m);
            (rent.SourceJournalType, rent.Memo, rent.EventIdentifier) = (SourceJournalType.CP, "March rent", "CP0007");
            var other = Journal(file, new DateTime(2024, 3, 6), 1, -80m);
            (other.SourceJournalType, other.Memo) = (SourceJournalType.CP, "Stationery");
            Journal(file, new DateTime(2024, 4, 5), 1, -1200m).Memo = "April rent";
            // A matching journal with memo "Rent" on account 2 is excluded by the account
            // argument.
            Journal(file, new DateTime(2024, 3, 5), 2, 1200m).Memo = "Rent";
            var service = file.Service<ITransactionJournalContainerService>();

            // The arguments are account 1, the March range, type CP, 1000m and the text "rent".
            // April rent falls outside the dates, and Stationery differs in both memo and amount.
            var composite = service.GetTransactionsByAccount(null, 1, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), SourceJournalType.CP, null, null, 1000m, null, "rent", default(Period13Options));

            var found = Assert.Single(composite.ObjectContainer.JournalTransactionList);
            // The found entry's Id is the journal line's id, and EventId comes from
            // EventIdentifier "CP0007". The -1200 credit shows as Debit 0 and Credit 1200.
            Assert.Equal((rent.JournalLines[0].Id, rent.Id, "CP0007", 0m, 1200m), (found.Id, found.JournalTransactionId, found.EventId, found.Debit, found.Credit));
        }

        /// <summary>
        /// Only uncleared lines of this account dated on or before 31 March are listed.
        /// </summary>
        [Fact]
        public void ReconcileAccountsListsTheAccountsLinesNotYetReconciledUpToTheStatementDate()
        {
            var file = TestCompanyFile.Open();
            var bank = file.Stored<IAccount>();
            var deposit = Journal(file, new DateTime(2024, 3, 4), bank.Id, 500m, -45.50m, 20m);
            deposit.JournalLines[2].Cleared = true;
            // The April 75 is after the statement date, and the next journal is on another
            // account; neither is listed.
            Journal(file, new DateTime(2024, 4, 2), bank.Id, 75m);
            Journal(file, new DateTime(2024, 3, 4), bank.Id + 1, 500m);
            var filter = new ReconcileAccountsFilterDTO(bank.Id) { StatementDate = new DateTime(2024, 3, 31) };

            var container = file.Service<IReconcileAccountsContainerService>().GetReconcileAccountsContainerObject(null, filter).ObjectContainer;

            Assert.Equal(new[] { (deposit.JournalLines[0].Id, deposit.Id), (deposit.JournalLines[1].Id, deposit.Id) },
                container.ReconcileAccountSummaryList.Select(l => (l.JournalLineId, l.JournalParent.JournalTransactionId)));
        }

        /// <summary>
        /// Only the 4 March journal on account 1 is inside both the account and the date filter.
        /// The February one and the account-2 one are left out.
        /// </summary>
        [Fact]
        public void BankFeedsFindTransactionListsTheUnreconciledLinesOfTheAccountWithinTheDates()
        {
            var file = TestCompanyFile.Open();
            var payment = Journal(file, new DateTime(2024, 3, 4), 1, -45.50m);
            Journal(file, new DateTime(2024, 2, 4), 1, -45.50m);
            Journal(file, new DateTime(2024, 3, 4), 2, -45.50m);
            var filter = file.New<IBankFeedsFindTransactionFilter>();
            (filter.AccountId, filter.DateFrom, filter.DateTo) = (1, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));

            var composite = file.Service<IBankFeedsFindTransactionContainerService>().GetUnreconciledJournalTransactions(null, filter);

            var line = Assert.Single(composite.ObjectContainer.UnreconciledJournalLinesList);
            // The -45.50 from Journal comes back as Amount 45.50 with IsCredit true.
            Assert.Equal((payment.Id, 45.50m, true), (line.JournalTransactionId, line.Amount, line.IsCredit));
        }
    }
}
