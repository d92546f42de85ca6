// Stand-in for the Influx host (not the real one): the auto-configuration contract.
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Configuration;

namespace FendaVia.Influx.AutoConfigurators;

public interface IConfigurationVersionAutoConfigurator
{
    void Configure(IAutoConfigurationVersionContext context);
}

public interface IAutoConfigurationVersionContext
{
    IEnumerable<object> Entities { get; }

    /// <summary>Null when the configuration lacks that quantity.</summary>
    StandardQuantity GetQuantity(StandardQuantities quantity);

    ScalarTimeSeries GetOrCreateAttachedSeries(InfluxEntity entity, string tag, string displayName);
}
