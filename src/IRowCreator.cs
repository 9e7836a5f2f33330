/*
 * Contract for building a table row from the current time and an optional snapshot time.
 */
using FendaVia.Influx.Client;

namespace Influx.Flood;

public interface IRowCreator
{
    Task<TableRow> CreateRowAsync(DateTime currentTime, DateTime? snapshotTime);
}
