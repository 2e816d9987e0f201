using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;

namespace StoreManager
{
    // Runs SQL on the master database (SQLite) and reads the current row by column name.
    public class SqlAdapter
    {
        private string connectionString;
        private IDataRecord row;

        public void setConnectionString(string _connectionString)
        {
            connectionString = _connectionString;
        }

        // returns the number of rows that _sql changed
        public int execute(string _sql, Dictionary<string, object> _parameters)
        {
            using (var connection = new SqliteConnection(connectionString))
            using (var command = prepare(connection, _sql, _parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        // calls _read once for each row that _sql selects, with that row current
        public void query(string _sql, Dictionary<string, object> _parameters, Action _read)
        {
            using (var connection = new SqliteConnection(connectionString))
            using (var command = prepare(connection, _sql, _parameters))
            using (var reader = command.ExecuteReader())
            {
                row = reader;
                while (reader.Read())
                {
                    _read();
                }
            }
        }

        private static SqliteCommand prepare(SqliteConnection _connection, string _sql, Dictionary<string, object> _parameters)
        {
            _connection.Open();
            var command = new SqliteCommand(_sql, _connection);
            foreach (var parameter in _parameters)
            {
                object value = parameter.Value is Enum ? Convert.ToInt32(parameter.Value) : parameter.Value;
                command.Parameters.AddWithValue(parameter.Key, value ?? DBNull.Value);
            }
            return command;
        }

        private object value(string _name)
        {
            object value = row[_name];
            return value is DBNull ? null : value;
        }

        private V? value<V>(string _name, Func<object, V> _convert) where V : struct
        {
            object value = this.value(_name);
            return value == null ? (V?)null : _convert(value);
        }

        public string String(string _name)
        {
            return value(_name)?.ToString();
        }

        public int? Integer(string _name)
        {
            return value(_name, Convert.ToInt32);
        }

        public short? Short(string _name)
        {
            return value(_name, Convert.ToInt16);
        }

        public bool? Bool(string _name)
        {
            return value(_name, Convert.ToBoolean);
        }

        public DateTime? Date(string _name)
        {
            return value(_name, Convert.ToDateTime);
        }
    }
}
