/*
 * Adds a map pushpin status to the client table cell.
 */
using FendaVia.Influx.Client;

namespace Influx.Flood.Client;

public class ExtendedClientTableCell : ClientTableCell
{
    public MapPushpinStatus Status { get; set; }
}
