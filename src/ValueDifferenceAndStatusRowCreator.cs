/*
 * Produces a table row for an entity. Its first cell holds the current value and its threshold
 * status. Each column then gets one cell with the change between the current value and the value
 * at a time offset by that column's horizons, along with the worst threshold status reached over
 * that span. Subclasses supply the entity, the main and model series, and the sensor thresholds.
 * Main samples and model hindcast and forecast samples are fetched once for the widest horizons
 * and joined into one list; each column is resolved from that list by exact lookup or linear
 * interpolation. A row that cannot be filled comes back as all nulls.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using FendaVia.Influx.Client;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using System.Collections.ObjectModel;

namespace Influx.Flood;

public abstract class ValueDifferenceAndStatusRowCreator : IRowCreator
{
    protected ColumnOptions[] columnsOptions;
    protected TimeSpan maximumAgeingTimespan;
    public ValueDifferenceAndStatusRowCreator(TableOptions additionalOptions)
    {
        columnsOptions = additionalOptions.ColumnOptions;
        maximumAgeingTimespan = additionalOptions.SampleAgeingThreshold;
    }

    /// <summary>
    /// Each subclass supplies these. A null main series yields an empty row, while a null model
    /// series only means no model samples are used.
    /// </summary>
    protected abstract EntityBase Entity { get; }
    protected abstract ScalarTimeSeries MainTimeSeries { get; }
    protected abstract ScalarTimeSeries ModelTimeSeries { get; }
    protected abstract Collection<SensorThreshold> SensorThresholds { get; }


    /// <summary>
    /// Defaults to null. When a subclass returns a value, the difference cells use that standard
    /// quantity, looked up through the entity's quantity service, instead of the main series
    /// quantity.
    /// </summary>
    internal virtual StandardQuantities? AlternateCalculationStandardQuantity => null;

    public async Task<TableRow> CreateRowAsync(DateTime currentTime, DateTime? snapshotTime)
    {
        if (MainTimeSeries == null)
        {
            return CreateEmptyRow();
        }

        // Suppose sample ordered by ascending index

        // Take the last non forecast value from observed or synthetic open time series.
        // horizon of ObservedQuery = max(Observe time ...) + maximumAgeingTimespan

        var maximumForecastHorizonTimeSpan = columnsOptions.Select(x => x.ForecastHorizon).Max();

        var maximumObservedHorizon = columnsOptions.Select(x => x.ObservedHorizon).Max();

        // When the ageing threshold is positive, it widens the main query, which can fetch samples
        // older than the widest observed horizon for interpolating at the earliest comparison
        // time.
        if (maximumAgeingTimespan > TimeSpan.Zero)
        {
            maximumObservedHorizon += maximumAgeingTimespan;
        }

        var mainObservedStartTime = currentTime.Subtract(maximumObservedHorizon);
        var mainObservedDataSamples = MainTimeSeries.GetValidDataSamples(mainObservedStartTime, currentTime, false, TimeSeriesExtensionQueryFlags.None, snapshotTime);

        if (mainObservedDataSamples.Any())
        {
            // Starting the model query at the last main sample keeps the joined main-then-model
            // list in ascending time, which the before/after search in GetDifferenceValue relies
            // on.
            mainObservedStartTime = mainObservedDataSamples.Last().Time;
        }

        var modelValueDataSamples = await GetModelHindcastAndForecastDataSamples(currentTime, mainObservedStartTime, maximumForecastHorizonTimeSpan, snapshotTime);

        // The current value comes from the latest non-forecast main sample, which must be no older
        // than currentTime minus the ageing threshold. With a 30 min threshold at 12:00, a sample
        // from 11:40 passes and one from 11:20 does not. With a zero threshold, only a sample
        // stamped exactly at currentTime passes.
        var currentDataSample = mainObservedDataSamples.LastOrDefault(x => !x.IsForecast());
        var ageingThresholdDate = currentTime.Subtract(maximumAgeingTimespan);
        if (currentDataSample == null || currentDataSample.Time < ageingThresholdDate)
        {
            // Falls back to the latest non-forecast model sample at or before currentTime, checked
            // against the same age limit; if neither sample qualifies, the row is left empty.
            currentDataSample = modelValueDataSamples.LastOrDefault(x => x.Time <= currentTime && !x.IsForecast());
            if (currentDataSample == null || currentDataSample.Time < ageingThresholdDate)
            {
                return CreateEmptyRow();
            }
        }

        var allDataSamples = new List<DataSample<double>>();
        allDataSamples.AddRange(mainObservedDataSamples);
        allDataSamples.AddRange(modelValueDataSamples);

        if (allDataSamples.Count < 1)
        {
            return CreateEmptyRow();
        }
        // The first cell shows the current value with the highest threshold level it meets.
        var currentStatus = GetThreshold(currentDataSample.Value);

        var tableRow = new ExtendedTableRow(Entity.Name, Entity.Id);

        tableRow.AddValuesWithStatus(MainTimeSeries.Quantity, [ValueWithStatus.Create(currentDataSample.Value, ConvertToMapPushpinStatus(currentStatus))]);

        // Each column's comparison time is currentTime plus ForecastHorizon minus ObservedHorizon.
        // A column with a 3 h forecast and no observed horizon looks 3 h ahead; one with a 1 h
        // observed horizon and no forecast looks 1 h back.
        var differenceTimes = new List<DateTime>();
        foreach (var option in columnsOptions)
        {
            // we allow a default 0 for addition and substract to avoid infinity calcul
            differenceTimes.Add(currentTime.Add(option.ForecastHorizon - option.ObservedHorizon));
        }
        var differencesWithStatus = CalculateValueDifferenceWithStatus(allDataSamples.ToArray(), currentDataSample, currentTime, differenceTimes.ToArray());

        if (AlternateCalculationStandardQuantity.HasValue)
        {
            StandardQuantity quantity = ((InfluxEntity)Entity).GetService<IQuantityService>().GetQuantity(AlternateCalculationStandardQuantity.Value);
            tableRow.AddValuesWithStatus(quantity, differencesWithStatus.ToArray());
        }
        else
        {
            tableRow.AddValuesWithStatus(MainTimeSeries.Quantity, differencesWithStatus.ToArray());
        }

        return tableRow;
    }

    private TableRow CreateEmptyRow()
    {
        // The extra leading null stands for the current-value cell, so the empty row is as wide as
        // a filled one.
        var list = new List<double?>(columnsOptions.Length + 1)
        {
            null
        };
        foreach (var option in columnsOptions)
        {
            list.Add(null);
        }
        var tableRow = new ExtendedTableRow(Entity.Name, Entity.Id);
        tableRow.AddValues(null, list.ToArray());
        return tableRow;
    }

    private List<ValueWithStatus> CalculateValueDifferenceWithStatus(DataSample<double>[] dataSamples, DataSample<double> currentDataSample, DateTime currentTime, params DateTime[] differenceTimes)
    {
        var result = new List<ValueWithStatus>();

        foreach (var differenceTime in differenceTimes)
        {
            var valueDifference = GetDifferenceValue(dataSamples, currentDataSample, differenceTime);
            // If the samples do not bracket the comparison time, the cell gets a null value with
            // status None and no status scan is done.
            if (!valueDifference.HasValue)
            {
                result.Add(ValueWithStatus.Create(null, MapPushpinStatus.None));
                continue;
            }
            var status = GetStatus(currentTime, dataSamples, differenceTime);
            result.Add(ValueWithStatus.Create(valueDifference, status));
        }
        return result;
    }

    private async Task<DataSample<double>[]> GetModelHindcastAndForecastDataSamples(DateTime currentTime, DateTime startTime, TimeSpan forecastHorizon, DateTime? snapshotTime)
    {
        var results = new List<DataSample<double>>();
        if (ModelTimeSeries != null)
        {
            var modelHindcasts = await ModelTimeSeries.GetValidDataSamplesAsync(startTime, currentTime, false, TimeSeriesExtensionQueryFlags.None, snapshotTime).ConfigureAwait(false);
            results.AddRange(modelHindcasts);
            // Forecasts are kept only after the last hindcast time, or after currentTime when
            // there is no hindcast, so the model list keeps moving forward in time.
            var lastObservedTime = results.Any() ? results.Last().Time : currentTime;
            var forecasts = await ModelTimeSeries.GetLastForecastDataSamplesAsync(currentTime, currentTime.Add(forecastHorizon), currentTime, snapshotTime).ConfigureAwait(false);
            results.AddRange(forecasts.Where(d => d.Time > lastObservedTime).ToList());
        }
        return results.ToArray();
    }

    private double? GetDifferenceValue(DataSample<double>[] dataSamples, DataSample<double> currentDataSample, DateTime differenceTime)
    {
        // Search by priority on exact value then before then after
        var modelDataSample = dataSamples.FirstOrDefault(x => x.Time == differenceTime);
        // With no exact match, the value is interpolated between the latest sample at or before
        // the time and the earliest sample at or after it; a time outside the samples' range gives
        // null.
        if (modelDataSample == null)
        {
            // SUPPOSE THAT THE DATA IS ORDERED BY ASCENDING TIME
            var beforeSample = dataSamples.LastOrDefault(x => x.Time <= differenceTime);
            var afterSample = dataSamples.FirstOrDefault(x => x.Time >= differenceTime);

            if (beforeSample == null || afterSample == null)
            {
                return null;
            }

            var intervalSeconds = (afterSample.Time - beforeSample.Time).TotalSeconds;
            var elapsedSeconds = (differenceTime - beforeSample.Time).TotalSeconds;

            // Example: before = 2.0 at 10:00 and after = 3.0 at 11:00 give a 3600 s interval and
            // 1800 s elapsed, so 2.0 + (1.0 / 3600) × 1800 = 2.5 at 10:30.
            var result = ((afterSample.Value - beforeSample.Value) / intervalSeconds) * elapsedSeconds + beforeSample.Value;

            modelDataSample = InfluxDataSampleHelper.CreateRaw(differenceTime, result);
        }

        // The result is the later value minus the earlier one, so a rise reads positive whether
        // the comparison time lies ahead or behind; at equal times it is the current value minus
        // the model sample.
        var bestDataSample = currentDataSample.Time >= modelDataSample.Time ? currentDataSample : modelDataSample;
        var worstDataSample = currentDataSample.Time < modelDataSample.Time ? currentDataSample : modelDataSample;

        return bestDataSample.Value - worstDataSample.Value;
    }

    private MapPushpinStatus GetStatus(DateTime currentTime, DataSample<double>[] dataSamples, DateTime differenceTime)
    {
        // remove all dataSamples not between differenceTime and currentTime then get the highest level threshold among all values.
        var minTime = currentTime < differenceTime ? currentTime : differenceTime;
        var maxTime = currentTime >= differenceTime ? currentTime : differenceTime;

        var rangedSamples = dataSamples.Where(x => x.Time >= minTime && x.Time <= maxTime);

        // Starts at Normal and keeps the highest level any sample in range meets, comparing levels
        // by enum order; scanning stops once Danger is reached.
        var status = ThresholdLevel.Normal;

        //Get the worst sample status if any was found in the range.
        foreach (var item in rangedSamples)
        {
            var newStatus = GetThreshold(item.Value);
            status = (newStatus > status) ? newStatus : status;
            if (status == ThresholdLevel.Danger)
            {
                break;
            }
        }

        return ConvertToMapPushpinStatus(status);
    }

    private ThresholdLevel GetThreshold(double value)
    {
        var thresholdLevel = ThresholdLevel.Normal;
        // A threshold counts if any one of its conditions holds for the value. The result is the
        // highest such level, or Normal when none hold or no thresholds exist.
        foreach (var item in SensorThresholds)
        {
            foreach (var condition in item.Conditions)
            {
                if (condition.IsConditionVerified(value))
                {
                    thresholdLevel = (item.Level > thresholdLevel ? item.Level : thresholdLevel);
                }
            }
        }
        return thresholdLevel;
    }

    private static MapPushpinStatus ConvertToMapPushpinStatus(ThresholdLevel? thresholdLevel)
    {
        if (thresholdLevel.HasValue)
        {
            // Null and any level other than these three map to None.
            switch (thresholdLevel.GetValueOrDefault())
            {
                case ThresholdLevel.Normal:
                    return MapPushpinStatus.Normal;
                case ThresholdLevel.Warning:
                    return MapPushpinStatus.Warning;
                case ThresholdLevel.Danger:
                    return MapPushpinStatus.Danger;
                default:
                    break;
            }
        }
        return MapPushpinStatus.None;
    }
}
