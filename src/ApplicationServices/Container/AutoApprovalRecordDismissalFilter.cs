/*
 * Builds pairs of bank feed transaction and business event from auto-match journal lines and from
 * allocatable receive or spend money events, sends them to the bank feeds service, and removes
 * from both inputs each item whose pair was sent but not returned. ApplyFilterForAutoApproval
 * drives the flow: it calls BuildFilterCandidates, then re-derives each item's key with the same
 * ResolveBusinessEventId and IsAllocatableAutoApprovalRecordCandidate rules so keys line up with
 * the candidates. Items that never became candidates are kept as they are. With no candidates the
 * service is not called and both inputs pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Drops auto-approval record candidates for <see cref="IBankFeedRecordSuggestionDismissalPair"/> values that
    /// <see cref="IBankFeedsService.FilterRecordDismissals"/> does not return.
    /// </summary>
    internal static class AutoApprovalRecordDismissalFilter
    {
        internal static IList<IBankFeedRecordSuggestionDismissalPair> BuildFilterCandidates(
            IEnumerable<IMatchBankTransactionsWithJournalLines> autoMatchLines,
            IEnumerable<IBankFeedMatchJournalLine> journalLines,
            IEnumerable<IMatchBankTransactionWithAllocatableBusinessEvent> allocatableEvents)
        {
            var candidates = new List<IBankFeedRecordSuggestionDismissalPair>();
            // GroupBy then First keeps the first journal line for a repeated JournalLineId, so
            // ToDictionary cannot throw on duplicate keys.
            var journalById = (journalLines ?? Enumerable.Empty<IBankFeedMatchJournalLine>())
                .GroupBy(j => j.JournalLineId)
                .ToDictionary(g => g.Key, g => g.First());

            foreach (var line in autoMatchLines ?? Enumerable.Empty<IMatchBankTransactionsWithJournalLines>())
            {
                // Lines whose business event cannot be resolved never become candidates and so are
                // never filtered out later.
                var resolved = ResolveBusinessEventId(line, journalById);
                if (resolved.HasValue)
                {
                    candidates.Add(new BankFeedRecordSuggestionDismissalPair
                    {
                        BankFeedTransactionId = line.BankFeedTransactionId,
                        BusinessEventId = resolved.Value
                    });
                }
            }

            foreach (var allocatable in allocatableEvents ?? Enumerable.Empty<IMatchBankTransactionWithAllocatableBusinessEvent>())
            {
                // Only receive or spend money events with a positive amount left to allocate are
                // sent for filtering.
                if (!IsAllocatableAutoApprovalRecordCandidate(allocatable))
                {
                    continue;
                }

                candidates.Add(new BankFeedRecordSuggestionDismissalPair
                {
                    BankFeedTransactionId = allocatable.BankFeedTransactionId,
                    BusinessEventId = allocatable.BusinessEventId
                });
            }

            // Pairs are not de-duplicated, so the same pair can be sent more than once if two
            // inputs resolve to it.
            return candidates;
        }

        /// <summary>
        /// On return, autoMatchLines is replaced by a materialised filtered list when candidates
        /// exist, and filteredAllocatableEvents is assigned on every path.
        /// </summary>
        internal static void ApplyFilterForAutoApproval(
            IBankFeedsService bankFeedsService,
            ref IEnumerable<IMatchBankTransactionsWithJournalLines> autoMatchLines,
            IEnumerable<IMatchBankTransactionWithAllocatableBusinessEvent> allocatableEvents,
            IEnumerable<IBankFeedMatchJournalLine> journalLines,
            out IEnumerable<IMatchBankTransactionWithAllocatableBusinessEvent> filteredAllocatableEvents)
        {
            // Built the same way as in BuildFilterCandidates so each line resolves to the same
            // business event id as its candidate did.
            var journalById = (journalLines ?? Enumerable.Empty<IBankFeedMatchJournalLine>())
                .GroupBy(j => j.JournalLineId)
                .ToDictionary(g => g.Key, g => g.First());
            var candidates = BuildFilterCandidates(autoMatchLines, journalLines, allocatableEvents);
            if (candidates.Count == 0)
            {
                // autoMatchLines is left as the caller passed it, including null.
                filteredAllocatableEvents = allocatableEvents;
                return;
            }

            // Materialised once so the service result is enumerated a single time.
            var allowed = bankFeedsService.FilterRecordDismissals(candidates).ToList();
            // Tuple compares by value, so set lookups match pairs by their two ids rather than by
            // reference.
            var candidateKeys = new HashSet<Tuple<int, int>>(
                candidates.Select(c => Tuple.Create(c.BankFeedTransactionId, c.BusinessEventId)));
            var allowedKeys = new HashSet<Tuple<int, int>>(
                allowed.Select(s => Tuple.Create(s.BankFeedTransactionId, s.BusinessEventId)));

            autoMatchLines = (autoMatchLines ?? Enumerable.Empty<IMatchBankTransactionsWithJournalLines>())
                .Where(line =>
                {
                    var resolved = ResolveBusinessEventId(line, journalById);
                    if (!resolved.HasValue)
                    {
                        // A line with no resolvable event was never a candidate, so it is kept.
                        return true;
                    }

                    var key = Tuple.Create(line.BankFeedTransactionId, resolved.Value);
                    // Example: candidate (10, 55) returned by the service is kept; (10, 55) sent
                    // but not returned is dropped; (10, 56), never sent, is kept.
                    return !candidateKeys.Contains(key) || allowedKeys.Contains(key);
                })
                .ToList();

            filteredAllocatableEvents = (allocatableEvents ?? Enumerable.Empty<IMatchBankTransactionWithAllocatableBusinessEvent>())
                .Where(allocatable =>
                {
                    if (!IsAllocatableAutoApprovalRecordCandidate(allocatable))
                    {
                        // Events outside the candidate rule were never sent, so they are kept.
                        return true;
                    }

                    var key = Tuple.Create(allocatable.BankFeedTransactionId, allocatable.BusinessEventId);
                    return !candidateKeys.Contains(key) || allowedKeys.Contains(key);
                })
                .ToList();
        }

        private static bool IsAllocatableAutoApprovalRecordCandidate(IMatchBankTransactionWithAllocatableBusinessEvent allocatable)
        {
            // A zero amount is excluded, as are event types other than these two.
            return (allocatable.EventType == BusinessEventOfType.ReceiveMoney ||
                    allocatable.EventType == BusinessEventOfType.SpendMoney) &&
                   allocatable.AmountToAllocate > 0m;
        }

        /// <summary>
        /// Prefers the line's own business event id and falls back to its journal line's; zero or
        /// negative ids count as missing. Example: line id 0 with journal line id 42 yields 42;
        /// both missing yields null.
        /// </summary>
        private static int? ResolveBusinessEventId(
            IMatchBankTransactionsWithJournalLines line,
            IDictionary<int, IBankFeedMatchJournalLine> journalById)
        {
            if (line.BusinessEventId.HasValue && line.BusinessEventId.Value > 0)
            {
                return line.BusinessEventId.Value;
            }

            IBankFeedMatchJournalLine jl;
            if (journalById.TryGetValue(line.JournalLineId, out jl) &&
                jl.BusinessEventId.HasValue && jl.BusinessEventId.Value > 0)
            {
                return jl.BusinessEventId.Value;
            }

            return null;
        }
    }
}
