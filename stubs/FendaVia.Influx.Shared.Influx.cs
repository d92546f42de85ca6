// Stand-in for the Influx host (not the real one): what a deletion of samples removes.
namespace FendaVia.Influx.Shared.Influx;

public record DataSamplesDeletionCriteria(DateTime Start, DateTime End);
