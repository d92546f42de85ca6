// Stand-in for the Influx host (not the real one): the query of a forecast's samples.
namespace FendaVia.Em2s.TimeSeries.ForecastData;

public record IntervalTimeSeriesQuery(DateTime Start, DateTime End);

public record TimeSeriesForecastDataIntervalQuery(DateTime ForecastTime, IntervalTimeSeriesQuery Interval);
