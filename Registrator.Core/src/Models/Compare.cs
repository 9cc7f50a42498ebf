/*
 * Lists comparison operators; ordinals run from More at 0 to Equal at 4.
 */
namespace Registrator.Core.Models {
    public enum Compare {
        More, // >
        Less, // <
        MoreOrEqual, // >=
        LessOrEqual, // <=
        Equal, // =
    }
}
