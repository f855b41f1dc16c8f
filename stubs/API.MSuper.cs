// Stand-in for the product's API model (VALNEVIK.Huxley.API.MSuper).
using System;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.MSuper
{
    public interface IPayDirectRegistrationStatus
    {
        PayDirectRegistrationStatus PayDirectRegistrationStatus { get; }
    }

    /// <summary>A batch of superannuation payments sent through the online super service.</summary>
    public interface ISuperBatchPayment
    {
        Guid BatchPaymentId { get; set; }
        string BatchPaymentStatus { get; set; }
        int? PaySuperRecordId { get; set; }
    }

    public interface IGetBatchValidationContainer
    {
    }

    public enum LiveSuperServiceRegisterStatus
    {
        NotRegistered,
        Registered
    }

    public enum LiveSuperServiceAvailabilityStatus
    {
    }

    public interface ILiveServiceRegisterStatus
    {
        LiveSuperServiceRegisterStatus LiveSuperServiceRegisterStatus { get; }
    }

    public interface ISuperServiceAvailabilityStatus
    {
        LiveSuperServiceAvailabilityStatus LiveSuperServiceAvailabilityStatus { get; }
    }

    /// <summary>How syncing an employee's registration with the online super service went; skipped when the company is not registered.</summary>
    public class EmployeePaySuperSyncResult
    {
        public bool IsSkipped { get; private set; }

        public static EmployeePaySuperSyncResult Skipped()
        {
            return new EmployeePaySuperSyncResult { IsSkipped = true };
        }
    }
}
