/*
 * Pairs an optional numeric value with a map pushpin status. Instances come only from the static
 * factory, and their properties are set only in construction.
 */
using FendaVia.Influx.Client;

namespace Influx.Flood;

public class ValueWithStatus
{
    private ValueWithStatus(double? value, MapPushpinStatus status)
    {
        Value = value;
        Status = status;
    }

    public static ValueWithStatus Create(double? value, MapPushpinStatus status)
    {
        return new ValueWithStatus(value, status);
    }

    public double? Value { get; private set; }

    public MapPushpinStatus Status { get; private set; }
}
