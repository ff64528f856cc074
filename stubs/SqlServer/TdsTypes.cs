// Stand-in for SQL Server's data types on the wire: RPC parameter values in, result columns out (TDS 7.4).
using System;
using System.Data.Common;
using System.Globalization;
using System.Text;
using MySqlConnector;

namespace Elrovia.Stubs.SqlServer
{
    /// <summary>Reads the typed parameter values that SqlClient sends with an RPC request.</summary>
    public static class TdsValues
    {
        private static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        /// <summary>Reads TYPE_INFO and the value that follows it; null for a NULL value.</summary>
        public static object Read(TdsReader r)
        {
            byte type = r.Byte();
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                case 0x6F: // DATETIMN
                case 0x24: // GUID
                    r.Byte();
                    return ReadFixed(r, type, r.Byte());
                case 0x6A: // DECIMALN
                case 0x6C: // NUMERICN
                    r.Byte();
                    r.Byte();
                    int scale = r.Byte();
                    return ReadDecimal(r, scale, r.Byte());
                case 0x28: // DATEN
                    return r.Byte() == 0 ? null : (object)ReadDate(r);
                case 0x2A: // DATETIME2N
                    return ReadDateTime2(r, r.Byte(), r.Byte());
                case 0xA7: // BIGVARCHAR
                case 0xAF: // BIGCHAR
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                case 0xA5: // BIGVARBINARY
                case 0xAD: // BIGBINARY
                    bool max = r.UShort() == 0xFFFF, binary = type == 0xA5 || type == 0xAD;
                    if (!binary)
                    {
                        // The collation is skipped: varchar values are always decoded with code
                        // page 1252, where SQL Server uses the collation sent.
                        r.Bytes(5); // collation
                    }
                    int length = max ? 0 : r.UShort();
                    byte[] bytes = max ? r.Plp() : length == 0xFFFF ? null : r.Bytes(length);
                    return bytes == null || binary ? bytes
                        : type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(bytes)
                        : (object)Encoding.GetEncoding(1252).GetString(bytes);
                // Types not listed here, such as money, time, datetimeoffset or xml, give an
                // error, though SQL Server accepts them.
                default:
                    throw new NotSupportedException($"Parameter type 0x{type:X2} is not supported.");
            }
        }

        private static object ReadFixed(TdsReader r, byte type, int length)
        {
            if (length == 0)
            {
                return null;
            }
            switch (type)
            {
                case 0x26:
                    return length == 1 ? r.Byte() : length == 2 ? (short)r.UShort() : length == 4 ? r.Int() : (object)r.Long();
                case 0x68:
                    return r.Byte() != 0;
                case 0x6D:
                    return length == 4 ? BitConverter.ToSingle(r.Bytes(4), 0) : (object)BitConverter.ToDouble(r.Bytes(8), 0);
                case 0x24:
                    return new Guid(r.Bytes(16));
                default: // DATETIMN: days since 1900 and 1/300 s, or smalldatetime: days and minutes
                    return length == 4
                        ? Base1900.AddDays(r.UShort()).AddMinutes(r.UShort())
                        : Base1900.AddDays(r.Int()).AddMilliseconds((long)((uint)r.Int() / 0.3 + 0.5));
            }
        }

        /// <summary>Sign byte, then the value * 10^scale as a little-endian integer.</summary>
        private static object ReadDecimal(TdsReader r, int scale, int length)
        {
            if (length == 0)
            {
                return null;
            }
            bool positive = r.Byte() == 1;
            var b = new byte[16];
            Buffer.BlockCopy(r.Bytes(length - 1), 0, b, 0, length - 1);
            return new decimal(BitConverter.ToInt32(b, 0), BitConverter.ToInt32(b, 4), BitConverter.ToInt32(b, 8), !positive, (byte)scale);
        }

        /// <summary>Days since 0001-01-01 in 3 bytes.</summary>
        private static DateTime ReadDate(TdsReader r) => DateTime.MinValue.AddDays(r.UShort() | r.Byte() << 16);

        /// <summary>Time of day in 10^-scale seconds (3 to 5 bytes), then the date.</summary>
        private static object ReadDateTime2(TdsReader r, int scale, int length)
        {
            if (length == 0)
            {
                return null;
            }
            long units = 0;
            for (int i = 0; i < length - 3; i++)
            {
                units |= (long)r.Byte() << (8 * i);
            }
            for (; scale < 7; scale++)
            {
                units *= 10;
            }
            return ReadDate(r).AddTicks(units);
        }
    }

    /// <summary>One result column: the TDS type chosen for a MariaDB column, its metadata and its values.</summary>
    public class TdsColumn
    {
        private const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, DecimalN = 0x6A, DateTime2N = 0x2A, GuidType = 0x24,
            NVarChar = 0xE7, VarBinary = 0xA5;
        private const int Max = 0xFFFF;

        private string _name;
        private byte _type, _precision, _scale;
        private int _size;

        public static TdsColumn[] Of(MySqlDataReader reader)
        {
            var schema = reader.GetColumnSchema();
            var columns = new TdsColumn[schema.Count];
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i] = Map(schema[i], reader.GetFieldType(i));
            }
            return columns;
        }

        private static TdsColumn Map(DbColumn c, Type type)
        {
            var column = new TdsColumn { _name = c.ColumnName, _type = IntN };
            long size = c.ColumnSize ?? int.MaxValue;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                    column._type = BitN;
                    column._size = 1;
                    break;
                case TypeCode.Byte:
                    column._size = 1;
                    break;
                case TypeCode.SByte:
                case TypeCode.Int16:
                    column._size = 2;
                    break;
                case TypeCode.UInt16:
                case TypeCode.Int32:
                    column._size = 4;
                    break;
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    column._size = 8;
                    break;
                case TypeCode.Single:
                case TypeCode.Double:
                    column._type = FltN;
                    column._size = type == typeof(float) ? 4 : 8;
                    break;
                case TypeCode.Decimal:
                    // DECIMAL(1,0) is what SqlRewriter turns CAST(... AS bit) into.
                    bool bit = c.NumericPrecision == 1 && c.NumericScale == 0;
                    column._type = bit ? BitN : DecimalN;
                    column._size = bit ? 1 : 17;
                    column._precision = (byte)Math.Min(c.NumericPrecision ?? 38, 38);
                    // Scale is capped at 28, the most a .NET decimal holds, while SQL Server
                    // allows up to 38.
                    column._scale = (byte)Math.Min(c.NumericScale ?? 0, 28);
                    break;
                case TypeCode.DateTime:
                    // Every date and time column is sent as datetime2(7), where SQL Server sends
                    // the declared type, such as datetime or date.
                    column._type = DateTime2N;
                    column._scale = 7;
                    break;
                default:
                    // Text of every kind is sent as nvarchar, nvarchar(4000) up to 4000 characters
                    // and nvarchar(max) above; SQL Server keeps varchar and char.
                    column._type = type == typeof(Guid) ? GuidType : type == typeof(byte[]) ? VarBinary : NVarChar;
                    column._size = column._type == GuidType ? 16 : size <= (column._type == VarBinary ? 8000 : 4000) ? 8000 : Max;
                    break;
            }
            return column;
        }

        /// <summary>COLMETADATA for a result set.</summary>
        public static void WriteMetadata(TdsWriter w, TdsColumn[] columns)
        {
            w.Byte(0x81);
            w.UShort(columns.Length);
            foreach (var c in columns)
            {
                w.Int(0);
                // Every column is reported nullable, whatever MariaDB's column allows, unlike SQL
                // Server.
                w.UShort(0x0009); // nullable, read/write unknown
                w.Byte(c._type);
                switch (c._type)
                {
                    case DateTime2N:
                        w.Byte(c._scale);
                        break;
                    case NVarChar:
                    case VarBinary:
                        w.UShort(c._size);
                        if (c._type == NVarChar)
                        {
                            w.Bytes(TdsWriter.Collation);
                        }
                        break;
                    default:
                        w.Byte(c._size);
                        if (c._type == DecimalN)
                        {
                            w.Byte(c._precision);
                            w.Byte(c._scale);
                        }
                        break;
                }
                w.BVarChar(c._name);
            }
        }

        /// <summary>ROW with the current values of the reader.</summary>
        public static void WriteRow(TdsWriter w, TdsColumn[] columns, MySqlDataReader reader)
        {
            w.Byte(0xD1);
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i].WriteValue(w, reader.IsDBNull(i) ? null : reader.GetValue(i));
            }
        }

        private void WriteValue(TdsWriter w, object value)
        {
            if (value == null)
            {
                if (_size == Max)
                {
                    w.Long(-1);
                }
                else if (_type == NVarChar || _type == VarBinary)
                {
                    w.UShort(Max);
                }
                else
                {
                    w.Byte(0);
                }
                return;
            }
            switch (_type)
            {
                case IntN:
                    w.Byte(_size);
                    long n = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                    for (int i = 0; i < _size; i++, n >>= 8)
                    {
                        w.Byte((int)n);
                    }
                    break;
                case BitN:
                    w.Byte(1);
                    w.Byte(Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? 1 : 0);
                    break;
                case FltN:
                    w.Byte(_size);
                    w.Bytes(_size == 4 ? BitConverter.GetBytes(Convert.ToSingle(value)) : BitConverter.GetBytes(Convert.ToDouble(value)));
                    break;
                case DecimalN:
                    WriteDecimal(w, (decimal)value, _scale);
                    break;
                case DateTime2N:
                    var d = (DateTime)value;
                    w.Byte(8);
                    w.Int((int)d.TimeOfDay.Ticks);
                    w.Byte((int)(d.TimeOfDay.Ticks >> 32));
                    w.UShort(d.Date.Subtract(DateTime.MinValue).Days);
                    w.Byte(d.Date.Subtract(DateTime.MinValue).Days >> 16);
                    break;
                case GuidType:
                    w.Byte(16);
                    w.Bytes(((Guid)value).ToByteArray());
                    break;
                default:
                    byte[] bytes = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    if (_size == Max)
                    {
                        w.Plp(bytes);
                    }
                    else
                    {
                        w.UShort(bytes.Length);
                        w.Bytes(bytes);
                    }
                    break;
            }
        }

        /// <summary>DECIMALN value: sign byte and the 128-bit integer value * 10^scale.</summary>
        private static void WriteDecimal(TdsWriter w, decimal value, int scale)
        {
            int[] bits = decimal.GetBits(Math.Round(value, scale));
            ulong low = (uint)bits[0] | (ulong)(uint)bits[1] << 32, high = (uint)bits[2];
            for (int s = (bits[3] >> 16) & 0xFF; s < scale; s++)
            {
                ulong a = (low & 0xFFFFFFFF) * 10, b = (low >> 32) * 10 + (a >> 32);
                low = (a & 0xFFFFFFFF) | b << 32;
                high = high * 10 + (b >> 32);
            }
            // The value is always sent in the 17-byte form, while SQL Server sizes it by precision
            // (5, 9, 13 or 17 bytes).
            w.Byte(17);
            w.Byte(bits[3] < 0 ? 0 : 1);
            w.Long((long)low);
            w.Long((long)high);
        }
    }
}
