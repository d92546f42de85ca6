/*
 * Persisted module setting whose scheduler configuration controls whether the hydraulic series
 * task runs and how often. By default the scheduler is enabled with a one-hour period.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.AreaHydraulicIndicators;

[DataContract(Namespace = "http://schemas.fendavia.example/influx/areahydraulicindicators/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResources), nameof(AreaHydraulicIndicatorsSetting))]
public class AreaHydraulicIndicatorsSetting : InfluxSettingsEntity
{
    public AreaHydraulicIndicatorsSetting()
    {
        InfluxScheduler = new InfluxSchedulerConfiguration
            {
                Enable = true,
                Period = new PeriodSpan(1, PeriodSpanUnit.Hours)
            };
    }

    /// <summary>
    /// Required and persisted. ScheduleTasks treats a null value, or Enable set to false, as
    /// disabled.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(HydraulicResources), nameof(InfluxScheduler))]
    [Required]
    public InfluxSchedulerConfiguration InfluxScheduler { get; set; }
}
