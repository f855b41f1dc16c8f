/*
 * Declares the reconcile accounts service. It builds the container from a UI filter, tells whether
 * a refresh may send only the changes, and reconciles or undoes reconciliation up to a statement
 * date.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IReconcileAccountsContainerService : IObjectContainerBusinessService<IReconcileAccountsContainer>
    {
        ICompositeObject<IReconcileAccountsContainer> GetReconcileAccountsContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions, IReconcileAccountsFilter uiFilter);
        /// <summary>
        /// Takes the client's delta refresh version together with blMaxVersion, blRowCount and
        /// blAddedCount, and answers yes or no.
        /// </summary>
        bool IsDeltaRefresh(DeltaRefreshVersion uiDeltaRefreshInfo, ulong blMaxVersion, int blRowCount, int blAddedCount);
        bool Reconcile(IEnumerable<IReconcileTransactionJournalLineSummary> journalLine, DateTime? statementDate);
        bool Reconcile(IEnumerable<IReconcileTransactionJournalLineSummary> journalLine, DateTime? statementDate, out IEnumerable<IValidationResult> results, bool ignoreWarnings);
        bool ReconcileEmptyAccount(int id, DateTime? statementDate);
        bool UndoReconciliation(int id, DateTime? statementDate);
    }
}
