/*
 * Keeps BaseResult items in memory, matched by their Code, to meet IDataStore. Every operation
 * first awaits InitializeAsync, which creates an empty list once. The pull and sync calls do no
 * work and report success.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Symbols.Models;

namespace Symbols.Services
{
    public class MockDataStore : IDataStore<BaseResult>
    {
        /// <summary>
        /// Becomes true from AddItems' result, and later InitializeAsync calls then return at once.
        /// </summary>
        bool isInitialized;
        List<BaseResult> items;

        public async Task<bool> AddItemAsync(BaseResult item)
        {
            await InitializeAsync();

            items.Add(item);

            return await Task.FromResult(true);
        }

        public async Task<bool> UpdateItemAsync(BaseResult item)
        {
            await InitializeAsync();

            // With no match _item is null, Remove changes nothing, and the update acts as an add.
            var _item = items.Where((BaseResult arg) => arg.Code == item.Code).FirstOrDefault();

            items.Remove(_item);
            items.Add(item);

            return await Task.FromResult(true);
        }

        public async Task<bool> DeleteItemAsync(BaseResult item)
        {
            await InitializeAsync();

            var _item = items.Where((BaseResult arg) => arg.Code == item.Code).FirstOrDefault();
            items.Remove(_item);

            return await Task.FromResult(true);
        }

        public async Task<BaseResult> GetItemAsync(string id)
        {
            await InitializeAsync();

            // The id is compared with Code; null comes back when nothing matches.
            return await Task.FromResult(items.FirstOrDefault(s => s.Code == id));
        }

        public async Task<IEnumerable<BaseResult>> GetItemsAsync(bool forceRefresh = false)
        {
            await InitializeAsync();

            // Hands out the live list itself, and forceRefresh has no effect.
            return await Task.FromResult(items);
        }

        public Task<bool> PullLatestAsync()
        {
            return Task.FromResult(true);
        }

        public Task<bool> SyncAsync()
        {
            return Task.FromResult(true);
        }

        public async Task InitializeAsync()
        {
            if (isInitialized)
                return;

            isInitialized = await Task.Run(() =>
            {
                return AddItems();
            });
        }

        bool AddItems()
        {
            items = new List<BaseResult>();

            // This source list is empty, so the loop adds nothing and the store starts empty.
            var _items = new List<BaseResult>();

            foreach (var item in _items) {
                items.Add(item);
            }

            return true;
        }
    }
}
