/*
 * Keeps a process-wide key/value store in a static dictionary guarded by a static lock, so every
 * Cache instance sees the same entries. InitilizeCache has to run first: until then the dictionary
 * is null, so Insert and Delete do nothing and Get returns null. GetKey turns a database command
 * into a hashed key that callers can use with Insert and Get.
 */
using CoreComponents.Models;
using DataModels.Security;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography;

namespace UIComponents.HelperClasses
{
    public class Cache
    {
        /// <summary>
        /// Shared by all instances and null until InitilizeCache assigns it.
        /// </summary>
        static Dictionary<string, object> dataStore = null;
        static object obj = new object();

        public Cache()
        {
        }

        /// <summary>
        /// Swaps in a new empty dictionary, so calling it again drops every earlier entry, and then
        /// returns GlobalConfigurations.Default.
        /// </summary>
        public static GlobalConfigurations InitilizeCache()
        {
            dataStore = new Dictionary<string, object>();
            return GlobalConfigurations.Default;
        }

        public void Insert(string key, object _value)
        {
            lock (obj)
            {
                // The first value stored under a key wins, and inserting a duplicate key is
                // silently ignored rather than overwriting it.
                if (dataStore != null && !dataStore.ContainsKey(key))
                    dataStore.Add(key, _value);
            }
        }

        public void Delete(string key)
        {
            lock (obj)
            {
                if (dataStore != null && dataStore.ContainsKey(key))
                    dataStore.Remove(key);
            }
        }

        public string GetKey(IDbCommand command)
        {
            List<DbParameter> collections = new List<DbParameter>();
            foreach (DbParameter param in command.Parameters)
                collections.Add(param);
            // The key is the command text followed by name+value pairs joined with "$", skipping
            // DBNull values. For example, "SELECT x" with @a=1, @b=DBNull and @c=2 gives "SELECT
            // x@a1$@c2" before hashing, so a DBNull parameter and an absent one yield the same
            // key.
            string key = command.CommandText + String.Join("$",
                                                      collections.Where(s => s.Value != DBNull.Value).Select(s => s.ParameterName + s.Value.ToString()).ToList());
            return DataTransformation.Hash(key);
        }

        /// <summary>
        /// Reads under the lock, and returns null both for a missing key and for a stored
        /// null.
        /// </summary>
        public object Get(string key)
        {
            lock (obj)
            {
                if (dataStore != null && dataStore.ContainsKey(key))
                    return dataStore[key];
                else return null;
            }
        }
    }
}
