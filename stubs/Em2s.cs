// Stand-in for the Influx platform (FendaVia.Em2s and Lordetro.Em2s.Application): a plain replacement
// of the host program's types, with only the members that src/ calls.
using System.Diagnostics;
using System.Reflection;
using System.Xml.Linq;

namespace FendaVia.Em2s
{
    public static class ValidationHelper
    {
        public static void IsNotNull<T>(this T value, string? name = null)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }

        public static void AllItemsAreNotNull<T>(this IEnumerable<T> items)
        {
            if (items.Any(item => item == null))
                throw new ArgumentException("The sequence holds a null item.");
        }
    }

    public interface IServiceProvider
    {
        T GetService<T>();
    }

    /// <summary>The services by type; <see cref="Create{T}"/> builds a class from the registered services.</summary>
    public class ServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new();

        public void Add<T>(T service) where T : notnull => services[typeof(T)] = service;

        public T GetService<T>() => (T)GetService(typeof(T));

        public T Create<T>()
        {
            var constructor = typeof(T).GetConstructors().Single();
            return (T)constructor.Invoke(constructor.GetParameters().Select(p => GetService(p.ParameterType)).ToArray());
        }

        private object GetService(Type type) =>
            services.TryGetValue(type, out var service) ? service : throw new InvalidOperationException($"No {type.Name} service is registered.");
    }

    public abstract class EntityBase
    {
        public Guid Id { get; } = Guid.NewGuid();

        public string Name { get; set; } = "";
    }

    public class Quantity(string name, string unit)
    {
        public string Name { get; } = name;

        public string Unit { get; } = unit;
    }

    public enum StandardQuantities
    {
        Height,
        FlowRate,
        RainfallDepth,
        PressureHead,
    }

    public class StandardQuantity(StandardQuantities kind, string unit) : Quantity(kind.ToString(), unit);

    public interface IQuantityService
    {
        StandardQuantity GetQuantity(StandardQuantities quantity);
    }

    public class QuantityService : IQuantityService
    {
        private readonly Dictionary<StandardQuantities, StandardQuantity> quantities = new()
        {
            [StandardQuantities.Height] = new(StandardQuantities.Height, "m"),
            [StandardQuantities.FlowRate] = new(StandardQuantities.FlowRate, "m3/s"),
            [StandardQuantities.RainfallDepth] = new(StandardQuantities.RainfallDepth, "mm"),
            [StandardQuantities.PressureHead] = new(StandardQuantities.PressureHead, "mCE"),
        };

        public StandardQuantity GetQuantity(StandardQuantities quantity) => quantities[quantity];
    }

    /// <summary>A text read when it is shown, so that a resource gives the current culture's value.</summary>
    public class LocalizableString
    {
        private readonly Func<string> text;

        private LocalizableString(Func<string> text) => this.text = text;

        public static LocalizableString FromResource(Func<string> resource) => new(resource);

        public override string ToString() => text();
    }

    public class InstantValue(DateTime time, double? value, Quantity? quantity)
    {
        public DateTime Time { get; } = time;

        public double? Value { get; } = value;

        public Quantity? Quantity { get; } = quantity;
    }

    public static class DateTimeHelper
    {
        public static DateTime UtcNowInSeconds
        {
            get
            {
                var now = DateTime.UtcNow;
                return now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
            }
        }
    }

    public static class TraceSourceExtensions
    {
        public static TraceSource Create(this string? name) => new(name ?? nameof(TraceSource));
    }

    public static class XElementExtensions
    {
        public static void AddAttribute(this XElement element, string name, object? value) => element.SetAttributeValue(name, value);
    }
}

namespace FendaVia.Em2s.TimeSeries
{
    public class DataSample<T>(DateTime time, T value, bool forecast = false, bool missing = false)
    {
        public DateTime Time { get; } = time;

        public T Value { get; } = value;

        public bool IsForecast() => forecast;

        public bool IsValidAndNotMissing() => !missing;
    }

    /// <summary>A series of samples kept in time order.</summary>
    public class ScalarTimeSeries(Quantity? quantity)
    {
        private readonly List<DataSample<double>> samples = new();

        public Quantity? Quantity { get; } = quantity;

        public IReadOnlyList<DataSample<double>> Samples => samples;

        public void Add(DataSample<double> sample) => samples.Insert(samples.FindLastIndex(s => s.Time <= sample.Time) + 1, sample);
    }
}

namespace FendaVia.Em2s.Runtime
{
    /// <summary>The options of each runtime feature, made on first use.</summary>
    public class RuntimeFeatures
    {
        private readonly Dictionary<Type, object> features = new();

        public T Get<T>() where T : new() =>
            (T)(features.TryGetValue(typeof(T), out var feature) ? feature : features[typeof(T)] = new T());
    }

    public class RuntimeInitializationContext(ServiceContainer services, RuntimeFeatures features)
    {
        public ServiceContainer Services { get; } = services;

        public RuntimeFeatures Features { get; } = features;
    }
}

namespace FendaVia.Em2s.Execution
{
    public class ExecutionApplicationModuleSetup;

    public interface IExecutionApplicationModuleStartingContext : IServiceProvider;
}

namespace Lordetro.Em2s.Application.BuildingBlocks.Modularity
{
    /// <summary>The module that must be started before the one that carries this attribute.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModuleDependencyAttribute(Type moduleType) : Attribute
    {
        public Type ModuleType { get; } = moduleType;
    }
}

namespace Lordetro.Em2s.Application.Configurator
{
    using FendaVia.Em2s.Runtime;

    public class ConfiguratorOptions
    {
        public List<Assembly> EntityAssemblies { get; } = new();

        public void RegisterObjectEntitiesFromAssembly(Assembly assembly) => EntityAssemblies.Add(assembly);
    }

    public static class ConfiguratorFeatureExtensions
    {
        public static void Configurator(this RuntimeFeatures features, Action<ConfiguratorOptions> configure) =>
            configure(features.Get<ConfiguratorOptions>());
    }
}
