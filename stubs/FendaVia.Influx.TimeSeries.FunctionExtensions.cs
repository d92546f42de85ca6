// Stand-in for the Influx host (not the real one): the aggregation functions.
namespace FendaVia.Influx.TimeSeries.FunctionExtensions;

public enum AggregationFunction { Maximum }
