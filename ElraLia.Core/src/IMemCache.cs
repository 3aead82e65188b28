/*
 * Contract for a keyed in-memory cache whose async Add and Get accept an optional encryption key;
 * Get only returns class types.
 */
using System;
using System.Threading.Tasks;

namespace ElraLia.Core
{
    public interface IMemCache
    {
        Task Add<T>(string key, T value, DateTime? expiration, byte[] encryptionKey = null);

        Task<T> Get<T>(string key, byte[] encryptionKey = null) where T : class;

        void Remove(string key);

        bool Contains(string key);
    }
}
