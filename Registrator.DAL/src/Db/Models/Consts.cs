/*
 * One second in DateTime ticks, each tick being 100 nanoseconds.
 */
namespace Registrator.DAL.Db.Models
{
    class Consts
    {
        public const long TicksInSec = 10000000L;
    }
}
