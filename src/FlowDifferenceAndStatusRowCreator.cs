using System.Collections.ObjectModel;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;

namespace Influx.Flood
{
    /// <summary>
    /// Flow difference and status row creator.
    /// </summary>
    public class FlowDifferenceAndStatusRowCreator : ValueDifferenceAndStatusRowCreator
    {
        /// <summary>
        /// Feeds the flow meter's series and thresholds to the shared difference and status logic.
        /// </summary>
        private readonly FlowMeter flowMeter;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlowDifferenceAndStatusRowCreator"/> class.
        /// </summary>
        /// <param name="flowMeter">The flow meter.</param>
        /// <param name="additionalOptions">Additional options.</param>
        public FlowDifferenceAndStatusRowCreator(FlowMeter flowMeter, TableOptions additionalOptions) : base(additionalOptions)
        {
            this.flowMeter = flowMeter;
        }

        /// <inheritdoc />
        protected override EntityBase Entity
        {
            get { return this.flowMeter; }
        }

        /// <inheritdoc />
        protected override ScalarTimeSeries MainTimeSeries
        {
            // Observed flow gives the current value and the samples for differences. Model flow
            // supplies hindcast and forecast samples when observations are missing, stale or end
            // too early.
            get { return this.flowMeter.FlowTimeSeries; }
        }

        /// <inheritdoc />
        protected override ScalarTimeSeries ModelTimeSeries
        {
            get { return this.flowMeter.ModelFlowTimeSeries; }
        }

        /// <inheritdoc />
        protected override Collection<SensorThreshold> SensorThresholds
        {
            // These thresholds classify each value. There is no alternate quantity here, so
            // differences stay in the flow series' own quantity.
            get { return this.flowMeter.FlowThresholds; }
        }
    }
}
