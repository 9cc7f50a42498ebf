/*
 * Wraps archive-read outcomes in the shared result type keyed by DALError; the constructors only
 * forward to the base.
 */
using Jalmenex.Base;
using Registrator.DAL;
using System;

namespace Registrator.Core.Models
{
    public class ArchiveDataResult<T> : Result<T, DALError>
    {
        public ArchiveDataResult(T data) : base(data) { }

        public ArchiveDataResult(DALError errorCode, string message) : base(errorCode, message) { }

        public ArchiveDataResult(Error<DALError> error) : base(error) { }

        public ArchiveDataResult(bool isError, DALError errorCode, string message, T data) : base(isError, errorCode, message, data) { }

        /// <summary>
        /// An error result keeps its message and has its code cast to DALError; a success carries
        /// only Data over.
        /// </summary>
        public static ArchiveDataResult<T> Convert(Result<T> res)
        {
            if (res.IsError)
            {
                return new ArchiveDataResult<T>((DALError)res.ErrorCode, res.Message);
            }
            return new ArchiveDataResult<T>(res.Data);
        }
    }
}
