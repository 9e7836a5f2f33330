/*
 * A table row identified by a Guid whose cells are built from values paired with statuses, with
 * missing values shown as a dash.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Influx.Client;

namespace Influx.Flood;

[DataContract(Namespace = Consts.ClientDataContractNamespace)]
public class ExtendedTableRow : TableRow
{
    const string EmptyItem = "-";

    public ExtendedTableRow(string name, Guid id) : base(name)
    {
        Id = id;
    }

    [DataMember(Name = "id")]
    public Guid Id { get; private set; }

    /// <summary>
    /// Each entry yields one cell, in order. For example, a present value 3.2 and a missing one
    /// give an ExtendedTableCell holding 3.2 stamped with the current time in seconds and carrying
    /// its status, then a plain "-" cell with no status.
    /// </summary>
    public void AddValuesWithStatus(Quantity quantity, params ValueWithStatus[] valuesWithStatus)
    {
        var cells = new List<TableCell>(valuesWithStatus.Length);
        foreach (var value in valuesWithStatus)
        {
            if (value.Value.HasValue)
                cells.Add(new ExtendedTableCell(new InstantValue(DateTimeHelper.UtcNowInSeconds, value.Value, quantity), value.Status));
            else
                cells.Add(new TableCell(EmptyItem));
        }
        AddClientTableCells(cells);
    }
}
