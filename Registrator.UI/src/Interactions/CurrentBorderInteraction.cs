/*
 * Immutable holder for a pair of DateTime bounds, a maximum and a minimum, both fixed at
 * construction.
 */
using System;

namespace Registrator.UI.Interactions
{
    public class CurrentBorderInteraction
    {
        public DateTime ActualMaximum { get; }
        public DateTime ActualMinimum { get; }

        public CurrentBorderInteraction(DateTime actualMaximum, DateTime actualMinimum)
        {
            ActualMaximum = actualMaximum;
            ActualMinimum = actualMinimum;
        }
    }
}
