/*
 * Checks how a flood table data source is built and used: read from JSON, filtered by entity type
 * and property, and saved to and loaded from XML configuration. It also checks the weir intrusion
 * tag. Each test starts a host on a small text network and queries it at Flood.Time, noon on the
 * sample day. The table tests either read the returned cells directly or read the text rows built
 * by Flood.Rows, where the first word of each row is the entity name.
 */
using System.Runtime.Serialization.Json;
using System.Text;
using FendaVia.Em2s;
using FendaVia.Influx.Client;
using FendaVia.Influx.Client.DataSources;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Hosting;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.Tags;
using Influx.Flood.Client;

namespace Influx.Flood.Tests;

public class DataSourceTests
{
    /// <summary>
    /// R is a RiverLevel meter whose 2.5 sample at the query time crosses its Warning threshold of
    /// 2, and B is a Reservoir meter. Each holds a single sample, so no column has an earlier value
    /// to compare against.
    /// </summary>
    private const string Network = """
        area A -
        levelmeter R A RiverLevel
        levelmeter B A Reservoir
        threshold R level Warning >= 2
        sample R level 2026-12-10T12:00Z 2.5
        sample B level 2026-12-10T12:00Z 4.0
        """;

    [Fact]
    public async Task DataSource_ReadFromJson_HandsBackStatusCellsWithTheirStatusAndOtherCellsPlain()
    {
        // The keys follow the data contract member names, and durations use ISO 8601 form, so
        // "PT3H" looks three hours back and "PT0S" adds no forecast.
        const string json = """
            {"indicatorIdentifier": "LevelDifferencesAndStatusBySubareas", "sampleAgeingThreshold": "PT1H",
             "columnsOptions": [{"title": "-3h", "observedHorizon": "PT3H", "forecastHorizon": "PT0S"}],
             "entityTypesWithFilter": [{"entityType": "LevelMeter", "propertyName": "Type", "propertyValue": "RiverLevel"}]}
            """;
        var dataSource = (ExtendedTableIndicatorDataSource)new DataContractJsonSerializer(typeof(ExtendedTableIndicatorDataSource))
            .ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(json)))!;

        var table = await Flood.Start(Network).QueryAsync(dataSource, "A", InfluxHost.ParseTime(Flood.Time));

        // "Actuel" is the current-value column, and it comes ahead of the one configured column.
        Assert.Equal(["Actuel", "-3h"], table.ColumnTitles);
        // The RiverLevel property filter drops reservoir B, which leaves R alone.
        var row = Assert.Single(table.Rows);
        Assert.Equal(MapPushpinStatus.Warning, Assert.IsType<ExtendedClientTableCell>(row.Cells[0]).Status);
        // With a single sample there is nothing to compare three hours back, so the cell shows "-"
        // and carries no status.
        Assert.Equal("-", Assert.IsType<ClientTableCell>(row.Cells[1]).Text);
    }

    [Fact]
    public async Task DataSource_WithAnUnknownIndicator_FailsInTheIndicatorLookup()
    {
        var host = Flood.Start(Network);

        await Assert.ThrowsAsync<InvalidOperationException>(() => host.Rows(Flood.DataSource("Unknown", "-3h")));
    }

    [Fact]
    public async Task EntityTypeFilters_KeepTheListedTypes_AndWhereAPropertyIsNamedItsValue()
    {
        var host = Flood.Start(Network);
        var dataSource = Flood.DataSource(FloodIndicators.LevelDifferencesAndStatusBySubareas, "-3h");
        // Names replaces the filters on the same data source before each query. It keeps the first
        // word of each row, which is the entity name.
        async Task<IEnumerable<string>> Names(params EntityTypesWithFilter[] filters)
        {
            dataSource.EntityTypesWithFilter = [.. filters];
            return (await host.Rows(dataSource)).Select(r => r.Split(' ')[0]);
        }

        // An empty filter list keeps every entity.
        Assert.Equal(["R", "B"], await Names());
        Assert.Equal(["R", "B"], await Names(new EntityTypesWithFilter { EntityType = "LevelMeter" }));
        Assert.Empty(await Names(new EntityTypesWithFilter { EntityType = "FlowMeter" }));
        Assert.Equal(["B"], await Names(new EntityTypesWithFilter { EntityType = "LevelMeter", PropertyName = "Type", PropertyValue = "Reservoir" }));
    }

    [Fact]
    public void Configuration_SavedAsXml_IsReadBack()
    {
        var indicator = new TableIndicator(typeof(IArea), "Table", LocalizableString.FromResource(() => "Table"));

        var configuration = new ExtendedTableIndicatorDataSource(indicator).SaveConfiguration();
        var dataSource = new ExtendedTableIndicatorDataSource();
        dataSource.LoadConfiguration(configuration);

        // SaveConfiguration stores the indicator name in the "Indicator" attribute, and
        // LoadConfiguration turns it back into IndicatorIdentifier.
        Assert.Equal("Table", (string?)configuration.Attribute("Indicator"));
        Assert.Equal("Table", dataSource.IndicatorIdentifier);
    }

    [Fact]
    public void WeirTag_MarksOnlyTheWeirsWhoseLastIntrusionStateIsActive()
    {
        var host = Flood.Start("""
            area A -
            weir Active A
            weir Ended A
            weir NotYet A
            weir NoSeries A
            sample Active intrusion 2026-12-10T11:00Z 1
            sample Ended intrusion 2026-12-10T10:00Z 1
            sample Ended intrusion 2026-12-10T11:00Z 0
            sample NotYet intrusion 2026-12-10T13:00Z 1
            """);

        var tags = host.GetService<IEntityExtraInformationsService>().GetTags(host.EntityStore.Entities, InfluxHost.ParseTime(Flood.Time));

        // Ended's last state is 0. NotYet's only sample, at 13:00, lies after the query time, and
        // NoSeries has no samples, so Active is the only weir tagged.
        Assert.Equal(("Active", "HasActiveIntrusion"), Assert.Single(tags.Select(t => (t.Entity.Name, t.Tag))));
    }
}
