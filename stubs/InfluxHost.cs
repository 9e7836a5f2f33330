// Stand-in for the Influx platform's host: the service container, the modules' lifecycle, the data source context
// and a network loaded from a text file in place of the platform's database.
using System.Globalization;
using System.Reflection;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Client.DataSources;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Module;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;

namespace FendaVia.Influx.Hosting;

public class InfluxHost : IExecutionApplicationModuleStartingContext, IInfluxDataSourceContext
{
    private readonly List<Type> startedModules = new();
    private readonly RuntimeFeatures features = new();

    public InfluxHost()
    {
        EntityStore = new EntityStore(Services);
        Services.Add(EntityStore);
    }

    public ServiceContainer Services { get; } = new();

    public EntityStore EntityStore { get; }

    public T GetService<T>() => Services.GetService<T>();

    /// <summary>Starts the modules that the module depends on, then the module: initialize, setup, starting.</summary>
    public void Start<TModule>() where TModule : InfluxModule => Start(typeof(TModule));

    private void Start(Type moduleType)
    {
        if (startedModules.Contains(moduleType))
            return;
        foreach (var dependency in moduleType.GetCustomAttributes<ModuleDependencyAttribute>())
            Start(dependency.ModuleType);

        var module = (InfluxModule)Activator.CreateInstance(moduleType)!;
        module.Initialize(new RuntimeInitializationContext(Services, features));
        module.Setup(new ExecutionApplicationModuleSetup());
        module.Starting(this);
        startedModules.Add(moduleType);
    }

    public Task<ClientTableValues> QueryAsync(TableDataSource dataSource, string entityName, DateTime time) =>
        dataSource.GetDataAsync(this, new WebDataQuery<TableDataSource> { EntityId = EntityStore.GetEntity(entityName).Id, TimeContext = new QueryTimeContext(time) });

    public static DateTime ParseTime(string text) =>
        DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

    /// <summary>Loads a network: one item a line, '#' starts a comment (the format is in the README).</summary>
    public void LoadNetwork(TextReader reader)
    {
        var quantities = GetService<IQuantityService>();
        string? line;
        while ((line = reader.ReadLine()) != null)
        {
            var words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;

            switch (words[0])
            {
                case "sample":
                    var entity = EntityStore.GetEntity(words[1]);
                    var missing = words[4] == "missing";
                    var series = (entity, words[2]) switch
                    {
                        (SensorWithLevel s, "level") => s.LevelTimeSeries ??= new(quantities.GetQuantity(StandardQuantities.Height)),
                        (SensorWithLevel s, "modellevel") => s.ModelLevelTimeSeries ??= new(quantities.GetQuantity(StandardQuantities.Height)),
                        (FlowMeter f, "flow") => f.FlowTimeSeries ??= new(quantities.GetQuantity(StandardQuantities.FlowRate)),
                        (FlowMeter f, "modelflow") => f.ModelFlowTimeSeries ??= new(quantities.GetQuantity(StandardQuantities.FlowRate)),
                        (RainArea r, "rain") => r.RawRainTimeSeries ??= new(quantities.GetQuantity(StandardQuantities.RainfallDepth)),
                        (RainGauge g, "precipitation") => g.PrecipitationTimeSeries ??= new(quantities.GetQuantity(StandardQuantities.RainfallDepth)),
                        (Weir w, "intrusion") => w.IntrusionStateTimeSeries ??= new(null),
                        _ => throw new FormatException($"{words[1]} has no {words[2]} series."),
                    };
                    series.Add(new DataSample<double>(ParseTime(words[3]), missing ? double.NaN : double.Parse(words[4], CultureInfo.InvariantCulture),
                        words.Length > 5 && words[5] == "forecast", missing));
                    break;

                case "threshold":
                    var thresholds = (EntityStore.GetEntity(words[1]), words[2]) switch
                    {
                        (SensorWithLevel s, "level") => s.LevelThresholds,
                        (FlowMeter f, "flow") => f.FlowThresholds,
                        _ => throw new FormatException($"{words[1]} has no {words[2]} thresholds."),
                    };
                    var threshold = new SensorThreshold(Enum.Parse<ThresholdLevel>(words[3]));
                    threshold.Conditions.Add(new ThresholdCondition(words[4], double.Parse(words[5], CultureInfo.InvariantCulture)));
                    thresholds.Add(threshold);
                    break;

                default:
                    InfluxEntity item = words[0] switch
                    {
                        "area" => new Area(),
                        "pumpingstation" => new PumpingStation(),
                        "levelmeter" => new LevelMeter { Type = Enum.Parse<SensorWithLevelType>(words[3]) },
                        "flowmeter" => new FlowMeter(),
                        "rainarea" => new RainArea(),
                        "raingauge" => new RainGauge(),
                        "weir" => new Weir(),
                        _ => throw new FormatException($"Unknown item '{words[0]}'."),
                    };
                    item.Name = words[1];
                    item.Parent = words[2] == "-" ? null : EntityStore.GetEntity(words[2]);
                    EntityStore.Add(item);
                    break;
            }
        }
    }
}
