// Does the host's part to start the module on one input file (format in the README), then prints what it computed.
using System.Globalization;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.AreaHydraulicIndicators;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Host;

var host = new InfluxApplication(defaultForecast: TimeSpan.FromHours(3));
host.Load(new AreaHydraulicIndicatorsModule());

var catchments = new Dictionary<string, Catchment>();
var meters = new Dictionary<string, FlowMeter>();
var samples = new List<string[]>();
foreach (var line in File.ReadLines(args[0]))
{
    // Text after '#' is dropped and fields are trimmed, so a blank or comment-only line yields an
    // empty first field and is skipped by the "" case.
    var fields = line.Split('#')[0].Split(',', StringSplitOptions.TrimEntries);
    switch (fields[0])
    {
        case "meter":
            // Meter records read area, direction, name, kind: "meter,North,in,M1,both" gives M1
            // both series and adds it to North's inflows; kind "model" leaves out the observed
            // series and "obs" the model series.
            var meter = new FlowMeter
            {
                Name = fields[3],
                FlowTimeSeries = fields[4] == "model" ? null : new ScalarTimeSeries(fields[3] + " observed"),
                ModelFlowTimeSeries = fields[4] == "obs" ? null : new ScalarTimeSeries(fields[3] + " model")
            };
            // Sample records look meters up by name in this dictionary.
            meters[meter.Name] = meter;
            host.EntityStore.Add(meter);
            // Area creates the catchment on first mention, so a meter line alone is enough to
            // introduce its area.
            var flows = Area(fields[1]).GetAttachedProperty<HydraulicAttachedProperty>();
            (fields[2] == "in" ? flows.Inflows : flows.Outflows).Add(meter);
            break;
        case "virtual":
            host.Attach(Area(fields[1]), new AreaHydraulicIndicatorsVirtualSettings { UseVirtualFlowMeterForAreaIndicators = true });
            break;
        case "obs" or "forecast":
            // Samples are saved only after the whole file is read, so a sample line may precede
            // its meter line.
            samples.Add(fields);
            break;
        case "":
            break;
        default:
            throw new FormatException($"Unknown record: {line}");
    }
}

// Configure runs after every entity and attachment from the file is registered.
host.Configure();
foreach (var (type, shown) in host.Forms.Fields)
{
    Console.WriteLine($"form {type.Name}: {string.Join(", ", shown)}");
}

host.Start();
foreach (var fields in samples)
{
    var meter = meters[fields[1]];
    // Time and value are always the last two fields, so "obs,M1,time,value" and
    // "forecast,M1,issue,time,value" both parse here.
    var sample = new DataSample<double>(Time(fields[^2]), double.Parse(fields[^1], CultureInfo.InvariantCulture), DataSampleStatus.Valid);
    // Observations go to the observed series, or to the model series when the meter was declared
    // "model".
    if (fields[0] == "obs")
    {
        (meter.FlowTimeSeries ?? meter.ModelFlowTimeSeries).SaveDataSamplesAsync([sample]).Wait();
    }
    else
    {
        // A forecast needs a meter with a model series; fields[2] is its issue time.
        meter.ModelFlowTimeSeries.SaveForecastDataSamplesAsync(new ForecastDataSamples<double>(new Forecast(Time(fields[2])), [sample])).Wait();
    }
}

// One tick runs after all samples are saved, then the task schedule and results are printed.
host.Tick();
foreach (var task in host.Tasks.Tasks)
{
    Console.WriteLine($"task {task.Name}: every {task.Configuration.Scheduler.Period.Value} {task.Configuration.Scheduler.Period.Unit}");
}

foreach (var catchment in catchments.Values)
{
    Console.WriteLine($"catchment {catchment.Name}");
    foreach (var series in catchment.AttachedSeries.Values)
    {
        Console.WriteLine($"  {series.Name} ({series.Quantity.Name}, {series.Source})");
        foreach (var sample in series.DataSamples)
        {
            Console.WriteLine($"    {Text(sample.Time)} {sample.Value.ToString(CultureInfo.InvariantCulture)} {sample.Status}");
        }

        foreach (var forecast in series.Forecasts)
        {
            Console.WriteLine($"    forecast of {Text(forecast.Forecast.Time)}: "
                + string.Join(", ", forecast.DataSamples.Select(s => $"{Text(s.Time)} {s.Value.ToString(CultureInfo.InvariantCulture)}")));
        }
    }
}

// Each catchment is created, stored and given its hydraulic property once per name.
Catchment Area(string name)
{
    if (!catchments.TryGetValue(name, out var catchment))
    {
        catchments[name] = catchment = new Catchment { Name = name };
        host.EntityStore.Add(catchment);
        host.Attach(catchment, new HydraulicAttachedProperty());
    }

    return catchment;
}

// AdjustToUniversal turns times carrying an offset into UTC.
static DateTime Time(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);

static string Text(DateTime time) => time.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
