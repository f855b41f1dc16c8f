/*
 * Serializable reference id and reference object used when resetting receive items.
 */
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using System;

namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters
{
   [Serializable]
   public class ReceiveItemsResetParameters : IReceiveItemsResetParameters
   {
      public int ReferenceId { get; set; }

      public object ReferenceObject { get; set; }
   }
}
