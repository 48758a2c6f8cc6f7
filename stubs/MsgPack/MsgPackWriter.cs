// Stand-in for msgpack-cs's MsgPackWriter: writes values to a stream in the msgpack format, each in
// its shortest form; strings and bytes as raw (fixraw/raw16/raw32).
using System;
using System.IO;
using System.Text;

namespace MsgPack
{
	public class MsgPackWriter
	{
		private readonly Stream strm;
		private readonly byte[] tmp = new byte[9];

		public MsgPackWriter(Stream strm)
		{
			this.strm = strm;
		}

		private void WriteBE(byte prefix, ulong v, int n)
		{
			this.tmp[0] = prefix;
			for(int i = n; i >= 1; --i)
			{
				this.tmp[i] = (byte)v;
				v >>= 8;
			}
			this.strm.Write(this.tmp, 0, n + 1);
		}

		public void Write(byte x)	{ this.Write((ulong)x); }
		public void Write(ushort x)	{ this.Write((ulong)x); }
		public void Write(uint x)	{ this.Write((ulong)x); }
		public void Write(sbyte x)	{ this.Write((long)x); }
		public void Write(short x)	{ this.Write((long)x); }
		public void Write(int x)	{ this.Write((long)x); }

		public void Write(ulong x)
		{
			if(x <= 0x7f)				this.strm.WriteByte((byte)x);
			else if(x <= 0xff)			this.WriteBE(0xcc, x, 1);
			else if(x <= 0xffff)		this.WriteBE(0xcd, x, 2);
			else if(x <= 0xffffffff)	this.WriteBE(0xce, x, 4);
			else						this.WriteBE(0xcf, x, 8);
		}

		public void Write(long x)
		{
			if(x >= 0)
			{
				this.Write((ulong)x);
			}
			else if(x >= -32)			this.strm.WriteByte((byte)(sbyte)x);
			else if(x >= sbyte.MinValue)	this.WriteBE(0xd0, (ulong)x, 1);
			else if(x >= short.MinValue)	this.WriteBE(0xd1, (ulong)x, 2);
			else if(x >= int.MinValue)	this.WriteBE(0xd2, (ulong)x, 4);
			else						this.WriteBE(0xd3, (ulong)x, 8);
		}

		public void Write(bool x)	{ this.strm.WriteByte(x ? (byte)0xc3 : (byte)0xc2); }
		public void WriteNil()		{ this.strm.WriteByte(0xc0); }

		public void Write(float x)	{ this.WriteBE(0xca, (uint)BitConverter.SingleToInt32Bits(x), 4); }
		public void Write(double x)	{ this.WriteBE(0xcb, (ulong)BitConverter.DoubleToInt64Bits(x), 8); }

		public void WriteRawHeader(int len)
		{
			if(len < 32)			this.strm.WriteByte((byte)(0xa0 | len));
			else if(len < 0x10000)	this.WriteBE(0xda, (ulong)len, 2);
			else					this.WriteBE(0xdb, (ulong)len, 4);
		}

		public void Write(byte[] bytes)
		{
			this.WriteRawHeader(bytes.Length);
			this.strm.Write(bytes, 0, bytes.Length);
		}

		public void Write(string s)
		{
			this.Write(Encoding.UTF8.GetBytes(s));
		}

		public void WriteArrayHeader(int len)
		{
			if(len < 16)			this.strm.WriteByte((byte)(0x90 | len));
			else if(len < 0x10000)	this.WriteBE(0xdc, (ulong)len, 2);
			else					this.WriteBE(0xdd, (ulong)len, 4);
		}

		public void WriteMapHeader(int len)
		{
			if(len < 16)			this.strm.WriteByte((byte)(0x80 | len));
			else if(len < 0x10000)	this.WriteBE(0xde, (ulong)len, 2);
			else					this.WriteBE(0xdf, (ulong)len, 4);
		}
	}
}
