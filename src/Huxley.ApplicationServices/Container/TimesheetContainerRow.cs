using System;
using VALNEVIK.Huxley.API.Entities.TimeBilling;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// A row of a weekly timesheet: with an activity its days are activity slips, without one timesheet entries. Each day holds the
    /// hours entered and the id of the slip or entry they were loaded from; IsActivityNull tells whether the row was loaded without an
    /// activity, the dirty flags what the user changed.
    /// </summary>
    [Serializable]
    public class TimesheetContainerRow
    {
        public IActivity Activity { get; set; }
        public bool IsActivityNull { get; set; }
        public int? CustomerId { get; set; }
        public int? JobId { get; set; }
        public int? PayrollCategoryId { get; set; }
        public string StartStopDescription { get; set; }
        public string Notes { get; set; }
        public bool IsDirty { get; set; }

        public decimal? Day1 { get; set; }
        public decimal? Day2 { get; set; }
        public decimal? Day3 { get; set; }
        public decimal? Day4 { get; set; }
        public decimal? Day5 { get; set; }
        public decimal? Day6 { get; set; }
        public decimal? Day7 { get; set; }

        public int? Day1Id { get; set; }
        public int? Day2Id { get; set; }
        public int? Day3Id { get; set; }
        public int? Day4Id { get; set; }
        public int? Day5Id { get; set; }
        public int? Day6Id { get; set; }
        public int? Day7Id { get; set; }

        public bool IsDay1Dirty { get; set; }
        public bool IsDay2Dirty { get; set; }
        public bool IsDay3Dirty { get; set; }
        public bool IsDay4Dirty { get; set; }
        public bool IsDay5Dirty { get; set; }
        public bool IsDay6Dirty { get; set; }
        public bool IsDay7Dirty { get; set; }
    }
}
