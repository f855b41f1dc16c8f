using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services.API.Events;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>Saving a receive money that was recorded from a recurring template back to the template, when the user asked for it.</summary>
    public partial class ReceiveMoneyContainerService
    {
        private void UpdateRecurringTemplate(IDataContext session, IReceiveMoneyContainer container)
        {
            var sourceTemplateId = ((ISAPICashReceiptEvent)container.CashReceiptEvent).SourceTemplateId;
            if (sourceTemplateId == null || !container.UpdateTemplateOnSave)
            {
                return;
            }

            var templateService = GetCashReceiptEventTemplateService();
            var template = templateService.GetItemById(sourceTemplateId.Value);
            templateService.CopyEventToTemplate(container.CashReceiptEvent, template);
            templateService.UpdateItem(session, template);
        }
    }
}
