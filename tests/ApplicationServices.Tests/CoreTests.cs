using System;
using System.Linq;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using Xunit;

namespace ApplicationServices.Tests
{
    public class CoreTests
    {
        [Fact]
        public void ShippingMethodContainerSavesANameAndReadsItBackById()
        {
            var companyFile = TestCompanyFile.Open();
            var service = companyFile.Service<IShippingMethodContainerService>();

            var container = service.GetNewContainer();
            container.ShippingMethod.Description = "Courier";
            service.ProcessContainer(container);

            var loaded = service.GetContainerObjectById(container.ShippingMethod.Id);
            Assert.Equal("Courier", loaded.ShippingMethod.Description);
            Assert.False(loaded.ShippingMethod.IsNew);
        }
    }
}
