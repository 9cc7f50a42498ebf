/*
 * Builds an int id from the first four bytes of a new GUID; it can be negative.
 */
using System;

namespace Registrator.Core.Utils
{
    public static class Db
    {
        public static int GenerateId()
        {
            var bytes = Guid.NewGuid().ToByteArray();
            return BitConverter.ToInt32(bytes, 0);
        }
    }
}
