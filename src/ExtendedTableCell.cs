/*
 * A table cell that carries a MapPushpinStatus alongside its text, instant value or number, so the
 * client can show a status with the cell content.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Indicators;

namespace Influx.Flood;

/// <summary>
/// KnownType lets the data-contract serializer handle the status type when a cell is serialized
/// through a TableCell reference.
/// </summary>
[DataContract(Namespace = Consts.ClientDataContractNamespace)]
[KnownType(typeof(MapPushpinStatus))]
public class ExtendedTableCell : TableCell
{
    public ExtendedTableCell(string text, MapPushpinStatus status) : base(text)
    {
        Status = status;
    }

    public ExtendedTableCell(InstantValue value, MapPushpinStatus status) : base(value)
    {
        Status = status;
    }

    public ExtendedTableCell(double value, MapPushpinStatus status) : base(value)
    {
        Status = status;
    }

    [DataMember(Name = "status")]
    public MapPushpinStatus Status { get; set; }
}
