using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;

namespace GALREVAN.Framework.Cache
{
    /// <summary>
    /// Keeps each value as JSON text in the process's memory cache, so a reader gets its own copy
    /// and a change to it does not reach the cache.
    /// </summary>
    public class MemoryCacheService : ICacheService
    {
        private readonly IMemoryCache _memoryCache;

        public MemoryCacheService(IMemoryCache memoryCache)
        {
            _memoryCache = memoryCache;
        }

        public virtual async Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory)
        {
            if (_memoryCache.TryGetValue(key, out string json))
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            var value = await factory();
            await Set(key, value);
            return value;
        }

        public virtual Task Set<T>(string key, T value)
        {
            _memoryCache.Set(key, JsonConvert.SerializeObject(value));
            return Task.CompletedTask;
        }

        public virtual void Remove(string key)
        {
            _memoryCache.Remove(key);
        }
    }
}
