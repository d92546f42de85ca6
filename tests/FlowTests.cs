/*
 * Runs the module's task once or more through Site and checks the summed Inflows and Outflows
 * series of the catchment. Each test adds meters, starts the host, saves observed or forecast
 * samples on the meters, calls Tick and compares the sums as time and value pairs. The sums use
 * every time at which any meter on that side has a sample, with each meter's latest earlier value
 * carried forward.
 */
using FendaVia.Influx.AreaHydraulicIndicators;
using FendaVia.Influx.Entities;
using static AreaHydraulicIndicators.Tests.Site;

namespace AreaHydraulicIndicators.Tests;

public class FlowTests
{
    [Fact]
    public void Task_sums_the_observed_flows_of_the_inflow_and_outflow_meters()
    {
        var site = new Site();
        var (in1, in2, out1) = (site.Meter(), site.Meter(), site.Meter(inflow: false));
        site.Start();
        Save(in1.FlowTimeSeries, (At(10), 1), (At(10, 30), 2), (At(11), 3));
        Save(in2.FlowTimeSeries, (At(10), 10), (At(11), 20));
        Save(out1.FlowTimeSeries, (At(10, 15), 4));

        site.Host.Tick();

        // At 10:00 in1 1 plus in2 10 gives 11; at 10:30 in1 has 2 and in2 still holds 10, giving
        // 12; at 11:00 3 plus 20 gives 23.
        Assert.Equal([(At(10), 11), (At(10, 30), 12), (At(11), 23)], Values(site.Series("Inflows").DataSamples));
        Assert.Equal([(At(10, 15), 4)], Values(site.Series("Outflows").DataSamples));
        var dispatcher = Assert.Single(site.Host.Dispatchers.Created);
        // One Tick creates one dispatcher, and the Inflows sum is handed to it with all three
        // summed samples.
        Assert.Contains(dispatcher.Computes, compute => compute.TimeSeries == site.Series("Inflows") && compute.Samples.Count == 3);
        Assert.Equal(100, site.Host.Progress.Value);
    }

    [Fact]
    public void Task_sums_the_model_forecasts_up_to_the_horizon()
    {
        var site = new Site();
        var (in1, in2) = (site.Meter(), site.Meter(observed: false));
        site.Start();
        SaveForecast(in1.ModelFlowTimeSeries, At(10), (At(10), 1), (At(11), 2), (At(13), 3));
        SaveForecast(in2.ModelFlowTimeSeries, At(10), (At(10, 30), 10));

        site.Host.Tick();

        // At 10:00 only in1 has a value (1); from 10:30 in2 adds 10, giving 11 and then 2 plus 10
        // at 11:00; the 13:00 value lies past the two-hour horizon the Site's host is built with
        // and is left out.
        Assert.Equal([(At(10), 1), (At(10, 30), 11), (At(11), 12)], Forecast(site.Series("Inflows"), At(10)));
    }

    [Fact]
    public void Observed_sum_holds_the_value_from_before_the_interval_cleans_it_and_commits_the_changes()
    {
        var site = new Site();
        var (in1, in2) = (site.Meter(), site.Meter());
        site.Start();
        Save(in1.FlowTimeSeries, (At(9), 5));
        Save(in2.FlowTimeSeries, (At(9), 1));
        site.Host.Tick();
        // A value written straight into the sum, which no meter backs; the next run must remove
        // it.
        Save(site.Series("Inflows"), (At(10, 15), 99));
        Save(in1.FlowTimeSeries, (At(10, 30), 7));

        site.Host.Tick();
        site.Host.Tick();

        // At 9:00 5 plus 1 gives 6; at 10:30 in1's 7 plus in2's held 1 gives 8; the 10:15 value is
        // gone, and the third Tick, with nothing new, creates no dispatcher.
        Assert.Equal([(At(9), 6), (At(10, 30), 8)], Values(site.Series("Inflows").DataSamples));
        Assert.Equal(2, site.Host.Dispatchers.Created.Count);
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData("area", true)]
    [InlineData("global", true)]
    public void Model_only_meter_counts_as_observed_with_the_virtual_setting_on(string setOn, bool counted)
    {
        var site = new Site();
        var meter = site.Meter(observed: false);
        // setOn chooses where the virtual flow meter setting is switched on: null leaves it off,
        // "area" attaches it to the catchment, "global" changes the default from the hierarchy.
        if (setOn == "area")
        {
            site.Host.Attach(site.Area, new AreaHydraulicIndicatorsVirtualSettings { UseVirtualFlowMeterForAreaIndicators = true });
        }
        else if (setOn == "global")
        {
            // The object returned for a new catchment is changed in place, and the expected result
            // shows that the change reaches site.Area too.
            site.Host.Settings.GetSettingUsingDefaultHierarchy<AreaHydraulicIndicatorsVirtualSettings>(new Catchment())
                .UseVirtualFlowMeterForAreaIndicators = true;
        }

        site.Start();
        Save(meter.ModelFlowTimeSeries, (At(10), 4));
        site.Host.Tick();

        // A meter with no observed series adds its model flow to the observed sum only when the
        // setting is on.
        Assert.Equal(counted, site.Series("Inflows").DataSamples.Any());
    }
}
