// Stand-in for the Influx host (not the real one): plays the Influx application for the example and the tests.
// It holds the entity store and the services, loads a module, runs its form builders and auto-configurators,
// starts the execution and runs the registered tasks once, as a scheduler tick does.
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.AutoConfigurators;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Module;
using Lordetro.Em2s.Application.Configuration.Abstractions;
using Lordetro.Em2s.Application.Configurator;
using Lordetro.Em2s.Configuration.Services;

namespace FendaVia.Influx.Host;

public class InfluxApplication : IExecutionApplicationModuleStartingContext, IAutoConfigurationVersionContext
{
    private readonly Dictionary<Type, object> services = new();
    private InfluxModule module;

    public InfluxApplication(TimeSpan defaultForecast)
    {
        EntityStore = new EntityStore(this);
        EntityStore.Add(new GuiSettings { DefaultForecast = defaultForecast });
        services[typeof(IEntityStore)] = EntityStore;
        services[typeof(ITimeSeriesTrackerManager)] = new TimeSeriesTrackerManager();
        services[typeof(ITaskRegistrationService)] = Tasks;
        services[typeof(IInfluxSettingsService)] = Settings;
        services[typeof(IConfigurationComposer)] = Composer;
        services[typeof(IFormMetadataService)] = Forms;
    }

    public IEntityStore EntityStore { get; }
    public ConfiguratorOptions Options { get; } = new();
    public TaskRegistrationService Tasks { get; } = new();
    public InfluxSettingsService Settings { get; } = new();
    public ConfigurationComposer Composer { get; } = new();
    public FormMetadataService Forms { get; } = new();
    public ComputeDispatcherFactory Dispatchers { get; } = new();
    public TaskProgress Progress { get; } = new();

    public Dictionary<StandardQuantities, StandardQuantity> Quantities { get; } = new()
    {
        [StandardQuantities.Volume] = new StandardQuantity("Volume"),
        [StandardQuantities.FlowRate] = new StandardQuantity("FlowRate")
    };

    public IEnumerable<object> Entities => EntityStore.GetEntities<object>();

    public object GetService(Type serviceType) => services.GetValueOrDefault(serviceType);

    /// <summary>Initializes the module, creates its global settings, then starts the configuration application.</summary>
    public void Load(InfluxModule influxModule)
    {
        module = influxModule;
        module.Initialize(new RuntimeInitializationContext(Options));
        foreach (var settingType in Options.GlobalSettings.Keys)
        {
            Settings.Global[settingType] = (InfluxSettingItem)Activator.CreateInstance(settingType);
        }

        StartConfiguration();
    }

    public void StartConfiguration() => module.ConfigurationApplicationReady(new ConfigurationApplicationStartedContext(this));

    /// <summary>Attaches a property or a setting to an entity; refused unless the module registered that pair.</summary>
    public void Attach(InfluxEntity entity, object value)
    {
        var registered = value is InfluxSettingItem
            ? Composer.Registrations.Any(r => r.SettingType == value.GetType() && r.EntityType.IsInstanceOfType(entity))
            : Options.AttachedProperties.Any(p => p.Property == value.GetType() && p.Entity.IsInstanceOfType(entity));
        if (!registered)
        {
            throw new InvalidOperationException($"{value.GetType().Name} is not registered for {entity.GetType().Name}.");
        }

        entity.Attached[value.GetType()] = value;
    }

    /// <summary>Runs the registered form builders, then the auto-configurators.</summary>
    public void Configure()
    {
        foreach (var builder in Options.FormBuilders)
        {
            ((IFormMetadataBuilder)Activator.CreateInstance(builder)).Configure(Forms);
        }

        foreach (var configurator in Options.AutoConfigurators)
        {
            ((IConfigurationVersionAutoConfigurator)Activator.CreateInstance(configurator)).Configure(this);
        }
    }

    public void Start() => module.Starting(this);

    /// <summary>A scheduler tick: runs each registered task once.</summary>
    public void Tick(CancellationToken cancellationToken = default)
    {
        foreach (var task in Tasks.Tasks)
        {
            task.Task.Execute(new TaskExecutionContext(cancellationToken, this, Dispatchers, Progress));
        }
    }

    public StandardQuantity GetQuantity(StandardQuantities quantity) => Quantities.GetValueOrDefault(quantity);

    public ScalarTimeSeries GetOrCreateAttachedSeries(InfluxEntity entity, string tag, string displayName)
    {
        var series = entity.GetAttachedScalarTimeSeries(tag);
        if (series == null)
        {
            entity.AttachSeries(tag, series = new ScalarTimeSeries(displayName));
        }

        return series;
    }
}
