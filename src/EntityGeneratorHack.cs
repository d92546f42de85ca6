/*
 * Abstract serializable entity that exposes AreaHydraulicIndicatorsVirtualSettings as a data
 * member with a localized display name. Because it is abstract, it cannot be instantiated by
 * itself.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.AreaHydraulicIndicators;

[DataContract(Name = "EntityGeneratorHack",
    Namespace = "http://schemas.fendavia.example/influx/areahydraulicindicators/1.0.0")]
public abstract class EntityGeneratorHack : InfluxEntity
{
    [DataMember]
    [LocalizableDisplayName(typeof(HydraulicResources), nameof(AreaHydraulicIndicatorsVirtualSettings))]
    public AreaHydraulicIndicatorsVirtualSettings AreaHydraulicIndicatorsVirtualSettings { get; set; }
}
