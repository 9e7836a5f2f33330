/*
 * Holds the column horizons and the maximum sample age for a table.
 */
using FendaVia.Influx.Client;

namespace Influx.Flood;

public class TableOptions
{
    public ColumnOptions[] ColumnOptions { get; set; } = null!;
    public TimeSpan SampleAgeingThreshold { get; set; }
}
