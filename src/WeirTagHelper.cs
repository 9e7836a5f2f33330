/*
 * Tags each weir in the context with a fixed intrusion tag when its intrusion-state series has a
 * valid, non-missing sample equal to 1. The sample is the one returned for the context's query and
 * snapshot times. Weirs without that series, without such a sample, or with any other value get no
 * tag.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using FendaVia.Influx.Client;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Tags;
using FendaVia.Influx.TimeSeries;

namespace Influx.Flood;

public static class WeirTagHelper
{
    private const string HaveIntrusionTag = "HasActiveIntrusion";

    public static void GetTags(TagContext context)
    {
        var weirs = context.Entities.OfType<Weir>();

        foreach (var weir in weirs)
        {
            if (weir.IntrusionStateTimeSeries != null)
            {
                var dataSample = weir.IntrusionStateTimeSeries.GetValidDataSample(context.TimeContext.QueryTime, context.TimeContext.SnapshotTime);
                if (dataSample != null && dataSample.IsValidAndNotMissing() && dataSample.Value == 1)
                {
                    context.AddTag(weir, HaveIntrusionTag);
                }
            }
        }
    }
}
