using System.Collections.Generic;

namespace StoreManager
{
    // The conditions of a query, joined by AND; a value is passed as a parameter.
    public class Filter
    {
        internal readonly List<string> conditions = new List<string>();
        internal readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void add(string _condition)
        {
            conditions.Add(_condition);
        }

        public void add(string _field, string _operator, object _value)
        {
            string name = "@f" + parameters.Count;
            parameters.Add(name, _value);
            add(string.Format("\"{0}\" {1} {2}", _field, _operator, name));
        }
    }
}
