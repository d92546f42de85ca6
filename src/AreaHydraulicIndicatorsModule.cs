/*
 * Wires the area hydraulic indicators feature into the host at three stages. At runtime
 * initialization it registers the module's entities, the hydraulic attached property on three area
 * entity types, the virtual settings as a global setting, the configuration form builder and
 * AreaAutoConfigurator. When the configuration application is ready, it attaches the virtual
 * settings to the same three types and makes sure the single AreaHydraulicIndicatorsSetting
 * exists. At execution start it schedules the hydraulic series task based on that setting.
 */
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;
using FendaVia.Em2s.Core.Common;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Configuration.Forms;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Module;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Configuration.Abstractions;
using Lordetro.Em2s.Application.Configurator;

namespace FendaVia.Influx.AreaHydraulicIndicators;

[ModuleDependency(typeof(InfluxCoreModule))]
[ExcludeFromCodeCoverage]
public class AreaHydraulicIndicatorsModule
    : InfluxModule
{
    public override void Starting(IExecutionApplicationModuleStartingContext context)
    {
        base.Starting(context);
        ScheduleTasks(context);
    }

    protected override void OnConfigurationApplicationReady(ConfigurationApplicationStartedContext context)
    {
        base.OnConfigurationApplicationReady(context);
        context.Application.GetService<IConfigurationComposer>()
            .RegisterAttachedSettings(
                new List<AttachedSettingRegistration>
                {
                    new(HydraulicResources.AreaHydraulicIndicatorsVirtualSettings,
                        typeof(Catchment), typeof(AreaHydraulicIndicatorsVirtualSettings)),
                    new(HydraulicResources.AreaHydraulicIndicatorsVirtualSettings,
                        typeof(CollectionSystemBase), typeof(AreaHydraulicIndicatorsVirtualSettings)),
                    new(HydraulicResources.AreaHydraulicIndicatorsVirtualSettings,
                        typeof(CatchmentCollectionArea), typeof(AreaHydraulicIndicatorsVirtualSettings))
                });

        // The setting entity is created only if it is absent. ScheduleTasks later reads it with
        // SingleOrDefault.
        context.Application.CreateSingletonEntityIfNeeded<AreaHydraulicIndicatorsSetting>();
    }

    protected override void OnInitialize(RuntimeInitializationContext context)
    {
        base.OnInitialize(context);
        context.Features.Configurator(options =>
        {
            options.RegisterObjectEntitiesFromAssembly(GetType().Assembly);
            options.RegisterObject<HydraulicAttachedProperty>();
            options.RegisterObject<HydraulicSeriesTask>();

            // These three types match the ones AreaAutoConfigurator reads the hydraulic attached
            // property from, and the ones given virtual settings above.
            options.RegisterAttachedProperty<CollectionSystemBase, HydraulicAttachedProperty>();
            options.RegisterAttachedProperty<Catchment, HydraulicAttachedProperty>();
            options.RegisterAttachedProperty<CatchmentCollectionArea, HydraulicAttachedProperty>();

            ModuleRegistrationMediator.RegisterGlobalSetting<AreaHydraulicIndicatorsVirtualSettings>(
                HydraulicResources.AreaHydraulicIndicatorsVirtualSettings, options);

            options.RegisterConfiguratorFormMetadataBuilder<HydraulicConfigurationFormBuilder>();
            options.RegisterAutoConfigurator<AreaAutoConfigurator>();
        });
    }

    private void ScheduleTasks(IExecutionApplicationModuleStartingContext context)
    {
        var tracker = context.GetService<ITimeSeriesTrackerManager>();
        var taskRegistrationService = context.GetService<ITaskRegistrationService>();
        // SingleOrDefault throws if more than one setting entity exists. If there is none, no task
        // is scheduled.
        var setting = context.EntityStore.GetEntities<AreaHydraulicIndicatorsSetting>().SingleOrDefault();

        if (setting == null)
        {
            return;
        }

        // A null scheduler configuration counts as disabled, so the task is registered only when
        // Enable is true.
        if (setting.InfluxScheduler?.Enable ?? false)
        {
            // The task is built for the default forecast taken from the GUI settings.
            var forecast = context.EntityStore.GetSingleton<GuiSettings>().DefaultForecast;
            var task = new HydraulicSeriesTask(forecast);
            // The task uses the setting's scheduler configuration, with concurrent runs disallowed
            // and user scheduling allowed.
            var taskConfig = new TaskConfiguration(setting.InfluxScheduler)
            {
                AllowConcurrentExecution = false, IsUserSchedulable = true, DisplayTraceOfStartAndEnd = false
            };
            task.RegisterToTracker(tracker, context.EntityStore);
            taskRegistrationService.RegisterTask(HydraulicResources.HydraulicFlowSeriesTask, task, taskConfig);
        }
    }
}
