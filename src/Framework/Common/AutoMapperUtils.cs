using System.Collections.Concurrent;
using AutoMapper;

namespace GALREVAN.Framework.Common
{
    public static class AutoMapperUtils
    {
        private static readonly ConcurrentDictionary<(Type, Type, bool), IMapper> Mappers = new();

        /// <summary>
        /// Maps the members of the same name; null gives null.
        /// </summary>
        public static TDestination AutoMap<TSource, TDestination>(this TSource source)
        {
            return source == null ? default : GetMapper<TSource, TDestination>(false).Map<TSource, TDestination>(source);
        }

        /// <summary>
        /// A mapper that keeps the target's value where the source member is null.
        /// </summary>
        public static IMapper GetIgnoreNullMapper<TSource, TDestination>()
        {
            return GetMapper<TSource, TDestination>(true);
        }

        private static IMapper GetMapper<TSource, TDestination>(bool ignoreNull)
        {
            return Mappers.GetOrAdd((typeof(TSource), typeof(TDestination), ignoreNull), _ => new MapperConfiguration(cfg =>
            {
                var map = cfg.CreateMap<TSource, TDestination>();
                if (ignoreNull)
                {
                    map.ForAllMembers(opt => opt.Condition((src, dest, srcMember) => srcMember != null));
                }
            }).CreateMapper());
        }
    }
}
