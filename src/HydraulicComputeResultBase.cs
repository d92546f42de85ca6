/*
 * Holds computed samples with their Start and End window, which the saver filters by and the
 * volume computers integrate over.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.AreaHydraulicIndicators;

abstract record HydraulicComputeResultBase : HydraulicComputationBase
{
    public IEnumerable<DataSample<double>> Samples { get; init; }
    public DateTime Start { get; init; }
    public DateTime End { get; init; }
}
