/*
 * Provides one shared list of 32 colours as hex strings in #RRGGBB form.
 */
namespace Registrator.Core
{
    public static class Singleton
    {
        /// <summary>
        /// A public static field that is not readonly, so any code can replace the array or change
        /// its entries.
        /// </summary>
        public static string[] Colors = new[]
        {
            "#E22929",
            "#EC0343",
            "#EC038F",
            "#A73B8F",
            "#C91DDC",
            "#9B23EB",
            "#4624E9",
            "#365DEE",
            "#B50202",
            "#2996D5",
            "#2DBFCF",
            "#27C99D",
            "#2FC963",
            "#39DC2E",
            "#82CE2B",
            "#D35028",
            "#EC8C41",
            "#B04829",
            "#760202",
            "#93082E",
            "#83014F",
            "#72037E",
            "#160373",
            "#011F91",
            "#026299",
            "#04646E",
            "#038B66",
            "#019232",
            "#1EAF14",
            "#3A6B01",
            "#AA8A05",
            "#863D03"
        };
    }
}
