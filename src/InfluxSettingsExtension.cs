/*
 * Reads the virtual flow meter flag for an entity through the default settings hierarchy, and
 * returns false when no setting is found.
 */
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.AreaHydraulicIndicators;

internal static class InfluxSettingsExtension
{
    internal static bool UseVirtualFlowmeterForAreaIndicatorsInSettings(this IInfluxSettingsService influxSettingsService, InfluxEntity instance)
    {
        return influxSettingsService.GetSettingUsingDefaultHierarchy<AreaHydraulicIndicatorsVirtualSettings>(instance)?.UseVirtualFlowMeterForAreaIndicators ?? false;
    }
}
