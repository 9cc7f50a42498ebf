/*
 * Keeps one shared AutoMapper configuration that maps ModbusParameter onto its own type, so
 * callers can copy its properties into another instance.
 */
using AutoMapper;
using Registrator.Core.Communication;

namespace Registrator.Core.Utils
{
    internal static class Mappers
    {
        private static MapperConfiguration config = new MapperConfiguration(cfg =>
        {
            cfg.CreateMap<ModbusParameter, ModbusParameter>();
        });

        internal static Mapper Mapper = new Mapper(config);
    }
}
