using VALNEVIK.Brivodex.ApplicationServices.ResetParameters.API;
using System;

namespace VALNEVIK.Brivodex.ApplicationServices.ResetParameters
{
   [Serializable]
   public class ReceiveItemsResetParameters : IReceiveItemsResetParameters
   {
      public int ReferenceId { get; set; }

      public object ReferenceObject { get; set; }
   }
}
