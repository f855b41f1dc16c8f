using System;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// The values here are persisted in serialised form so the object graph must only contain primitive
    /// types or serialisable microcontainers. Recheck all properties if you need to change something here.
    /// </summary>
    [Serializable]
    public class RollbackFinancialYearContainer : IRollbackFinancialYearContainer
    {
        /// <summary>
        /// Both years are filled from the InvokeLoadRollbackFinancialYear result whenever a new
        /// container is set up. FinancialYearInfo must stay serialisable.
        /// </summary>
        public FinancialYearInfo CurrentYear { get; set; }
   
        public FinancialYearInfo PreviousYear { get; set; }
    }
}
