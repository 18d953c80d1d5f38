/*
 * Holds one instance of each Table subclass, keyed by its exact type, for the lifetime of this
 * component. Awake publishes the component as instance. AddTable builds and initializes a table,
 * and GetTable returns it or null. OnDestroy calls Destroy on every held table before clearing
 * instance.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace RenriVo.Base
{
    public class TableManager : MonoBehaviour
    {
        public static TableManager instance;

        private Dictionary<Type, Table> _tables = new Dictionary<Type, Table>();

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            foreach (KeyValuePair<Type, Table> kv in _tables)
            {
                kv.Value.Destroy();
            }
            instance = null;
        }

        /// <summary>
        /// Destroys and drops any table already held for T. The new table is registered before Init
        /// runs, so GetTable already returns it during Init.
        /// </summary>
        public void AddTable<T>() where T : Table, new()
        {
            System.Type type = typeof(T);

            Table table;
            if (_tables.TryGetValue(type, out table))
            {
                table.Destroy();
                _tables.Remove(type);
            }

            table = new T();
            _tables.Add(type, table);
            table.Init();
        }

        public T GetTable<T>() where T : Table
        {
            Table table;
            if (_tables.TryGetValue(typeof(T), out table))
            {
                return table as T;
            }
            return default(T);
        }
    }

}
