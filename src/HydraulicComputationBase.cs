
/*
 * Nullable area and type fields shared by hydraulic computation queries.
 */
namespace FendaVia.Influx.AreaHydraulicIndicators;

internal abstract record HydraulicComputationBase
{
    public IArea? Area { get; set; }
    public string? Type { get; set; }
}
