/*
 * Checks what configuring the host does for the hydraulic module: which fields the forms show for
 * each type, and which tagged series auto configuration attaches to the catchment. Each test
 * builds a fresh Site, may add meters or remove a quantity, calls Configure, and reads back the
 * recorded form fields or the catchment's attached series. The last test calls Configure several
 * times to show that later passes add and replace nothing.
 */
using FendaVia.Influx.AreaHydraulicIndicators;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Entities;

namespace AreaHydraulicIndicators.Tests;

public class ConfigurationTests
{
    /// <summary>
    /// The tags in the order auto configuration attaches them; the tests compare the key sequence,
    /// so order matters as well as membership.
    /// </summary>
    private static readonly string[] Tags = ["Inflows", "Outflows", "AreaIncomingVolume", "AreaOutgoingVolume"];

    [Fact]
    public void Form_shows_the_module_fields()
    {
        var site = new Site();

        site.Host.Configure();

        var fields = site.Host.Forms.Fields;
        // FormMetadataService records member names per type in the order Show is called, so each
        // expected list fixes order too.
        Assert.Equal(["Inflows", "Outflows"], fields[typeof(HydraulicAttachedProperty)]);
        Assert.Equal(["InfluxScheduler"], fields[typeof(AreaHydraulicIndicatorsSetting)]);
        Assert.Equal(["UseVirtualFlowMeterForAreaIndicators"], fields[typeof(AreaHydraulicIndicatorsVirtualSettings)]);
    }

    [Fact]
    public void Auto_configuration_attaches_the_flow_and_volume_series_to_an_area_with_meters()
    {
        var site = new Site();
        site.Meter();

        site.Host.Configure();

        Assert.Equal(Tags, site.Area.AttachedSeries.Keys);
        Assert.Equal([HydraulicResources.Inflow, HydraulicResources.Outflow, HydraulicResources.IncomingVolume, HydraulicResources.OutgoingVolume],
            site.Area.AttachedSeries.Values.Select(series => series.Name));
        Assert.Equal(["FlowRate", "FlowRate", "Volume", "Volume"], site.Area.AttachedSeries.Values.Select(series => series.Quantity.Name));
        Assert.All(site.Area.AttachedSeries.Values, series => Assert.Equal("Model", series.Source));
    }

    [Fact]
    public void Auto_configuration_skips_areas_without_meter_and_configurations_without_quantity_and_adds_nothing_twice()
    {
        var site = new Site();
        var withoutMeter = new CatchmentCollectionArea();
        site.Host.EntityStore.Add(withoutMeter);
        site.Host.Attach(withoutMeter, new HydraulicAttachedProperty());
        site.Meter(inflow: false);
        // With Volume taken out of the quantities and only an outflow meter on the area, the first
        // Configure must attach nothing at all, not even the flow series.
        site.Host.Quantities.Remove(StandardQuantities.Volume);

        site.Host.Configure();
        Assert.Empty(site.Area.AttachedSeries);

        // Putting the quantity back lets the next pass attach all four series, although the area
        // still has only an outflow meter.
        site.Host.Quantities[StandardQuantities.Volume] = new StandardQuantity("Volume");
        site.Host.Configure();
        var first = site.Area.AttachedSeries.Values.ToList();
        site.Host.Configure();

        // Equality with the earlier list of series objects shows the third Configure kept the
        // attached series rather than adding or replacing any.
        Assert.Equal(first, site.Area.AttachedSeries.Values);
        Assert.Equal(Tags, site.Area.AttachedSeries.Keys);
        Assert.Empty(withoutMeter.AttachedSeries);
    }
}
