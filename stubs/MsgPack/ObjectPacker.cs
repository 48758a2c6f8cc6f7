// Stand-in for msgpack-cs's ObjectPacker: Unpack<T> builds T from msgpack. A class is made without
// running its constructor (as that library did) and its public fields are filled from a map by
// name (a key without a field is skipped) or from an array in field order; arrays and lists
// element by element; strings from raw bytes as UTF-8; numbers convert to the field's type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace MsgPack
{
	/// <summary>
	/// This stub only unpacks. The library's ObjectPacker also has Pack methods, which this stub
	/// does not have.
	/// </summary>
	public class ObjectPacker
	{
		private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		private static readonly Dictionary<Type, Dictionary<string, FieldInfo>> fieldNameCache = new Dictionary<Type, Dictionary<string, FieldInfo>>();

		public ObjectPacker() {}

		public T Unpack<T>(byte[] buf)
		{
			return (T)this.Unpack(typeof(T), buf);
		}

		public T Unpack<T>(Stream strm)
		{
			return (T)this.Unpack(typeof(T), strm);
		}

		public object Unpack(Type type, byte[] buf)
		{
			using(var strm = new MemoryStream(buf, false))
			{
				return this.Unpack(type, strm);
			}
		}

		public object Unpack(Type type, Stream strm)
		{
			return this.Unpack(new MsgPackReader(strm), type);
		}

		private object Unpack(MsgPackReader reader, Type t)
		{
			if(!reader.Read())
			{
				throw new FormatException("msgpack: unexpected end of data");
			}
			return this.UnpackCurrent(reader, t);
		}

		private object UnpackCurrent(MsgPackReader reader, Type t)
		{
			if(reader.Type == TypePrefixes.Nil)
			{
				return t.IsValueType ? Activator.CreateInstance(t) : null;
			}

			Type nullable = Nullable.GetUnderlyingType(t);
			if(nullable != null)
			{
				t = nullable;
			}

			if(t == typeof(string))
			{
				if(reader.IsRaw()) return reader.ReadRawString();
				return Convert.ToString(this.Scalar(reader, t), CultureInfo.InvariantCulture);
			}
			if(t == typeof(byte[]) && reader.IsRaw())
			{
				var bytes = new byte[reader.Length];
				reader.ReadValueRaw(bytes, 0, bytes.Length);
				return bytes;
			}
			if(t.IsPrimitive || t.IsEnum || t == typeof(decimal))
			{
				return this.Scalar(reader, t);
			}
			if(t == typeof(object))
			{
				return this.Boxed(reader);
			}
			if(t.IsArray)
			{
				this.Expect(reader.IsArray(), reader, t);
				Type elem = t.GetElementType();
				Array array = Array.CreateInstance(elem, (int)reader.Length);
				for(int i = 0; i < array.Length; ++i)
				{
					array.SetValue(this.Unpack(reader, elem), i);
				}
				return array;
			}
			if(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				this.Expect(reader.IsArray(), reader, t);
				Type elem = t.GetGenericArguments()[0];
				var list = (IList)Activator.CreateInstance(t);
				int len = (int)reader.Length;
				for(int i = 0; i < len; ++i)
				{
					list.Add(this.Unpack(reader, elem));
				}
				return list;
			}
			if(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				this.Expect(reader.IsMap(), reader, t);
				Type[] kv = t.GetGenericArguments();
				var dic = (IDictionary)Activator.CreateInstance(t);
				int len = (int)reader.Length;
				for(int i = 0; i < len; ++i)
				{
					object k = this.Unpack(reader, kv[0]);
					dic[k] = this.Unpack(reader, kv[1]);
				}
				return dic;
			}

			// 構造体・クラス: 公開フィールドを埋める
			object o = RuntimeHelpers.GetUninitializedObject(t);
			FieldInfo[] fields = Fields(t);
			if(reader.IsMap())
			{
				Dictionary<string, FieldInfo> byName = FieldsByName(t);
				int len = (int)reader.Length;
				for(int i = 0; i < len; ++i)
				{
					string name = (string)this.Unpack(reader, typeof(string));
					FieldInfo f;
					if(name == null || !byName.TryGetValue(name, out f))
					{
						this.Skip(reader);
						continue;
					}
					f.SetValue(o, this.Unpack(reader, f.FieldType));
				}
				return o;
			}
			if(reader.IsArray())
			{
				int len = (int)reader.Length;
				for(int i = 0; i < len; ++i)
				{
					if(i < fields.Length)
					{
						fields[i].SetValue(o, this.Unpack(reader, fields[i].FieldType));
					}
					else
					{
						this.Skip(reader);
					}
				}
				return o;
			}
			throw this.Mismatch(reader, t);
		}

		private static FieldInfo[] Fields(Type t)
		{
			lock(fieldCache)
			{
				FieldInfo[] fields;
				if(!fieldCache.TryGetValue(t, out fields))
				{
					fields = t.GetFields(BindingFlags.Public | BindingFlags.Instance);
					Array.Sort(fields, (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
					fieldCache.Add(t, fields);
				}
				return fields;
			}
		}

		private static Dictionary<string, FieldInfo> FieldsByName(Type t)
		{
			lock(fieldNameCache)
			{
				Dictionary<string, FieldInfo> byName;
				if(!fieldNameCache.TryGetValue(t, out byName))
				{
					byName = new Dictionary<string, FieldInfo>();
					foreach(FieldInfo f in Fields(t))
					{
						byName[f.Name] = f;
					}
					fieldNameCache.Add(t, byName);
				}
				return byName;
			}
		}

		private void Expect(bool ok, MsgPackReader reader, Type t)
		{
			if(!ok)
			{
				throw this.Mismatch(reader, t);
			}
		}

		private Exception Mismatch(MsgPackReader reader, Type t)
		{
			return new FormatException("msgpack: " + reader.Type + " does not fit " + t.Name);
		}

		/// <summary>
		/// A number or bool of the current item converted to t.
		/// </summary>
		private object Scalar(MsgPackReader reader, Type t)
		{
			object v;
			switch(reader.Type)
			{
			case TypePrefixes.PositiveFixNum:
			case TypePrefixes.NegativeFixNum:
			case TypePrefixes.Int8:
			case TypePrefixes.Int16:
			case TypePrefixes.Int32:
			case TypePrefixes.Int64:
				v = reader.ValueSigned64;
				break;
			case TypePrefixes.UInt8:
			case TypePrefixes.UInt16:
			case TypePrefixes.UInt32:
			case TypePrefixes.UInt64:
				v = reader.ValueUnsigned64;
				break;
			case TypePrefixes.Float:
				v = reader.ValueFloat;
				break;
			case TypePrefixes.Double:
				v = reader.ValueDouble;
				break;
			case TypePrefixes.True:
				v = true;
				break;
			case TypePrefixes.False:
				v = false;
				break;
			default:
				if(reader.IsRaw() && t != typeof(string))
				{
					// A number written as text.
					v = reader.ReadRawString();
					break;
				}
				throw this.Mismatch(reader, t);
			}
			if(t == typeof(string) || t == typeof(object))
			{
				return v;
			}
			if(t.IsEnum)
			{
				return Enum.ToObject(t, Convert.ToInt64(v, CultureInfo.InvariantCulture));
			}
			if((v is float || v is double) && t != typeof(float) && t != typeof(double) && t != typeof(decimal) && t != typeof(bool))
			{
				// Convert rounds; a whole-number field takes the value without its fraction.
				v = Math.Truncate(Convert.ToDouble(v, CultureInfo.InvariantCulture));
			}
			return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The current item as BoxingPacker gives it: numbers as their wire width, raw as bytes,
		/// arrays as object[], maps as Dictionary&lt;object,object&gt;.
		/// </summary>
		private object Boxed(MsgPackReader reader)
		{
			if(reader.IsRaw())
			{
				var buf = new byte[reader.Length];
				reader.ReadValueRaw(buf, 0, buf.Length);
				return buf;
			}
			if(reader.IsArray())
			{
				var buf = new object[reader.Length];
				for(int i = 0; i < buf.Length; ++i)
				{
					buf[i] = this.Unpack(reader, typeof(object));
				}
				return buf;
			}
			if(reader.IsMap())
			{
				int len = (int)reader.Length;
				var buf = new Dictionary<object, object>(len);
				for(int i = 0; i < len; ++i)
				{
					object k = this.Unpack(reader, typeof(object));
					buf[k] = this.Unpack(reader, typeof(object));
				}
				return buf;
			}
			switch(reader.Type)
			{
			case TypePrefixes.Int64:	return reader.ValueSigned64;
			case TypePrefixes.UInt8:
			case TypePrefixes.UInt16:
			case TypePrefixes.UInt32:	return reader.ValueUnsigned;
			case TypePrefixes.UInt64:	return reader.ValueUnsigned64;
			case TypePrefixes.Float:	return reader.ValueFloat;
			case TypePrefixes.Double:	return reader.ValueDouble;
			case TypePrefixes.True:		return true;
			case TypePrefixes.False:	return false;
			default:					return reader.ValueSigned;
			}
		}

		private void Skip(MsgPackReader reader)
		{
			if(!reader.Read())
			{
				throw new FormatException("msgpack: unexpected end of data");
			}
			if(reader.IsRaw())
			{
				var buf = new byte[reader.Length];
				reader.ReadValueRaw(buf, 0, buf.Length);
			}
			else if(reader.IsArray())
			{
				uint len = reader.Length;
				for(uint i = 0; i < len; ++i) this.Skip(reader);
			}
			else if(reader.IsMap())
			{
				uint len = reader.Length;
				for(uint i = 0; i < len * 2; ++i) this.Skip(reader);
			}
		}
	}
}
