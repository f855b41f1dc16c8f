using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICompanySendEmailProfileContainerService : IService
    {
        IEnumerable<ICompanySendEmailProfile> GetCompanySendEmailProfiles();
    }
}
