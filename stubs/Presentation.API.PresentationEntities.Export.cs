// Stand-in for the presentation layer's export views (VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export): the fields of
// each kind of data as its export file lays them out, each labelled with the import/export attribute of its field.
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export
{
    public interface IAccountDetails : IEntity
    {
    }

    public interface IAccountBudgetDetails : IEntity
    {
        bool IsHeader { get; set; }
    }

    public interface IActivityDetail : IEntity
    {
    }

    public interface IActivitySlipDetail : IEntity
    {
    }
}
