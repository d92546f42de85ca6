// Stand-in for the Influx host (not the real one): the module base the host loads.
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Configurator;

namespace FendaVia.Influx.Module;

public abstract class InfluxModule
{
    public void Initialize(RuntimeInitializationContext context) => OnInitialize(context);

    public void ConfigurationApplicationReady(ConfigurationApplicationStartedContext context)
        => OnConfigurationApplicationReady(context);

    public virtual void Starting(IExecutionApplicationModuleStartingContext context) { }

    protected virtual void OnInitialize(RuntimeInitializationContext context) { }

    protected virtual void OnConfigurationApplicationReady(ConfigurationApplicationStartedContext context) { }
}

public class InfluxCoreModule : InfluxModule { }
