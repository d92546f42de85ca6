// Stand-in for the Influx host (not the real one): the module's initialization context.
using Lordetro.Em2s.Application.Configurator;

namespace FendaVia.Em2s.Runtime;

public class RuntimeInitializationContext(ConfiguratorOptions options)
{
    public RuntimeFeatures Features { get; } = new(options);
}

public class RuntimeFeatures(ConfiguratorOptions options)
{
    public void Configurator(Action<ConfiguratorOptions> configure) => configure(options);
}
