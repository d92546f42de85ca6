/*
 * Result record for model computations that pairs observed samples with a set of forecast sample
 * series; the saver stores both and the volume model computer reads the forecasts.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Influx.AreaHydraulicIndicators;

record HydraulicForecastComputeResult : HydraulicComputeResultBase
{
    /// <summary>
    /// Both collections default to empty rather than null, so consumers can enumerate them whatever
    /// overload was used.
    /// </summary>
    public HydraulicForecastComputeResult(IArea area, string type, DateTime start, DateTime end)
    {
        Area = area;
        End = end;
        ForecastDataSamples = Enumerable.Empty<ForecastDataSamples<double>>();
        Samples = Enumerable.Empty<DataSample<double>>();
        Start = start;
        Type = type;
    }

    /// <summary>
    /// Leaves ForecastDataSamples empty, so saving it writes only observed samples.
    /// </summary>
    public HydraulicForecastComputeResult(IArea area, string type, DateTime start, DateTime end, IEnumerable<DataSample<double>> samples)
        : this(area, type, start, end)
    {
        Samples = samples;
    }

    public HydraulicForecastComputeResult(IArea area, string type, DateTime start, DateTime end, IEnumerable<DataSample<double>> samples, IEnumerable<ForecastDataSamples<double>> forecastDataSamples)
        : this(area, type, start, end)
    {
        Samples = samples;
        ForecastDataSamples = forecastDataSamples;
    }

    public IEnumerable<ForecastDataSamples<double>> ForecastDataSamples { get; init; }
}
