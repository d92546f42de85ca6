/*
 * Checks what loading and starting the module registers with the host: entity, object, attached
 * property, global setting, form builder and auto configurator types, then the setting entity
 * created by StartConfiguration and the task scheduled by Start. The second test shows that
 * turning off the scheduler flag on the setting before Start leaves the task list empty.
 */
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.AreaHydraulicIndicators;
using FendaVia.Influx.Entities;

namespace AreaHydraulicIndicators.Tests;

public class ModuleStartTests
{
    [Fact]
    public void Start_registers_the_module_with_the_host_and_schedules_its_task()
    {
        var site = new Site();
        site.Meter();
        var options = site.Host.Options;

        Assert.Contains(typeof(AreaHydraulicIndicatorsSetting), options.Entities);
        Assert.Equal([typeof(HydraulicAttachedProperty), typeof(HydraulicSeriesTask)], options.Objects);
        // The hydraulic property may be attached only to these entity types, which is why
        // attaching it to a FlowMeter below throws.
        Assert.Equal([typeof(CollectionSystemBase), typeof(Catchment), typeof(CatchmentCollectionArea)],
            options.AttachedProperties.Where(p => p.Property == typeof(HydraulicAttachedProperty)).Select(p => p.Entity));
        Assert.Contains(typeof(AreaHydraulicIndicatorsVirtualSettings), options.GlobalSettings.Keys);
        Assert.Equal([typeof(HydraulicConfigurationFormBuilder)], options.FormBuilders);
        Assert.Equal([typeof(AreaAutoConfigurator)], options.AutoConfigurators);
        // The composer registrations for the virtual setting are compared in order, and here
        // Catchment comes first, unlike the attached property list above.
        Assert.Equal([typeof(Catchment), typeof(CollectionSystemBase), typeof(CatchmentCollectionArea)],
            site.Host.Composer.Registrations.Where(r => r.SettingType == typeof(AreaHydraulicIndicatorsVirtualSettings)).Select(r => r.EntityType));
        Assert.Throws<InvalidOperationException>(() => site.Host.Attach(new FlowMeter(), new HydraulicAttachedProperty()));

        // StartConfiguration must create exactly one setting entity, with its scheduler enabled by
        // default.
        site.Host.StartConfiguration();
        var setting = Assert.Single(site.Host.EntityStore.GetEntities<AreaHydraulicIndicatorsSetting>());
        Assert.True(setting.InfluxScheduler.Enable);

        site.Start();
        // Exactly one task is scheduled: it runs hourly and never overlaps itself.
        var task = Assert.Single(site.Host.Tasks.Tasks);
        Assert.Equal(HydraulicResources.HydraulicFlowSeriesTask, task.Name);
        Assert.IsType<HydraulicSeriesTask>(task.Task);
        Assert.Equal(new PeriodSpan(1, PeriodSpanUnit.Hours), task.Configuration.Scheduler.Period);
        Assert.False(task.Configuration.AllowConcurrentExecution);
    }

    [Fact]
    public void Start_with_the_scheduler_disabled_registers_no_task()
    {
        var site = new Site();
        // Changing the singleton before Start is enough, because Start reads this flag when it
        // decides whether to schedule the task.
        site.Host.EntityStore.GetSingleton<AreaHydraulicIndicatorsSetting>().InfluxScheduler.Enable = false;

        site.Start();

        Assert.Empty(site.Host.Tasks.Tasks);
    }
}
