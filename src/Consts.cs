/*
 * Holds a single string constant, the namespace URI for data contracts.
 */
namespace FendaVia.Influx.AreaHydraulicIndicators;

internal static class Consts
{
    public const string DataContractNamespace
        = "http://schemas.vendor.example/influx/areahydraulicindicators/1.0.0";
}
