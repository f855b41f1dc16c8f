

/*
 * One payment schedule row, already formatted as text: description, due date, status and amount.
 */
namespace VALNEVIK.Huxley.API.ApplicationServices.FormAppendix
{
    public interface IFormAppendixPaymentSchedule
    {
        string Description { get; set; }
        string DueDateText { get; set; }
        string Status { get; set; }
        string AmountText { get; set; }
    }
}
