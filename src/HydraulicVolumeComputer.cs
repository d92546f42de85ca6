/*
 * Turns a flow result into volumes by integrating its samples over Start to End with the base
 * class helper. It returns them as an observed result labelled with the requested type, keeping
 * the same area and window.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.AreaHydraulicIndicators.Compute;

namespace FendaVia.Influx.AreaHydraulicIndicators;

class HydraulicVolumeComputer : HydraulicVolumeComputerBase
{
    public async Task<HydraulicObservedComputeResult> ComputeAsync(HydraulicComputeResultBase result, string resultType, CancellationToken cancellationToken)
    {
        result.IsNotNull();
        resultType.IsNotNullOrWhiteSpace();

        var computedSamples = ComputeResult(result);

        return new HydraulicObservedComputeResult(result.Area, resultType, result.Start, result.End, computedSamples);
    }

    private IEnumerable<DataSample<double>> ComputeResult(HydraulicComputeResultBase result)
    {
        // Passes a one-hour step to the base class integration over the result's window.
        return IntegrateDataSamples(result.Start, result.End, TimeSpan.FromHours(1), result.Samples);
    }
}
