/*
 * Serializable action id and optional account id used when resetting receive money.
 */
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using System;

namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters
{
   [Serializable]
   public class ReceiveMoneyResetParameters: IReceiveMoneyResetParameters
   {
      public int ActionId { get; set; }

      public int? AccountId { get; set; }
   }
}
