// Jalmenex.Base.Db: the maker's base library's storage contracts, written here from their callers and implementers.
using System.Collections.Generic;

namespace Jalmenex.Base.Db
{
    /// <summary>
    /// A model exposing a settable key of type TId.
    /// </summary>
    public interface IBaseData<TId>
    {
        TId Id { get; set; }
    }

    public interface IDbManager
    {
        bool IsClosed();
        Result<bool> Open();
        void Close();
    }

    /// <summary>
    /// Every operation reports success or failure through a Result instead of a bare value.
    /// </summary>
    public interface IDbRWManager<T, TId>
    {
        Result<TId> Create(T model);
        Result<int> Create(IEnumerable<T> models);
        Result<TId> Edit(T model);
        Result<int> Edit(IEnumerable<T> models);
        Result<T> Get(TId id);
        Result<IEnumerable<T>> GetAll();
        Result<int> Remove(TId id);
        Result<int> RemoveAll();
        Result<int> Count();
    }

    /// <summary>
    /// Joins open and close with the read-write operations and adds transaction control. Replace
    /// takes a transaction flag that defaults to true.
    /// </summary>
    public interface IDbManager<T, TId> : IDbManager, IDbRWManager<T, TId>
    {
        Result<bool> BeginTransaction();
        Result<bool> CommitTransaction();
        Result<bool> CancelTransaction();
        Result<int> Replace(IEnumerable<T> data, bool transaction = true);
    }

    public interface IDbAsyncManager<T, TId>
    {
    }
}
