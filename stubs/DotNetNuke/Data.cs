// Stand-in of the DNN Platform API (the host, not rebuilt): the DAL2 repository, kept in memory
// for the life of the process. Rows are stored and handed out as copies, as a database does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace DotNetNuke.ComponentModel.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyAttribute(string columnName)
        {
            ColumnName = columnName;
        }

        public string ColumnName { get; set; }

        public bool AutoIncrement { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ScopeAttribute : Attribute
    {
        public ScopeAttribute(string scope)
        {
            Scope = scope;
        }

        public string Scope { get; set; }
    }
}

namespace DotNetNuke.Data
{
    public interface IDataContext : IDisposable
    {
        IRepository<T> GetRepository<T>() where T : class;
    }

    public interface IRepository<T> where T : class
    {
        void Insert(T item);

        void Update(T item);

        void Delete(T item);

        IEnumerable<T> Get<TScopeType>(TScopeType scopeValue);

        T GetById<TProperty, TScopeType>(TProperty id, TScopeType scopeValue);
    }

    public class DataContext : IDataContext
    {
        private static readonly Dictionary<Type, object> tables = new Dictionary<Type, object>();

        public static IDataContext Instance()
        {
            return new DataContext();
        }

        public IRepository<T> GetRepository<T>() where T : class
        {
            lock (tables)
            {
                object table;
                if (!tables.TryGetValue(typeof(T), out table))
                {
                    table = tables[typeof(T)] = new Repository<T>();
                }
                return (IRepository<T>)table;
            }
        }

        /// <summary>
        /// Nothing is released here: the tables are static and outlive every context. DNN's data
        /// context disposes its database connection at this point.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>One table: keyed by the type's [PrimaryKey] and scoped by its [Scope].</summary>
    internal class Repository<T> : IRepository<T> where T : class
    {
        private static readonly MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private readonly List<T> rows = new List<T>();
        private readonly PropertyInfo key;
        private readonly PropertyInfo scope;
        private readonly bool autoIncrement;
        private int lastId;

        public Repository()
        {
            var primaryKey = typeof(T).GetCustomAttribute<PrimaryKeyAttribute>();
            key = typeof(T).GetProperty(primaryKey.ColumnName);
            autoIncrement = primaryKey.AutoIncrement;
            // A type without [Scope] fails here with a NullReferenceException. DNN's repository
            // also serves types that have no scope.
            scope = typeof(T).GetProperty(typeof(T).GetCustomAttribute<ScopeAttribute>().Scope);
        }

        public void Insert(T item)
        {
            lock (rows)
            {
                if (autoIncrement)
                {
                    key.SetValue(item, ++lastId);
                }
                // Without AutoIncrement, a second row with the same key is simply added. A
                // database's primary key would reject it.
                rows.Add(Copy(item));
            }
        }

        public void Update(T item)
        {
            lock (rows)
            {
                int index = IndexOf(key.GetValue(item));
                if (index >= 0)
                {
                    rows[index] = Copy(item);
                }
            }
        }

        public void Delete(T item)
        {
            lock (rows)
            {
                int index = IndexOf(key.GetValue(item));
                if (index >= 0)
                {
                    rows.RemoveAt(index);
                }
            }
        }

        public IEnumerable<T> Get<TScopeType>(TScopeType scopeValue)
        {
            lock (rows)
            {
                return rows.Where(row => Equals(scope.GetValue(row), scopeValue)).Select(Copy).ToList();
            }
        }

        public T GetById<TProperty, TScopeType>(TProperty id, TScopeType scopeValue)
        {
            return Get(scopeValue).FirstOrDefault(row => Equals(key.GetValue(row), id));
        }

        private int IndexOf(object id)
        {
            return rows.FindIndex(row => Equals(key.GetValue(row), id));
        }

        private static T Copy(T row)
        {
            return (T)clone.Invoke(row, null);
        }
    }
}
