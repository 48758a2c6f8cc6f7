// Stand-in for msgpack-cs's MsgPackReader: reads one item header at a time from a stream. After
// Read(), Type names the item; numbers are in the Value* properties, raw bytes and the element
// count of arrays and maps in Length (the raw bytes are then read with ReadValueRaw).
using System;
using System.IO;
using System.Text;

namespace MsgPack
{
	public class MsgPackReader
	{
		private readonly Stream strm;
		private readonly byte[] tmp = new byte[8];

		public MsgPackReader(Stream strm)
		{
			this.strm = strm;
		}

		public TypePrefixes Type { get; private set; }

		public bool ValueBoolean { get; private set; }
		public uint Length { get; private set; }

		public uint ValueUnsigned { get; private set; }
		public ulong ValueUnsigned64 { get; private set; }

		public int ValueSigned { get; private set; }
		public long ValueSigned64 { get; private set; }

		public float ValueFloat { get; private set; }
		public double ValueDouble { get; private set; }

		public bool IsSigned()		{ return this.Type == TypePrefixes.NegativeFixNum || this.Type == TypePrefixes.PositiveFixNum || this.Type == TypePrefixes.Int8 || this.Type == TypePrefixes.Int16 || this.Type == TypePrefixes.Int32; }
		public bool IsSigned64()	{ return this.Type == TypePrefixes.Int64; }
		public bool IsUnsigned()	{ return this.Type == TypePrefixes.UInt8 || this.Type == TypePrefixes.UInt16 || this.Type == TypePrefixes.UInt32; }
		public bool IsUnsigned64()	{ return this.Type == TypePrefixes.UInt64; }
		public bool IsBoolean()		{ return this.Type == TypePrefixes.True || this.Type == TypePrefixes.False; }
		public bool IsRaw()			{ return this.Type == TypePrefixes.FixRaw || this.Type == TypePrefixes.Raw16 || this.Type == TypePrefixes.Raw32; }
		public bool IsArray()		{ return this.Type == TypePrefixes.FixArray || this.Type == TypePrefixes.Array16 || this.Type == TypePrefixes.Array32; }
		public bool IsMap()			{ return this.Type == TypePrefixes.FixMap || this.Type == TypePrefixes.Map16 || this.Type == TypePrefixes.Map32; }

		/// <summary>
		/// Reads the next header; false at the end of the stream. The newer str8 (0xd9) and
		/// bin8/16/32 (0xc4-0xc6) read as Raw16/Raw32, since both hold plain bytes. Ext types
		/// throw FormatException.
		/// </summary>
		public bool Read()
		{
			int x = this.strm.ReadByte();
			if(x < 0)
			{
				return false;
			}
			byte b = (byte)x;

			if(b <= 0x7f)
			{
				this.Type = TypePrefixes.PositiveFixNum;
				this.ValueSigned = b;
				this.ValueSigned64 = b;
				return true;
			}
			if(b >= 0xe0)
			{
				this.Type = TypePrefixes.NegativeFixNum;
				this.ValueSigned = (sbyte)b;
				this.ValueSigned64 = (sbyte)b;
				return true;
			}
			if(b >= 0xa0 && b <= 0xbf)
			{
				this.Type = TypePrefixes.FixRaw;
				this.Length = (uint)(b & 0x1f);
				return true;
			}
			if(b >= 0x90 && b <= 0x9f)
			{
				this.Type = TypePrefixes.FixArray;
				this.Length = (uint)(b & 0x0f);
				return true;
			}
			if(b >= 0x80 && b <= 0x8f)
			{
				this.Type = TypePrefixes.FixMap;
				this.Length = (uint)(b & 0x0f);
				return true;
			}

			switch(b)
			{
			case 0xc0: this.Type = TypePrefixes.Nil; return true;
			case 0xc2: this.Type = TypePrefixes.False; this.ValueBoolean = false; return true;
			case 0xc3: this.Type = TypePrefixes.True; this.ValueBoolean = true; return true;
			case 0xca:
				this.Type = TypePrefixes.Float;
				this.ValueFloat = BitConverter.Int32BitsToSingle((int)this.ReadBE(4));
				return true;
			case 0xcb:
				this.Type = TypePrefixes.Double;
				this.ValueDouble = BitConverter.Int64BitsToDouble((long)this.ReadBE(8));
				return true;
			case 0xcc: this.Type = TypePrefixes.UInt8; this.SetUnsigned(this.ReadBE(1)); return true;
			case 0xcd: this.Type = TypePrefixes.UInt16; this.SetUnsigned(this.ReadBE(2)); return true;
			case 0xce: this.Type = TypePrefixes.UInt32; this.SetUnsigned(this.ReadBE(4)); return true;
			case 0xcf: this.Type = TypePrefixes.UInt64; this.SetUnsigned(this.ReadBE(8)); return true;
			case 0xd0: this.Type = TypePrefixes.Int8; this.SetSigned((sbyte)this.ReadBE(1)); return true;
			case 0xd1: this.Type = TypePrefixes.Int16; this.SetSigned((short)this.ReadBE(2)); return true;
			case 0xd2: this.Type = TypePrefixes.Int32; this.SetSigned((int)this.ReadBE(4)); return true;
			case 0xd3: this.Type = TypePrefixes.Int64; this.SetSigned((long)this.ReadBE(8)); return true;
			case 0xd9: this.Type = TypePrefixes.Raw16; this.Length = (uint)this.ReadBE(1); return true;	// str8
			case 0xc4: this.Type = TypePrefixes.Raw16; this.Length = (uint)this.ReadBE(1); return true;	// bin8
			case 0xc5: this.Type = TypePrefixes.Raw16; this.Length = (uint)this.ReadBE(2); return true;	// bin16
			case 0xc6: this.Type = TypePrefixes.Raw32; this.Length = (uint)this.ReadBE(4); return true;	// bin32
			case 0xda: this.Type = TypePrefixes.Raw16; this.Length = (uint)this.ReadBE(2); return true;
			case 0xdb: this.Type = TypePrefixes.Raw32; this.Length = (uint)this.ReadBE(4); return true;
			case 0xdc: this.Type = TypePrefixes.Array16; this.Length = (uint)this.ReadBE(2); return true;
			case 0xdd: this.Type = TypePrefixes.Array32; this.Length = (uint)this.ReadBE(4); return true;
			case 0xde: this.Type = TypePrefixes.Map16; this.Length = (uint)this.ReadBE(2); return true;
			case 0xdf: this.Type = TypePrefixes.Map32; this.Length = (uint)this.ReadBE(4); return true;
			default:
				throw new FormatException("msgpack: unsupported prefix 0x" + b.ToString("x2"));
			}
		}

		private void SetUnsigned(ulong v)
		{
			this.ValueUnsigned64 = v;
			this.ValueUnsigned = (uint)v;
		}

		private void SetSigned(long v)
		{
			this.ValueSigned64 = v;
			this.ValueSigned = (int)v;
		}

		private ulong ReadBE(int n)
		{
			this.ReadFully(this.tmp, 0, n);
			ulong v = 0;
			for(int i = 0; i < n; ++i)
			{
				v = (v << 8) | this.tmp[i];
			}
			return v;
		}

		private void ReadFully(byte[] buf, int offset, int count)
		{
			while(count > 0)
			{
				int n = this.strm.Read(buf, offset, count);
				if(n <= 0)
				{
					throw new FormatException("msgpack: unexpected end of data");
				}
				offset += n;
				count -= n;
			}
		}

		/// <summary>
		/// Reads count bytes of the current raw item.
		/// </summary>
		public int ReadValueRaw(byte[] buf, int offset, int count)
		{
			// Reads until count bytes have arrived and throws FormatException if the data ends
			// first, so the return value is always count. The library's ReadValueRaw makes a
			// single Stream.Read call and returns what that call gave, which may be fewer bytes.
			this.ReadFully(buf, offset, count);
			return count;
		}

		/// <summary>
		/// The current raw item as UTF-8 text.
		/// </summary>
		public string ReadRawString()
		{
			var buf = new byte[this.Length];
			this.ReadValueRaw(buf, 0, buf.Length);
			return Encoding.UTF8.GetString(buf);
		}
	}
}
