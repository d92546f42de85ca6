/*
 * Per-entity setting item, attached to catchments, collection systems and catchment collection
 * areas, that holds one persisted flag for using a virtual flow meter in area indicators.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.AreaHydraulicIndicators;

[DataContract(Namespace = "http://schemas.fendavia.example/influx/areahydraulicindicators/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResources), nameof(AreaHydraulicIndicatorsVirtualSettings))]
public class AreaHydraulicIndicatorsVirtualSettings : InfluxSettingItem
{
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(HydraulicResources), "UseVirtualFlowmeterForAreaIndicators")]
    public bool UseVirtualFlowMeterForAreaIndicators { get; set; }
}
