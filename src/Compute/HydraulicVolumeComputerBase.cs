/*
 * Base for volume computers: rates a sample's status from nearby samples and passes stepped
 * integration to a shared helper.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.AreaHydraulicIndicators.Compute;

internal abstract class HydraulicVolumeComputerBase
{
    protected DataSampleStatus GetStatusForSample(DataSample<double> sample,
        IEnumerable<DataSample<double>> samples)
    {
        // Keeps every sample earlier than one hour after this one, earlier hours included; a 10:00
        // sample keeps anything before 11:00.
        IEnumerable<DataSample<double>> seriesData =
            samples.Where(s => s.Time < sample.Time.AddHours(1d));

        // With no matching samples the status stays Estimated; otherwise the lowest priority
        // number decides.
        DataSampleStatus status = DataSampleStatus.Estimated;
        if (seriesData.Any())
        {
            status = DataSampleStatus.FromPriority(
                seriesData.Min(s => s.Status.Priority));
        }

        return status;
    }

    protected DataSample<double>[] IntegrateDataSamples(DateTime start, DateTime end, TimeSpan step,
        IEnumerable<DataSample<double>> dataSamples) => ModelIndicatorsHelper.IntegrateDataSamples(start, end, step, dataSamples);
}
