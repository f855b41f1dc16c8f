/*
 * Declares a generic service over recurring schedule containers, whose type parameters fix the
 * transaction, template and action types. The sale invoice, order and quote template services each
 * close it with their own types.
 */
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IRecurringTransactionScheduleTemplateContainerService<TIContainer, TIEntityToTemplate, TITemplate, TICreateAction, TIPromptUserToCreateAction> : IObjectContainerBusinessService<TIContainer>
        where TIContainer : class, IRecurringTransactionScheduleContainer<TIEntityToTemplate, TITemplate, TICreateAction, TIPromptUserToCreateAction>
        where TIEntityToTemplate : class, IAggregateRoot
        where TITemplate : class, IAggregateRoot
        where TICreateAction : class, ICreateFromTemplateAction
        where TIPromptUserToCreateAction : class, ICreateFromTemplateAction
    {
    }
}
