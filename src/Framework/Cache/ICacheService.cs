namespace GALREVAN.Framework.Cache
{
    /// <summary>
    /// Keyed cache of values; a null value is cached too.
    /// </summary>
    public interface ICacheService
    {
        Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory);
        Task Set<T>(string key, T value);
        void Remove(string key);
    }
}
