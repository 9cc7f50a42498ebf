namespace Registrator.Core
{
    /// <summary>
    /// These members have implicit ordinals. Reordering them changes the numeric value of each.
    /// </summary>
    public enum ScreenType {
        Cells, // представление по ячейкам
        Charts // представление в виде графика
    }
}
