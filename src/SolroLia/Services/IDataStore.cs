/*
 * Generic async store for items of T: add, update, delete or get one by string id, or list all,
 * optionally forcing a refresh.
 */
using System.Collections.Generic;

namespace SolroLia.Services
{
    public interface IDataStore<T>
    {
        Task<bool> AddItemAsync(T item);

        Task<bool> UpdateItemAsync(T item);

        Task<bool> DeleteItemAsync(String id);

        Task<T> GetItemAsync(String id);

        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
    }
}
