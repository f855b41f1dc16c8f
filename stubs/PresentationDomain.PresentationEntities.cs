// Stand-in for the presentation layer's domain entities (VALNEVIK.Huxley.PresentationDomain.PresentationEntities): the summaries it builds as classes.
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.PresentationDomain.PresentationEntities
{
    /// <summary>A customer a statement is emailed to, with the email's subject and body.</summary>
    public class PrintStatementsEmailSummary : IPrintStatementsEmailSummary
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public string EmailSubject { get; set; }
        public string EmailBody { get; set; }
    }
}
