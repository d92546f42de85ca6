// Stand-in for the Influx host (not the real one): validation, display names, services and the entity store.
using System.Runtime.CompilerServices;

namespace FendaVia.Em2s;

public static class ValidationHelper
{
    public static void IsNotNull<T>(this T value, [CallerArgumentExpression(nameof(value))] string name = null)
    {
        if (value is null)
        {
            throw new ArgumentNullException(name);
        }
    }

    public static void IsNotNullOrWhiteSpace(this string value, [CallerArgumentExpression(nameof(value))] string name = null)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException("Value cannot be null or white space.", name);
        }
    }
}

[AttributeUsage(AttributeTargets.All)]
public class LocalizableDisplayNameAttribute(Type resourceType, string resourceName) : Attribute
{
    public Type ResourceType => resourceType;
    public string ResourceName => resourceName;
}

public static class ServiceProviderExtensions
{
    public static T GetService<T>(this IServiceProvider provider) => (T)provider.GetService(typeof(T));
}

public interface ITimeService { }

public interface IEntityStore : IServiceProvider
{
    IEnumerable<T> GetEntities<T>();
    T GetSingleton<T>();
    void Add(object entity);
}

public class EntityStore(IServiceProvider services) : IEntityStore
{
    private readonly List<object> entities = new();

    public IEnumerable<T> GetEntities<T>() => entities.OfType<T>();
    public T GetSingleton<T>() => GetEntities<T>().Single();
    public void Add(object entity) => entities.Add(entity);
    public object GetService(Type serviceType) => services.GetService(serviceType);
}
