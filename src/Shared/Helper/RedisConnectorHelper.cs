/*
 * Keeps one process-wide Redis connection and stores values in it as JSON with an expiry.
 * InitializeRedis must run before any RedisConnectorHelper call, because Database reads Connection
 * on every use.
 */
using Newtonsoft.Json;
using StackExchange.Redis;
using System;

namespace Shared.Helper
{
    public static class RedisProvider
    {
        public static ConnectionMultiplexer Connection { get; private set; }

        public static void InitializeRedis()
        {
            // With abortConnect=false, Connect returns even when the server is down and keeps
            // retrying in the background. The default targets a local server.
            Connection = ConnectionMultiplexer.Connect(Environments.ReadAppSettings("RedisConnection", "127.0.0.1:6379,abortConnect=false"));
        }
    }

    public interface IRedisHelper
    {
        T Get<T>(string key);
        void Set<T>(string key, T value, int minutes);
        void Remove(string key);
    }

    /// <summary>
    /// Values are stored as JSON that names the object's own type where it differs from T, so a derived object comes back whole.
    /// </summary>
    public class RedisConnectorHelper : IRedisHelper
    {
        /// <summary>
        /// TypeNameHandling.Auto writes a $type entry only when the runtime type differs from the
        /// declared one.
        /// </summary>
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        private static IDatabase Database => RedisProvider.Connection.GetDatabase();

        public T Get<T>(string key)
        {
            var value = Database.StringGet(key);
            // A missing key or an empty stored string gives default(T), e.g. null for a class or 0
            // for an int.
            return value.IsNullOrEmpty ? default(T) : JsonConvert.DeserializeObject<T>(value, settings);
        }

        public void Set<T>(string key, T value, int minutes)
        {
            // Passing typeof(T) as the declared type lets Auto decide whether to write $type. The
            // key expires after the given minutes.
            Database.StringSet(key, JsonConvert.SerializeObject(value, typeof(T), settings), TimeSpan.FromMinutes(minutes));
        }

        public void Remove(string key)
        {
            Database.KeyDelete(key);
        }
    }
}
