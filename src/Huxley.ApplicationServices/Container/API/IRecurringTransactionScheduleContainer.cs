using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A recurring transaction's schedule with its typed template, the transaction it is made from and its create or prompt action.</summary>
    public interface IRecurringTransactionScheduleContainer<TIEntityToTemplate, TITemplate, TICreateAction, TIPromptUserToCreateAction> : IRecurringTransactionScheduleContainerBase
        where TIEntityToTemplate : class, IAggregateRoot
        where TITemplate : class, IAggregateRoot
        where TICreateAction : class, ICreateFromTemplateAction
        where TIPromptUserToCreateAction : class, ICreateFromTemplateAction
    {
        new TITemplate Template { get; set; }
        TIEntityToTemplate Entity { get; set; }
        TICreateAction CreateAction { get; set; }
        TIPromptUserToCreateAction PromptUserToCreateAction { get; set; }
    }
}
