// Jalmenex.Base: the maker's base library, which did not come with the project; written here from its callers.
namespace Jalmenex.Base
{
    /// <summary>
    /// An immutable outcome: the data on success, or an error code and message on failure
    /// (Data is then default).
    /// </summary>
    public class Result<T, E>
    {
        public Result(T data)
        {
            Data = data;
        }

        public Result(E errorCode, string message) : this(true, errorCode, message, default)
        {
        }

        /// <summary>A failure carrying the error; no error (null, as a successful result's Error) is a success.</summary>
        public Result(Error<E> error) : this(error != null, error != null ? error.Code : default, error?.Message, default)
        {
        }

        public Result(bool isError, E errorCode, string message, T data)
        {
            IsError = isError;
            ErrorCode = errorCode;
            Message = message;
            Data = isError ? default : data;
        }

        public bool IsError { get; }
        public T Data { get; }
        public E ErrorCode { get; }
        public string Message { get; }
        public Error<E> Error => IsError ? new Error<E>(ErrorCode, Message) : null;

        public static implicit operator Result<T, E>(Error<E> error) => new Result<T, E>(error);
    }

    /// <summary>A result whose error code is an int.</summary>
    public class Result<T> : Result<T, int>
    {
        public Result(T data) : base(data)
        {
        }

        public Result(int errorCode, string message) : base(errorCode, message)
        {
        }

        public Result(Error error) : base(error)
        {
        }

        public Result(bool isError, int errorCode, string message, T data) : base(isError, errorCode, message, data)
        {
        }

        /// <summary>Carries the code and message of a failed result over to a result of any data type.</summary>
        public static Error ConvertErrorResult<TAny>(Result<TAny, int> result) => new Error(result.ErrorCode, result.Message);

        public static implicit operator Result<T>(Error error) => new Result<T>(error);
    }

    public class Error<E>
    {
        public Error(E code, string message)
        {
            Code = code;
            Message = message;
        }

        public E Code { get; }
        public string Message { get; }
    }

    public class Error : Error<int>
    {
        public Error(int code, string message) : base(code, message)
        {
        }
    }
}
