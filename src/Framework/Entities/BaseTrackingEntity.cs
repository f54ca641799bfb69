namespace GALREVAN.Framework.Entities
{
    /// <summary>
    /// Who created and who last changed a record, and when.
    /// </summary>
    public abstract class BaseTrackingEntity
    {
        public Guid CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }

        public void CreateTracking(Guid userId)
        {
            CreatedByUserId = userId;
            CreatedOnDate = DateTime.Now;
        }

        public void UpdateTracking(Guid userId)
        {
            LastModifiedByUserId = userId;
            LastModifiedOnDate = DateTime.Now;
        }
    }
}
