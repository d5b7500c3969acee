/*
 * Gives entities nullable creation and last-modification stamps, each made of a UTC time and an
 * actor id.
 */
using System;

namespace GALREVAN.RoyaltyFundsMng.Entities
{
    public abstract class BaseTrackingEntity
    {
        public DateTime? CreatedOnDate { get; set; }
        public Guid? CreatedByUserId { get; set; }
        public DateTime? LastModifiedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }

        /// <summary>
        /// Sets only the creation pair, so the modification fields stay null on a new entity unless
        /// UpdateTracking is also called.
        /// </summary>
        public void CreateTracking(Guid actorId)
        {
            CreatedOnDate = DateTime.UtcNow;
            CreatedByUserId = actorId;
        }

        public void UpdateTracking(Guid actorId)
        {
            LastModifiedOnDate = DateTime.UtcNow;
            LastModifiedByUserId = actorId;
        }
    }
}
