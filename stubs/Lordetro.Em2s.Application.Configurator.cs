// Stand-in for the Influx host (not the real one): the configurator options and the configuration application context.
using System.Reflection;
using FendaVia.Influx;
using FendaVia.Influx.AutoConfigurators;

namespace Lordetro.Em2s.Application.Configurator;

public class ConfigurationApplicationStartedContext(IServiceProvider application)
{
    public IServiceProvider Application => application;
}

/// <summary>Records what a module registers with the configurator.</summary>
public class ConfiguratorOptions
{
    public List<Type> Entities { get; } = new();
    public List<Type> Objects { get; } = new();
    public List<(Type Entity, Type Property)> AttachedProperties { get; } = new();
    public List<Type> AutoConfigurators { get; } = new();
    public List<Type> FormBuilders { get; } = new();
    public Dictionary<Type, string> GlobalSettings { get; } = new();

    public void RegisterObjectEntitiesFromAssembly(Assembly assembly)
        => Entities.AddRange(assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(InfluxEntity))));

    public void RegisterObject<T>() => Objects.Add(typeof(T));

    public void RegisterAttachedProperty<TEntity, T>() => AttachedProperties.Add((typeof(TEntity), typeof(T)));

    public void RegisterAutoConfigurator<T>() where T : IConfigurationVersionAutoConfigurator, new()
        => AutoConfigurators.Add(typeof(T));
}
