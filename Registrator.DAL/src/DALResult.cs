/*
 * Wraps the shared Result type with an int payload and DALError codes, and converts between it and
 * other Result forms by casting the error code between DALError and int.
 */
using Jalmenex.Base;

namespace Registrator.DAL
{
    public class DALResult : Result<int, DALError>
    {
        public DALResult(int data) : base(data)
        {
        }
        public DALResult(DALError errorCode, string message) : base(errorCode, message)
        {
        }
        public DALResult(Error<DALError> error) : base(error)
        {
        }
        public DALResult(bool isError, DALError errorCode, string message, int data) : base(isError, errorCode, message, data)
        {
        }
        /// <summary>
        /// Builds an error result from a Result, keeping only its code and message; the source's
        /// data is not carried over, so these overloads suit results that are errors.
        /// </summary>
        public static DALResult ConvertErrorResult<T>(Result<T> res)
        {
            return new DALResult((DALError)(res.ErrorCode), res.Message);
        }
        public static DALResult ConvertErrorResult<T>(Result<T, DALError> res)
        {
            return new DALResult((DALError)(res.ErrorCode), res.Message);
        }
        public static Result<T> ConvertErrorResult<T>(DALResult res)
        {
            return new Result<T>((int)(res.ErrorCode), res.Message);
        }
        /// <summary>
        /// Unlike the ConvertErrorResult overloads, this keeps the int data when the source is not
        /// an error.
        /// </summary>
        public static DALResult Convert(Result<int> res)
        {
            if (res.IsError)
            {
                return new DALResult((DALError)(res.ErrorCode), res.Message);
            }
            else
            {
                return new DALResult(res.Data);
            }
        }
    }
}
