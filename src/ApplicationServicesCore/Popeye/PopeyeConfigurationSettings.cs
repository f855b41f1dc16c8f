/*
 * Carries the base URL, API key and request timeout that PopeyeService reads when it builds
 * clients and request URLs.
 */
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Popeye
{
   public class PopeyeConfigurationSettings : IPopeyeConfigurationSettings
   {
      public string BaseUrl { get; set; }

      public string ApiKey { get; set; }

      public TimeSpan RequestTimeout { get; set; }
   }
}
