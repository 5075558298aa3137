/*
 * Adds name lookup to an ArrayList of parameters, using a linear, case-sensitive scan that stops
 * at the first match.
 */
using System.Collections;
using System.Data;
using System.Linq;

namespace UIComponents.HelperClasses.DataClient
{
    /// <summary>
    /// The parameters of a TELBEZO_A_SqlCommand, found by position or by name.
    /// </summary>
    public class DataParameterCollection : ArrayList, IDataParameterCollection
    {
        public object this[string parameterName]
        {
            // An unknown name yields -1, which the ArrayList indexer rejects with
            // ArgumentOutOfRangeException; RemoveAt by name does the same.
            get => this[IndexOf(parameterName)];
            set => this[IndexOf(parameterName)] = value;
        }

        public bool Contains(string parameterName) => IndexOf(parameterName) >= 0;

        public int IndexOf(string parameterName)
        {
            // Each item must be an IDataParameter, or the cast throws InvalidCastException.
            for (int i = 0; i < Count; i++)
                if (((IDataParameter)this[i]).ParameterName == parameterName)
                    return i;
            return -1;
        }

        public void RemoveAt(string parameterName) => RemoveAt(IndexOf(parameterName));
    }
}
