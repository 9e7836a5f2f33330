// Stand-in for the Influx platform (FendaVia.Influx.Client and FendaVia.Influx.Indicators): a plain replacement of the
// host program's tables, their conversion to client values, data sources and indicators, with only the members that src/ calls.
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Client.DataSources;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Indicators;
using IServiceProvider = FendaVia.Em2s.IServiceProvider;

namespace FendaVia.Influx.Client
{
    public enum MapPushpinStatus
    {
        None,
        Normal,
        Warning,
        Danger,
    }

    public enum DataSampleValidityStatus
    {
        Valid,
        Missing,
    }

    public class TableCell
    {
        public TableCell(string text) => Text = text;

        public TableCell(InstantValue value) => Value = value;

        public TableCell(double value) => Value = new InstantValue(DateTimeHelper.UtcNowInSeconds, value, null);

        public string? Text { get; }

        public InstantValue? Value { get; }
    }

    public class TableRow(string name)
    {
        private readonly List<TableCell> cells = new();

        public string Name { get; } = name;

        public IReadOnlyList<TableCell> Cells => cells;

        /// <summary>Adds a cell a value; an absent value gives an empty cell.</summary>
        public void AddValues(Quantity? quantity, params double?[] values) =>
            cells.AddRange(values.Select(v => v.HasValue ? new TableCell(new InstantValue(DateTimeHelper.UtcNowInSeconds, v, quantity)) : new TableCell("")));

        protected void AddClientTableCells(IEnumerable<TableCell> tableCells) => cells.AddRange(tableCells);
    }

    public class TableValues(IEnumerable<string> columnTitles, IEnumerable<TableRow> rows)
    {
        public IReadOnlyList<string> ColumnTitles { get; } = columnTitles.ToList();

        public IReadOnlyList<TableRow> Rows { get; } = rows.ToList();
    }

    public class ClientTableCell
    {
        public DataSampleValidityStatus DataSampleValidityStatus { get; set; }

        public InstantValue? InstantValue { get; set; }

        public string? Text { get; set; }
    }

    public record ClientTableRow(string Name, IReadOnlyList<ClientTableCell> Cells);

    public record ClientTableValues(IReadOnlyList<string> ColumnTitles, IReadOnlyList<ClientTableRow> Rows);

    public abstract class TableCellValueConverter<TCell, TClientCell>
        where TCell : TableCell
        where TClientCell : ClientTableCell
    {
        public abstract Task<TClientCell> ConvertAsync(TCell cell, CancellationToken cancellationToken = default);
    }

    /// <summary>A cell with a value shows it with its unit; any other shows its text.</summary>
    public class DefaultTableCellValueConverter : TableCellValueConverter<TableCell, ClientTableCell>
    {
        public override Task<ClientTableCell> ConvertAsync(TableCell cell, CancellationToken cancellationToken = default)
        {
            var value = cell.Value?.Value;
            return Task.FromResult(new ClientTableCell
            {
                DataSampleValidityStatus = value.HasValue ? DataSampleValidityStatus.Valid : DataSampleValidityStatus.Missing,
                InstantValue = cell.Value,
                Text = value.HasValue ? $"{value.Value.ToString("0.###", CultureInfo.InvariantCulture)} {cell.Value!.Quantity?.Unit}".TrimEnd() : cell.Text,
            });
        }
    }

    /// <summary>Converts each cell with the converter registered for its type, else with the default one.</summary>
    public class ClientTableValueConverter(DefaultTableCellValueConverter defaultConverter)
    {
        private readonly Dictionary<Type, Func<TableCell, CancellationToken, Task<ClientTableCell>>> converters = new();

        public void Register(Type cellType, Func<TableCell, CancellationToken, Task<ClientTableCell>> converter) => converters[cellType] = converter;

        public async Task<ClientTableValues> ConvertAsync(TableValues values, CancellationToken cancellationToken = default)
        {
            var rows = new List<ClientTableRow>();
            foreach (var row in values.Rows)
            {
                var cells = new List<ClientTableCell>();
                foreach (var cell in row.Cells)
                {
                    cells.Add(converters.TryGetValue(cell.GetType(), out var converter)
                        ? await converter(cell, cancellationToken)
                        : await defaultConverter.ConvertAsync(cell, cancellationToken));
                }
                rows.Add(new ClientTableRow(row.Name, cells));
            }
            return new ClientTableValues(values.ColumnTitles, rows);
        }
    }

    public static class TableCellValueConverterRegistration
    {
        public static void RegisterTableCellValueConverter<TCell, TClientCell, TConverter>(this ServiceContainer services)
            where TCell : TableCell
            where TClientCell : ClientTableCell
            where TConverter : TableCellValueConverter<TCell, TClientCell>
        {
            var converter = services.Create<TConverter>();
            services.GetService<ClientTableValueConverter>().Register(typeof(TCell), async (cell, token) => await converter.ConvertAsync((TCell)cell, token));
        }
    }
}

namespace FendaVia.Influx.Client.DataSources
{
    public interface IInfluxDataSourceContext : IServiceProvider
    {
        EntityStore EntityStore { get; }
    }

    public record QueryTimeContext(DateTime Time);

    public class WebDataQuery<T>
    {
        public Guid? EntityId { get; set; }

        public QueryTimeContext TimeContext { get; set; } = null!;
    }

    /// <summary>A data source that clients query; the platform saves its configuration as XML and reads it back.</summary>
    [DataContract(Namespace = Consts.ClientDataContractNamespace)]
    public abstract class TableDataSource
    {
        public abstract Task<ClientTableValues> GetDataAsync(IInfluxDataSourceContext context, WebDataQuery<TableDataSource> query);

        public XElement SaveConfiguration()
        {
            var configuration = new XElement("DataSource");
            SerializeConfiguration(configuration);
            return configuration;
        }

        public void LoadConfiguration(XElement configuration) => DeserializeConfiguration(configuration);

        protected virtual void SerializeConfiguration(XElement configuration) => configuration.AddAttribute("Type", GetType().FullName);

        protected virtual void DeserializeConfiguration(XElement configuration)
        {
        }
    }

    /// <summary>An entity type, by name, and optionally a property that its entities must have the value of.</summary>
    [DataContract(Namespace = Consts.ClientDataContractNamespace)]
    public class EntityTypesWithFilter
    {
        [DataMember(Name = "entityType")]
        public string EntityType { get; set; } = "";

        [DataMember(Name = "propertyName")]
        public string? PropertyName { get; set; }

        [DataMember(Name = "propertyValue")]
        public string? PropertyValue { get; set; }

        public static IEnumerable<InfluxEntity> FilterUsingEntityTypeProperties(IEnumerable<InfluxEntity> entities, List<EntityTypesWithFilter> filters) =>
            entities.Where(e => filters.Any(f => f.Matches(e)));

        private bool Matches(InfluxEntity entity) =>
            entity.GetType().Name == EntityType
            && (PropertyName == null || entity.GetType().GetProperty(PropertyName)?.GetValue(entity)?.ToString() == PropertyValue);
    }
}

namespace FendaVia.Influx.Indicators
{
    public abstract class Indicator(Type objectType, string identifier, LocalizableString title)
    {
        public Type ObjectType { get; } = objectType;

        public string Name { get; } = identifier;

        public LocalizableString Title { get; } = title;

        public Quantity? Quantity { get; set; }
    }

    public class TableIndicator(Type objectType, string identifier, LocalizableString title) : Indicator(objectType, identifier, title);

    public interface IIndicatorFactory
    {
        void Build(IIndicatorManager indicatorManager, IServiceProvider serviceProvider);
    }

    public interface IIndicatorManager
    {
        IEnumerable<Indicator> Store { get; }

        void Register(Indicator indicator);

        void RegisterFactory(IIndicatorFactory factory);
    }

    public class IndicatorManager(IServiceProvider services) : IIndicatorManager
    {
        private readonly List<Indicator> store = new();

        public IEnumerable<Indicator> Store => store;

        public void Register(Indicator indicator) => store.Add(indicator);

        public void RegisterFactory(IIndicatorFactory factory) => factory.Build(this, services);
    }

    public interface IIndicatorComputeContext
    {
        HierarchyService HierarchyService { get; }

        DateTime EndTime { get; }

        DateTime? SnapshotTime { get; }
    }

    public class IndicatorComputeContext(IInfluxDataSourceContext context, Indicator indicator, DateTime startTime, DateTime endTime) : IIndicatorComputeContext
    {
        public Indicator Indicator { get; } = indicator;

        public HierarchyService HierarchyService { get; } = context.GetService<HierarchyService>();

        public DateTime StartTime { get; } = startTime;

        public DateTime EndTime { get; } = endTime;

        public DateTime? SnapshotTime => null;
    }
}
