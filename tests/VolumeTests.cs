/*
 * Checks the AreaIncomingVolume series computed from a single inflow meter. Observed flows are
 * integrated per whole hour; an hour that the observations do not cover to its end is finished
 * from the forecast and marked Estimated; forecast flows give forecast volumes. Each test saves
 * meter data, calls Tick once and reads the volume series.
 */
using FendaVia.Em2s.TimeSeries;
using static AreaHydraulicIndicators.Tests.Site;

namespace AreaHydraulicIndicators.Tests;

public class VolumeTests
{
    [Fact]
    public void Task_integrates_each_covered_hour_of_the_observed_flow_and_leaves_an_uncovered_one()
    {
        var site = new Site();
        var meter = site.Meter();
        site.Start();
        Save(meter.FlowTimeSeries, (At(10), 100), (At(10, 30), 200), (At(11), 300), (At(11, 30), 400));
        // The forecast ends at 11:45, short of the end of hour 11, so that hour gets no volume.
        SaveForecast(meter.ModelFlowTimeSeries, At(11, 40), (At(11, 45), 500));

        site.Host.Tick();

        // 250 matches giving each half hour the flow at its end: 200 × 0.5 + 300 × 0.5, labelled
        // with the hour's start.
        Assert.Equal([(At(10), 250)], Values(site.Series("AreaIncomingVolume").DataSamples));
    }

    [Fact]
    public void Task_computes_forecast_volumes_and_completes_the_current_hour_from_the_forecast()
    {
        var site = new Site();
        var meter = site.Meter();
        site.Start();
        Save(meter.FlowTimeSeries, (At(10), 100), (At(10, 30), 100));
        SaveForecast(meter.ModelFlowTimeSeries, At(10, 40), (At(10, 45), 200), (At(11), 200), (At(12), 300));

        site.Host.Tick();

        var volume = site.Series("AreaIncomingVolume");
        var estimated = Assert.Single(volume.DataSamples);
        // 100 × 0.5 for 10:00 to 10:30, then 200 × 0.25 twice from the forecast up to 11:00, gives
        // 150; because part of it comes from the forecast, the sample is Estimated.
        Assert.Equal((At(10), 150), (estimated.Time, estimated.Value));
        Assert.Equal(DataSampleStatus.Estimated, estimated.Status);
        Assert.Equal([(At(11), 200), (At(12), 300)], Forecast(volume, At(10, 40)));
    }

    [Fact]
    public void Model_only_meter_gets_forecast_flows_and_volumes_and_no_estimated_volume()
    {
        var site = new Site();
        var meter = site.Meter(observed: false);
        site.Start();
        SaveForecast(meter.ModelFlowTimeSeries, At(10), (At(10), 5), (At(11), 7));

        site.Host.Tick();

        Assert.Equal([(At(10), 5), (At(11), 7)], Forecast(site.Series("Inflows"), At(10)));
        // With no observed flow there is no estimated volume, yet the forecast volumes still
        // follow the forecast flows.
        Assert.Empty(site.Series("AreaIncomingVolume").DataSamples);
        Assert.Equal([(At(10), 5), (At(11), 7)], Forecast(site.Series("AreaIncomingVolume"), At(10)));
    }
}
