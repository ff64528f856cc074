// Stand-in for SQL Server's wire protocol (TDS 7.4): packets, request fields and response tokens.
using System;
using System.IO;
using System.Text;

namespace Elrovia.Stubs.SqlServer
{
    /// <summary>Reads the fields of one client message (little-endian, UTF-16 strings).</summary>
    public class TdsReader
    {
        private readonly byte[] _data;
        private int _pos;

        public TdsReader(byte[] data)
        {
            _data = data;
        }

        public bool AtEnd => _pos >= _data.Length;
        public byte Peek() => _data[_pos];
        public byte Byte() => _data[_pos++];
        public ushort UShort() => (ushort)(Byte() | Byte() << 8);
        public int Int() => UShort() | UShort() << 16;
        public long Long() => (uint)Int() | (long)Int() << 32;

        public byte[] Bytes(int count)
        {
            var b = new byte[count];
            Buffer.BlockCopy(_data, _pos, b, 0, count);
            _pos += count;
            return b;
        }

        public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
        public string BVarChar() => Unicode(Byte());
        public string Rest() => Unicode((_data.Length - _pos) / 2);

        /// <summary>A LOGIN7 field: offset and character count at the given position of the message.</summary>
        public byte[] Field(int at) => new TdsReader(_data) { _pos = at }.FieldBytes();

        private byte[] FieldBytes()
        {
            int offset = UShort(), chars = UShort();
            _pos = offset;
            return Bytes(chars * 2);
        }

        /// <summary>Skips ALL_HEADERS (transaction descriptor, notifications) in front of a request.</summary>
        public void SkipAllHeaders()
        {
            // The headers are skipped unread, so a request's transaction descriptor and any query
            // notification request have no effect here, unlike SQL Server.
            _pos += BitConverter.ToInt32(_data, _pos);
        }

        /// <summary>A partially length-prefixed value: chunks until a zero chunk; null for PLP NULL.</summary>
        public byte[] Plp()
        {
            if (Long() == -1)
            {
                return null;
            }
            var ms = new MemoryStream();
            for (int n; (n = Int()) != 0;)
            {
                ms.Write(Bytes(n), 0, n);
            }
            return ms.ToArray();
        }

        /// <summary>Reads one whole message (all packets up to end-of-message); null when the client has gone.</summary>
        public static byte[] ReadMessage(Stream stream, out byte type, out byte status)
        {
            var ms = new MemoryStream();
            var head = new byte[8];
            type = status = 0;
            do
            {
                if (!ReadFully(stream, head, 8))
                {
                    return null;
                }
                var body = new byte[(head[2] << 8 | head[3]) - 8];
                if (!ReadFully(stream, body, body.Length))
                {
                    return null;
                }
                ms.Write(body, 0, body.Length);
                type = head[0];
                status |= head[1];
            }
            while ((head[1] & 1) == 0);
            return ms.ToArray();
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            for (int got = 0, n; got < count; got += n)
            {
                if ((n = stream.Read(buffer, got, count - got)) == 0)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>Builds response tokens and sends them as packets of the negotiated size.</summary>
    public class TdsWriter
    {
        public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        public const int More = 0x01, Error = 0x02, Count = 0x10, Attention = 0x20;

        private readonly Stream _stream;
        private readonly MemoryStream _buf = new MemoryStream();
        private readonly int _spid;
        private byte _packetId;

        public TdsWriter(Stream stream, int spid)
        {
            _stream = stream;
            _spid = spid;
        }

        public int PacketSize { get; set; } = 4096;

        /// <summary>SQL_Latin1_General_CP1_CI_AS: the collation of every character column and of the session.</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public void Byte(int b) => _buf.WriteByte((byte)b);
        public void Bytes(byte[] b) => _buf.Write(b, 0, b.Length);
        public void UShort(int v) { Byte(v); Byte(v >> 8); }
        public void Int(int v) { UShort(v); UShort(v >> 16); }
        public void Long(long v) { Int((int)v); Int((int)(v >> 32)); }
        public void Unicode(string s) => Bytes(Encoding.Unicode.GetBytes(s));
        public void BVarChar(string s) { Byte(s.Length); Unicode(s); }
        public void UsVarChar(string s) { UShort(s.Length); Unicode(s); }

        /// <summary>A value in PLP form: total length, one chunk, terminator.</summary>
        public void Plp(byte[] b)
        {
            Long(b.Length);
            if (b.Length > 0)
            {
                Int(b.Length);
                Bytes(b);
            }
            Int(0);
        }

        public void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UShort(3 + newValue.Length + oldValue.Length);
            Byte(type);
            Byte(newValue.Length);
            Bytes(newValue);
            Byte(oldValue.Length);
            Bytes(oldValue);
        }

        /// <summary>ENVCHANGE with B_VARCHAR values (database, packet size).</summary>
        public void EnvChange(int type, string newValue, string oldValue)
        {
            Byte(0xE3);
            UShort(3 + 2 * (newValue.Length + oldValue.Length));
            Byte(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void DoneToken(byte token, int status, int command, long count)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            Long(count);
        }

        public void ErrorToken(int number, string message)
        {
            const string server = "Elrovia";
            Byte(0xAA);
            UShort(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4);
            Int(number);
            Byte(1);
            Byte(16);
            UsVarChar(message);
            BVarChar(server);
            BVarChar("");
            Int(1);
        }

        /// <summary>Sends all whole packets; with <paramref name="last"/> also the rest, marked end-of-message.</summary>
        public void Flush(bool last, byte type = 0x04)
        {
            byte[] data = _buf.GetBuffer();
            int length = (int)_buf.Length, offset = 0, max = PacketSize - 8;
            for (; length - offset > max; offset += max)
            {
                Send(type, data, offset, max, false);
            }
            if (last && length > offset)
            {
                Send(type, data, offset, length - offset, true);
                offset = length;
            }
            Buffer.BlockCopy(data, offset, data, 0, length - offset);
            _buf.SetLength(length - offset);
        }

        private void Send(byte type, byte[] data, int offset, int count, bool last)
        {
            var packet = new byte[count + 8];
            packet[0] = type;
            packet[1] = (byte)(last ? 1 : 0);
            packet[2] = (byte)((count + 8) >> 8);
            packet[3] = (byte)(count + 8);
            packet[4] = (byte)(_spid >> 8);
            packet[5] = (byte)_spid;
            packet[6] = ++_packetId;
            Buffer.BlockCopy(data, offset, packet, 8, count);
            _stream.Write(packet, 0, packet.Length);
        }
    }
}
