/*
 * Holds activity slips and activity records as two changeable lists.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.TimeBilling;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IMultipleActivitySlipContainer : IObjectContainer
    {
        IList<IActivitySlip> ActivitySlipSummary { get; set; }
        IList<IActivity> ActivityInfoList { get; set; }
    }
}
