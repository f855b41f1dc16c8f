using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services.API.Events;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>Saving a spend money that was recorded from a recurring template back to the template, when the user asked for it.</summary>
    public partial class SpendMoneyContainerService
    {
        private void UpdateRecurringTemplate(IDataContext session, ISpendMoneyContainer container)
        {
            var sourceTemplateId = ((ISAPICashPaymentEvent)container.CashPaymentEvent).SourceTemplateId;
            if (sourceTemplateId == null || !container.UpdateTemplateOnSave)
            {
                return;
            }

            var templateService = GetCashPaymentEventTemplateService();
            var template = templateService.GetItemById(session, sourceTemplateId.Value);
            templateService.CopyEventToTemplate(container.CashPaymentEvent, template);
            templateService.UpdateItem(session, template);
        }
    }
}
