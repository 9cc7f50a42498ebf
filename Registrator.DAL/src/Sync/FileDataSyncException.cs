/*
 * Defines an exception for file data synchronization errors, deriving from ApplicationException
 * and offering the usual constructor set.
 */
using System;
using System.Runtime.Serialization;

namespace Registrator.DAL.Sync
{
    public class FileDataSyncException:ApplicationException
    {
        public FileDataSyncException()
        {


        }
        public FileDataSyncException(string message) : base(message)
        {

        }

        public FileDataSyncException(string message, Exception innerException):base(message, innerException)
        {

        }
        /// <summary>
        /// Runtime serialization uses this to rebuild the exception from its stored data.
        /// </summary>
        protected FileDataSyncException(SerializationInfo info, StreamingContext context):base(info, context)
        {

        }
    }
}
