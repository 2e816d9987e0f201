using ApplicationManager;
using System.Collections.Generic;
using System.Linq;

namespace StoreManager
{
    // One table (dataObj) of records T: the subclass names its keys and columns, this class writes the SQL.
    public abstract class BaseStoreManager<T> where T : new()
    {
        private class Field
        {
            public string name;
            public object value;
            public bool given; // false: the database numbers it, left out of an insert while null
        }

        protected string dataObj;
        protected SqlAdapter dbAdapter;
        private readonly List<Field> keys = new List<Field>();
        private readonly List<Field> parameters = new List<Field>();

        protected abstract void setPrimaryKeys(object _keys);
        protected abstract void setPrimaryKeys(T _object);
        protected abstract void read(T _object);
        protected abstract void setParams(T _object);

        protected void addPrimaryKey(string _name, object _value, bool _given = true)
        {
            keys.Add(new Field { name = _name, value = _value, given = _given });
        }

        protected void addParameter(string _name, object _value)
        {
            parameters.Add(new Field { name = _name, value = _value, given = true });
        }

        public virtual object[] getPrimaryKeys(T _object)
        {
            clear();
            setPrimaryKeys(_object);
            return keys.Select(x => x.value).ToArray();
        }

        public virtual void setSessionInfo(SessionInfo _sessionInfo)
        {
        }

        public T get(object _keys)
        {
            clear();
            setPrimaryKeys(_keys);
            var values = new Dictionary<string, object>();
            return select(" WHERE " + match(keys, values), values).FirstOrDefault();
        }

        public List<T> qry()
        {
            return qry(null);
        }

        public List<T> qry(Filter _filter)
        {
            if (_filter == null || _filter.conditions.Count == 0)
            {
                return select("", new Dictionary<string, object>());
            }
            return select(" WHERE " + string.Join(" AND ", _filter.conditions), _filter.parameters);
        }

        // updates the row whose key is there, else inserts one
        public string set(T _object)
        {
            clear();
            setParams(_object);
            var values = new Dictionary<string, object>();
            int rows = 0;
            if (keys.All(x => x.value != null))
            {
                string columns = string.Join(", ", parameters.Select(x => quote(x.name) + " = " + parameter(values, x.value)));
                rows = dbAdapter.execute(string.Format("UPDATE {0} SET {1} WHERE {2}", quote(dataObj), columns, match(keys, values)), values);
            }
            if (rows == 0)
            {
                values.Clear();
                var fields = keys.Where(x => x.given || x.value != null).Concat(parameters).ToList();
                rows = dbAdapter.execute(string.Format("INSERT INTO {0} ({1}) VALUES ({2})", quote(dataObj),
                    string.Join(", ", fields.Select(x => quote(x.name))),
                    string.Join(", ", fields.Select(x => parameter(values, x.value)))), values);
            }
            return rows.ToString();
        }

        public int delete(T _object)
        {
            clear();
            setPrimaryKeys(_object);
            var values = new Dictionary<string, object>();
            return dbAdapter.execute(string.Format("DELETE FROM {0} WHERE {1}", quote(dataObj), match(keys, values)), values);
        }

        public string masterRef(object _object)
        {
            return string.Join("/", getPrimaryKeys((T)_object));
        }

        private List<T> select(string _where, Dictionary<string, object> _values)
        {
            var result = new List<T>();
            dbAdapter.query("SELECT * FROM " + quote(dataObj) + _where, _values, () =>
            {
                T item = new T();
                read(item);
                result.Add(item);
            });
            return result;
        }

        private void clear()
        {
            keys.Clear();
            parameters.Clear();
        }

        private static string match(List<Field> _fields, Dictionary<string, object> _values)
        {
            return string.Join(" AND ", _fields.Select(x => quote(x.name) + " = " + parameter(_values, x.value)));
        }

        private static string parameter(Dictionary<string, object> _values, object _value)
        {
            string name = "@p" + _values.Count;
            _values.Add(name, _value);
            return name;
        }

        private static string quote(string _name)
        {
            return "\"" + _name + "\"";
        }
    }
}
