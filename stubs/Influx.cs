// Stand-in for the Influx platform (FendaVia.Influx): a plain replacement of the host program's entities,
// hierarchy, time series queries, tags and modules, with only the members that src/ calls.
using System.Collections.ObjectModel;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.Tags;
using IServiceProvider = FendaVia.Em2s.IServiceProvider;

namespace FendaVia.Influx
{
    public static class Consts
    {
        public const string DataContractNamespace = "urn:influx:data";
        public const string ClientDataContractNamespace = "urn:influx:client";
    }

    public abstract class InfluxEntity : EntityBase
    {
        public InfluxEntity? Parent { get; set; }

        internal IServiceProvider? Services { get; set; }
    }

    /// <summary>The entities in the order they were added; each is given the platform's services.</summary>
    public class EntityStore(IServiceProvider services)
    {
        private readonly List<InfluxEntity> entities = new();

        public IReadOnlyList<InfluxEntity> Entities => entities;

        public void Add(InfluxEntity entity)
        {
            entity.Services = services;
            entities.Add(entity);
        }

        public InfluxEntity GetEntity(Guid id) => entities.Single(e => e.Id == id);

        public InfluxEntity GetEntity(string name) => entities.Single(e => e.Name == name);
    }
}

namespace FendaVia.Influx.Execution
{
    public static class InfluxEntityServiceExtensions
    {
        public static T GetService<T>(this InfluxEntity entity) => entity.Services!.GetService<T>();
    }
}

namespace FendaVia.Influx.Entities
{
    public interface IArea
    {
        Guid Id { get; }
    }

    public interface IPumpingStation;

    public class Area : InfluxEntity, IArea;

    public class PumpingStation : InfluxEntity, IPumpingStation;

    public enum SensorWithLevelType
    {
        RiverLevel,
        Reservoir,
    }

    public enum ThresholdLevel
    {
        Normal,
        Warning,
        Danger,
    }

    /// <summary>A comparison of a value with a limit: operator one of &gt;, &gt;=, &lt;, &lt;=.</summary>
    public class ThresholdCondition(string comparison, double limit)
    {
        public bool IsConditionVerified(double value) => comparison switch
        {
            ">" => value > limit,
            ">=" => value >= limit,
            "<" => value < limit,
            "<=" => value <= limit,
            _ => throw new FormatException($"Unknown comparison '{comparison}'."),
        };
    }

    public class SensorThreshold(ThresholdLevel level)
    {
        public ThresholdLevel Level { get; } = level;

        public Collection<ThresholdCondition> Conditions { get; } = new();
    }

    public abstract class SensorWithLevel : InfluxEntity
    {
        public SensorWithLevelType Type { get; set; }

        public ScalarTimeSeries? LevelTimeSeries { get; set; }

        public ScalarTimeSeries? ModelLevelTimeSeries { get; set; }

        public Collection<SensorThreshold> LevelThresholds { get; } = new();
    }

    public class LevelMeter : SensorWithLevel;

    public class FlowMeter : InfluxEntity
    {
        public ScalarTimeSeries? FlowTimeSeries { get; set; }

        public ScalarTimeSeries? ModelFlowTimeSeries { get; set; }

        public Collection<SensorThreshold> FlowThresholds { get; } = new();
    }

    public class RainArea : InfluxEntity, IArea
    {
        public ScalarTimeSeries? RawRainTimeSeries { get; set; }

        public ScalarTimeSeries? GetRawRainTimeSeries() => RawRainTimeSeries;
    }

    public class RainGauge : InfluxEntity
    {
        public ScalarTimeSeries? PrecipitationTimeSeries { get; set; }
    }

    public class Weir : InfluxEntity
    {
        public ScalarTimeSeries? IntrusionStateTimeSeries { get; set; }
    }
}

namespace FendaVia.Influx.Hierarchies
{
    public enum StandardHierarchies
    {
        Default,
    }

    public class HierarchyNode(InfluxEntity? entity)
    {
        public InfluxEntity? Entity { get; } = entity;
    }

    /// <summary>
    /// The stand-in has one hierarchy, made of the entities' parent links, and no access rights: every user sees every entity.
    /// </summary>
    public class HierarchyService(EntityStore store)
    {
        public IEnumerable<T> GetDescendantsUsingDefaultHierarchyAndRightsFilter<T>(Guid id) where T : InfluxEntity =>
            store.Entities.OfType<T>().Where(e => IsDescendant(e, id));

        public IEnumerable<HierarchyNode> GetChildrenUsingAccessRights(StandardHierarchies hierarchy, Guid id) =>
            store.Entities.Where(e => e.Parent?.Id == id).Select(e => new HierarchyNode(e));

        private static bool IsDescendant(InfluxEntity entity, Guid id)
        {
            for (var parent = entity.Parent; parent != null; parent = parent.Parent)
            {
                if (parent.Id == id)
                    return true;
            }
            return false;
        }
    }
}

namespace FendaVia.Influx.TimeSeries
{
    [Flags]
    public enum TimeSeriesExtensionQueryFlags
    {
        None = 0,
    }

    public static class InfluxDataSampleHelper
    {
        public static DataSample<double> CreateRaw(DateTime time, double value) => new(time, value);
    }

    /// <summary>
    /// The queries on a series, bounds included. The stand-in keeps no snapshots of a series, so a snapshot time reads the
    /// samples as they are, and it never adds interpolated samples at the bounds, which every caller leaves at false.
    /// </summary>
    public static class ScalarTimeSeriesExtensions
    {
        public static DataSample<double>[] GetValidDataSamples(this ScalarTimeSeries series, DateTime start, DateTime end,
            bool interpolateBounds = false, TimeSeriesExtensionQueryFlags flags = TimeSeriesExtensionQueryFlags.None, DateTime? snapshotTime = null) =>
            series.Samples.Where(s => s.IsValidAndNotMissing() && s.Time >= start && s.Time <= end).ToArray();

        public static Task<DataSample<double>[]> GetValidDataSamplesAsync(this ScalarTimeSeries series, DateTime start, DateTime end,
            bool interpolateBounds = false, TimeSeriesExtensionQueryFlags flags = TimeSeriesExtensionQueryFlags.None, DateTime? snapshotTime = null) =>
            Task.FromResult(series.GetValidDataSamples(start, end));

        /// <summary>The forecast samples in the range; the stand-in keeps a single forecast, the one issued before forecastTime.</summary>
        public static Task<DataSample<double>[]> GetLastForecastDataSamplesAsync(this ScalarTimeSeries series, DateTime start, DateTime end, DateTime forecastTime,
            DateTime? snapshotTime = null) =>
            Task.FromResult(series.Samples.Where(s => s.IsForecast() && s.Time >= start && s.Time <= end).ToArray());

        /// <summary>The observed samples up to currentTime and the forecast samples after it, missing ones included.</summary>
        public static Task<DataSample<double>[]> GetHindcastAndForecastDataSamplesAsync(this ScalarTimeSeries series, DateTime start, DateTime end, DateTime currentTime,
            bool interpolateBounds, TimeSeriesExtensionQueryFlags flags, DateTime? snapshotTime) =>
            Task.FromResult(series.Samples.Where(s => s.Time >= start && s.Time <= end && s.IsForecast() == s.Time > currentTime).ToArray());

        /// <summary>The last valid sample at or before the time.</summary>
        public static DataSample<double>? GetValidDataSample(this ScalarTimeSeries series, DateTime time, DateTime? snapshotTime) =>
            series.Samples.LastOrDefault(s => s.IsValidAndNotMissing() && s.Time <= time);
    }
}

namespace FendaVia.Influx.Tags
{
    public record TagTimeContext(DateTime QueryTime, DateTime? SnapshotTime);

    public class TagContext(IEnumerable<InfluxEntity> entities, TagTimeContext timeContext)
    {
        public IEnumerable<InfluxEntity> Entities { get; } = entities;

        public TagTimeContext TimeContext { get; } = timeContext;

        public List<(InfluxEntity Entity, string Tag)> Tags { get; } = new();

        public void AddTag(InfluxEntity entity, string tag) => Tags.Add((entity, tag));
    }

    public interface IEntityExtraInformationsService
    {
        void RegisterTag<T>(Action<TagContext> getTags) where T : InfluxEntity;

        List<(InfluxEntity Entity, string Tag)> GetTags(IEnumerable<InfluxEntity> entities, DateTime time);
    }

    /// <summary>Keeps the tag getters by entity type and hands each the entities of its type.</summary>
    public class EntityExtraInformationsService : IEntityExtraInformationsService
    {
        private readonly List<(Type EntityType, Action<TagContext> GetTags)> tagGetters = new();

        public void RegisterTag<T>(Action<TagContext> getTags) where T : InfluxEntity => tagGetters.Add((typeof(T), getTags));

        public List<(InfluxEntity Entity, string Tag)> GetTags(IEnumerable<InfluxEntity> entities, DateTime time)
        {
            var tags = new List<(InfluxEntity Entity, string Tag)>();
            foreach (var (entityType, getTags) in tagGetters)
            {
                var context = new TagContext(entities.Where(entityType.IsInstanceOfType).ToList(), new TagTimeContext(time, null));
                getTags(context);
                tags.AddRange(context.Tags);
            }
            return tags;
        }
    }
}

namespace FendaVia.Influx.Module
{
    /// <summary>A plug-in of the platform; the host runs OnInitialize, Setup then Starting.</summary>
    public abstract class InfluxModule
    {
        public void Initialize(RuntimeInitializationContext context) => OnInitialize(context);

        protected virtual void OnInitialize(RuntimeInitializationContext context)
        {
        }

        public virtual void Setup(ExecutionApplicationModuleSetup setup)
        {
        }

        public virtual void Starting(IExecutionApplicationModuleStartingContext context)
        {
        }
    }

    /// <summary>The platform's own module: it registers the core services that the other modules ask for.</summary>
    public class InfluxCoreModule : InfluxModule
    {
        protected override void OnInitialize(RuntimeInitializationContext context)
        {
            var services = context.Services;
            services.Add<IQuantityService>(new QuantityService());
            services.Add(new DefaultTableCellValueConverter());
            services.Add(services.Create<ClientTableValueConverter>());
            services.Add(services.Create<HierarchyService>());
            services.Add<IIndicatorManager>(new IndicatorManager(services));
            services.Add<IEntityExtraInformationsService>(new EntityExtraInformationsService());
        }
    }

    public static class ModuleRegistrationMediator
    {
        public static List<string> ClientModuleNames { get; } = new();

        public static void RegisterClientModuleName(string name) => ClientModuleNames.Add(name);
    }
}
