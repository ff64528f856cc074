// Stand-in for the host's data reader wrapper (the host program is not here): DBNull reads as null.
using System;
using System.Data;

namespace Basis.DataLayer
{
    public class NullableDataReader : IDisposable
    {
        private readonly IDataReader _Reader;

        internal NullableDataReader(IDataReader reader)
        {
            _Reader = reader;
        }

        public bool Read()
        {
            return _Reader.Read();
        }

        public string GetString(string column)
        {
            return (string)GetValue(column);
        }

        public object GetValue(string column)
        {
            object value = _Reader[column];
            return value is DBNull ? null : value;
        }

        public void Dispose()
        {
            _Reader.Dispose();
        }
    }
}
