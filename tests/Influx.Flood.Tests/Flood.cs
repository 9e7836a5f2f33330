/*
 * Shared helpers for the flood tests: they start a host with FloodModule on a text network, build
 * data sources from column horizons, and render a queried table as one text line per row.
 */
using FendaVia.Influx.Client;
using FendaVia.Influx.Hosting;
using Influx.Flood.Client;

namespace Influx.Flood.Tests;

/// <summary>Starts FloodModule on the platform stand-in and shows a queried table as the example prints it.</summary>
static class Flood
{
    /// <summary>
    /// This is the query time for every test, and samples after it count as lying in the future.
    /// </summary>
    public const string Time = "2026-12-10T12:00Z";

    public static InfluxHost Start(string network)
    {
        var host = new InfluxHost();
        host.Start<FloodModule>();
        host.LoadNetwork(new StringReader(network));
        return host;
    }

    /// <summary>A data source with a column a horizon such as "-3h" or "+1h".</summary>
    public static ExtendedTableIndicatorDataSource DataSource(string indicator, params string[] columns) => new()
    {
        IndicatorIdentifier = indicator,
        SampleAgeingThreshold = TimeSpan.FromHours(2),
        ColumnsOptions = columns.Select(c => new ColumnOptions
        {
            Title = c,
            ObservedHorizon = c[0] == '-' ? TimeSpan.FromHours(int.Parse(c[1..^1])) : TimeSpan.Zero,
            ForecastHorizon = c[0] == '+' ? TimeSpan.FromHours(int.Parse(c[1..^1])) : TimeSpan.Zero,
        }).ToArray(),
    };

    /// <summary>
    /// The area defaults to "A", the top area of every network in these tests.
    /// </summary>
    public static async Task<string[]> Rows(this InfluxHost host, ExtendedTableIndicatorDataSource dataSource, string area = "A")
    {
        var table = await host.QueryAsync(dataSource, area, InfluxHost.ParseTime(Time));
        // Each row becomes its name followed by its cell texts, all joined with " | ", for example
        // "R2 | 1 m (Normal) | - | -".
        return table.Rows.Select(r => string.Join(" | ", r.Cells.Select(Show).Prepend(r.Name))).ToArray();
    }

    /// <summary>
    /// Plain cells print their text alone, so a null text prints as nothing, which gives rows such
    /// as "S3 |  | ".
    /// </summary>
    public static string? Show(ClientTableCell cell) => cell is ExtendedClientTableCell e ? $"{cell.Text} ({e.Status})" : cell.Text;
}
