/*
 * Supplies a sensor with level to the shared difference-and-status row logic by handing it the
 * sensor, its measured and modelled level series and its level thresholds. FloodIndicators builds
 * one creator per sensor, including river level meters, and then calls CreateRowAsync to get that
 * sensor's table row.
 */
using System.Collections.ObjectModel;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using FendaVia.Influx.Entities;

namespace Influx.Flood
{
    /// <summary>
    /// Level difference and status row creator.
    /// </summary>
    public class LevelDifferenceAndStatusRowCreator : ValueDifferenceAndStatusRowCreator
    {
        /// <summary>
        /// Each property below reads from this sensor on access, so nothing is cached in the
        /// creator.
        /// </summary>
        private readonly SensorWithLevel sensorWithLevel;

        /// <summary>
        /// Set to PressureHead here, whereas the flow row creator keeps the base definition.
        /// </summary>
        internal override StandardQuantities? AlternateCalculationStandardQuantity => StandardQuantities.PressureHead;

        /// <summary>
        /// Initializes a new instance of the <see cref="LevelDifferenceAndStatusRowCreator"/> class.
        /// </summary>
        /// <param name="sensorWithLevel">Sensor with level.</param>
        /// <param name="additionalOptions">Additional options.</param>
        public LevelDifferenceAndStatusRowCreator(SensorWithLevel sensorWithLevel, TableOptions additionalOptions) : base(additionalOptions)
        {
            this.sensorWithLevel = sensorWithLevel;
        }

        /// <inheritdoc />
        protected override EntityBase Entity
        {
            get { return this.sensorWithLevel; }
        }

        /// <inheritdoc />
        protected override ScalarTimeSeries MainTimeSeries
        {
            get { return this.sensorWithLevel.LevelTimeSeries; }
        }

        /// <inheritdoc />
        protected override ScalarTimeSeries ModelTimeSeries
        {
            get { return this.sensorWithLevel.ModelLevelTimeSeries; }
        }

        /// <inheritdoc />
        protected override Collection<SensorThreshold> SensorThresholds
        {
            get { return this.sensorWithLevel.LevelThresholds; }
        }
    }
}
