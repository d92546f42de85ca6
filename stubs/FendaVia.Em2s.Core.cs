// Stand-in for the Influx host (not the real one): collection and application helpers.
namespace FendaVia.Em2s.Core.Collection
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<TResult> SelectNonNull<TSource, TResult>(this IEnumerable<TSource> source,
            Func<TSource, TResult> selector) where TResult : class
            => source.Select(selector).Where(result => result != null);
    }
}

namespace FendaVia.Em2s.Core.Common
{
    public static class ConfigurationApplicationExtensions
    {
        /// <summary>Adds a new T to the application's entity store when it holds none.</summary>
        public static void CreateSingletonEntityIfNeeded<T>(this IServiceProvider application) where T : new()
        {
            var store = application.GetService<IEntityStore>();
            if (!store.GetEntities<T>().Any())
            {
                store.Add(new T());
            }
        }
    }
}
