/*
 * Holds a single settable date, which stays DateTime.MinValue until assigned.
 */
using System;

namespace Registrator.UI
{
    public class SetDateInteraction
    {
        public DateTime Date { get; set; }
    }
}
