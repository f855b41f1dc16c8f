using System;
using VALNEVIK.Brivodex.API.Core;

namespace VALNEVIK.Brivodex.ApplicationServices.Popeye
{
   public class PopeyeConfigurationSettings : IPopeyeConfigurationSettings
   {
      public string BaseUrl { get; set; }

      public string ApiKey { get; set; }

      public TimeSpan RequestTimeout { get; set; }
   }
}
