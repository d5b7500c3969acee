// Stand-in for GALREVAN.Framework.Hangfire and GALREVAN.Framework.Constants (the GALREVAN framework, not part of this
// module): the job response base, the job filter attribute and the system user that the module names.
namespace GALREVAN.Framework.Hangfire
{
    public class JobResponse
    {
    }

    /// <summary>
    /// Marks a job that may stand in the queue once only; nothing in this module enqueues such a job
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class DisableMultipleQueuedItemsFilterAttribute : Attribute
    {
    }
}

namespace GALREVAN.Framework.Constants
{
    public static class UserConstants
    {
        public static readonly Guid InternalSystemUserId = new Guid("00000000-0000-0000-0000-000000000001");
    }
}
