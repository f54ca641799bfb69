namespace GALREVAN.Framework.Business
{
    /// <summary>
    /// The user on whose behalf a service call runs.
    /// </summary>
    public class RequestUser
    {
        public Guid UserId { get; set; }
    }
}
