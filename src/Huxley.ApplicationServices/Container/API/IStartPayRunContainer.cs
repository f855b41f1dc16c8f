/*
 * Holds the single settable set of pay run parameters that a pay run container carries.
 */
using VALNEVIK.Huxley.API.DTO;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IStartPayRunContainer
    {
        IPayRunParameters PayRunParameters { get; set; }
    }
}
