/*
 * Presents an already fetched DataTable as an IDataReader by passing every member on to a
 * DataTableReader created from it, so code written for a provider reader can read the table row by
 * row.
 */
using System;
using System.Data;

namespace UIComponents.HelperClasses.DataClient
{
    /// <summary>
    /// A forward-only reader over the table the 32-bit helper sent back.
    /// </summary>
    public class TELBEZO_A_IDataReader : IDataReader
    {
        /// <summary>
        /// The only state, and every member below delegates to it, so position and closed state
        /// belong to the DataTableReader. It is made once and never reset, so the rows can be read
        /// through only once.
        /// </summary>
        private readonly DataTableReader _reader;

        public TELBEZO_A_IDataReader(DataTable dataTable)
        {
            // A null table throws NullReferenceException here, since CreateDataReader is called on
            // it.
            _reader = dataTable.CreateDataReader();
        }

        /// <summary>
        /// Both indexers read the current row, so Read must have returned true first.
        /// </summary>
        public object this[int i] => _reader[i];
        public object this[string name] => _reader[name];
        public int Depth => _reader.Depth;
        public bool IsClosed => _reader.IsClosed;
        public int RecordsAffected => _reader.RecordsAffected;
        public int FieldCount => _reader.FieldCount;

        public void Close() => _reader.Close();
        public void Dispose() => _reader.Dispose();
        public bool GetBoolean(int i) => _reader.GetBoolean(i);
        public byte GetByte(int i) => _reader.GetByte(i);
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => _reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        public char GetChar(int i) => _reader.GetChar(i);
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => _reader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        /// <summary>
        /// Goes through the IDataRecord interface so the result comes back typed as IDataReader.
        /// </summary>
        public IDataReader GetData(int i) => ((IDataRecord)_reader).GetData(i);
        public string GetDataTypeName(int i) => _reader.GetDataTypeName(i);
        public DateTime GetDateTime(int i) => _reader.GetDateTime(i);
        public decimal GetDecimal(int i) => _reader.GetDecimal(i);
        public double GetDouble(int i) => _reader.GetDouble(i);
        public Type GetFieldType(int i) => _reader.GetFieldType(i);
        public float GetFloat(int i) => _reader.GetFloat(i);
        public Guid GetGuid(int i) => _reader.GetGuid(i);
        public short GetInt16(int i) => _reader.GetInt16(i);
        public int GetInt32(int i) => _reader.GetInt32(i);
        public long GetInt64(int i) => _reader.GetInt64(i);
        public string GetName(int i) => _reader.GetName(i);
        public int GetOrdinal(string name) => _reader.GetOrdinal(name);
        public DataTable GetSchemaTable() => _reader.GetSchemaTable();
        public string GetString(int i) => _reader.GetString(i);
        public object GetValue(int i) => _reader.GetValue(i);
        public int GetValues(object[] values) => _reader.GetValues(values);
        public bool IsDBNull(int i) => _reader.IsDBNull(i);
        /// <summary>
        /// A reader made from one DataTable has a single result set, so this returns false.
        /// </summary>
        public bool NextResult() => _reader.NextResult();
        public bool Read() => _reader.Read();
    }
}
