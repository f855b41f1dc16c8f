using VALNEVIK.Brivodex.ApplicationServices.ResetParameters.API;
using System;

namespace VALNEVIK.Brivodex.ApplicationServices.ResetParameters
{
   [Serializable]
   public class ReceiveMoneyResetParameters: IReceiveMoneyResetParameters
   {
      public int ActionId { get; set; }

      public int? AccountId { get; set; }
   }
}
