/*
 * Closes the generic schedule container over the transfer money event, template and action
 * interfaces without adding members, which gives the transfer money service a concrete class that
 * implements ITransferMoneyTemplateContainer.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using System;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class TransferMoneyTemplateContainer :
        RecurringTransactionScheduleContainer<ITransferMoneyEvent, ITransferMoneyEventTemplate, ICreateTransferMoneyFromTemplateAction, IPromptUserToCreateTransferMoneyFromTemplateAction>, API.ITransferMoneyTemplateContainer
    {
    }
}
