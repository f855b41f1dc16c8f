using System;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

// The client's part: open a company file, create a service by its contract, save and read back shipping methods.
if (args.Length == 0)
{
    Console.WriteLine("usage: dotnet run --project examples/Host -- <shipping method name> [...]");
    Console.WriteLine("Saves each name as a shipping method and prints its id and name as read back.");
    return 1;
}

var companyFile = new CompanyFile(ProductCode.Accounting, ComplianceRegion.Australia);
var service = companyFile.Application.CreateService<IShippingMethodContainerService>(companyFile);
foreach (var name in args)
{
    var container = service.GetNewContainer();
    container.ShippingMethod.Description = name;
    service.ProcessContainer(container);
    var saved = service.GetContainerObjectById(container.ShippingMethod.Id).ShippingMethod;
    Console.WriteLine($"{saved.Id}\t{saved.Description}");
}
return 0;
