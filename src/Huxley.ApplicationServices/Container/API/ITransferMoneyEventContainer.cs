/*
 * Container for a transfer money event being edited or used in template edit mode, with an action
 * id. Custom numbering, the next event id and financial editability are read-only.
 */
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ITransferMoneyEventContainer : IObjectContainer
    {
        ITransferMoneyEvent TransferMoneyEvent { get; set; }
        bool IsInEditTemplateMode { get; set; }
        bool UseCustomNumber { get; }
        string CustomNumber { get; }
        string NextEventId { get; }
        bool IsFinanciallyEditable { get; }
        int ActionId { get; set; }
    }
}
