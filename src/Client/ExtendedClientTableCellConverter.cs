/*
 * Converts an extended table cell into an extended client cell. A default converter does the
 * shared conversion, and the extended Status is then copied straight from the source cell.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Client;

namespace Influx.Flood.Client;

public class ExtendedClientTableCellConverter(DefaultTableCellValueConverter defaultConverter)
    : TableCellValueConverter<ExtendedTableCell, ExtendedClientTableCell>
{
    private readonly DefaultTableCellValueConverter defaultConverter = defaultConverter;

    public override async Task<ExtendedClientTableCell> ConvertAsync(
        ExtendedTableCell cell,
        CancellationToken cancellationToken = default
    )
    {
        ValidationHelper.IsNotNull(cell, nameof(cell));
        var clientTableCell = await defaultConverter.ConvertAsync(cell, cancellationToken);

        // Validity status, instant value and text come from the default converter's result. Status
        // is read from the original cell because the default conversion does not carry it over.
        return new ExtendedClientTableCell
        {
            DataSampleValidityStatus = clientTableCell.DataSampleValidityStatus,
            InstantValue = clientTableCell.InstantValue,
            Status = cell.Status,
            Text = clientTableCell.Text,
        };
    }
}
