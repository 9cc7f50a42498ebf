/*
 * Builds OxyPlot tracker formatters that print a point's Y value rounded to a precision, then a
 * space and a unit. For example, Y 12.3456 with precision 2 gives "12.35" followed by the unit.
 * InvariantCulture keeps a dot as the decimal separator on any locale.
 */
using OxyPlot;
using Registrator.Core.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Registrator.Droid.Customs.Chart
{
    public static class Converters
    {
        /// <summary>
        /// Precision and unit come from the channel whose Number equals the series TrackerKey
        /// parsed as a byte. Each series key must therefore be such a number, and a matching
        /// channel must be present.
        /// </summary>
        public static Func<TrackerHitResult, string> ChannelConverter(this IEnumerable<Channel> channels)
        {
            return new Func<TrackerHitResult, string>(trackerHitResult =>
            {

                var channelNumber = byte.Parse(trackerHitResult.Series.TrackerKey);
                var channelScaleChannel = channels.FirstOrDefault(x => x.Number == channelNumber);
                return Math.Round(trackerHitResult.DataPoint.Y, channelScaleChannel.Register.Precision).ToString(CultureInfo.InvariantCulture) +
                    " " +
                     channelScaleChannel.MeasureType;
            });
        }

        public static Func<TrackerHitResult, string> ChannelConverter(int precision, string measureType)
        {
            return new Func<TrackerHitResult, string>(trackerHitResult =>
            {
                return Math.Round(trackerHitResult.DataPoint.Y, precision).ToString(CultureInfo.InvariantCulture) +
                    " " +
                     measureType;
            });
        }
    }
}
