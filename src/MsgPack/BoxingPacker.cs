using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace MsgPack
{
	/// <summary>
	/// Represents packer that boxes primitives and packs them.
	/// </summary>
	public class BoxingPacker
	{
		/// <summary>
		/// The open KeyValuePair&lt;,&gt; definition, so arrays of any key and value types are
		/// recognised.
		/// </summary>
		private static readonly Type KeyValuePairDefinitionType =
			typeof( KeyValuePair<Object, Object> ).GetGenericTypeDefinition();
	
		/// <summary>
		/// Initializes a new instance of the BoxingPacker class with default context.
		/// </summary>
		public BoxingPacker() {}
	
		/// <summary>
		/// Packs a specified object to specified stream.
		/// </summary>
		/// <param name="strm">
		/// <see cref="Stream"/> to which serialized binary will be written.
		/// </param>
		/// <param name="o">
		/// A <see cref="Object"/> to be serialized.
		/// </param>
		[SuppressMessage( "Microsoft.Usage", "CA2202:Object 'writer' can be disposed more than once in method 'BoxingPacker.Pack( Stream, Object )'." )]
		public void Pack( Stream strm, object o )
		{
			// The writer is not disposed here.
			var writer = new MsgPackWriter( strm );
			this.Pack( writer, o );
		}
		
		/// <summary>
		/// Packs a specified object to new byte array.
		/// </summary>
		/// <param name="o">
		/// A <see cref="Object"/> to be serialized.
		/// </param>
		/// <returns>
		/// A serialized <see cref="Byte"/> array.
		/// </returns>
		public byte[] Pack( object o )
		{
			using( var buffer = new MemoryStream() )
			{
				this.Pack( buffer, o );
				// Copied out before the using block disposes the buffer.
				return buffer.ToArray();
			}
		}

		/// <summary>
		/// The order of checks is null, then primitives, then IDictionary, then arrays; a
		/// dictionary that is also an array is packed as a map. Any other type throws.
		/// </summary>
		private void Pack( MsgPackWriter writer, object o )
		{
			
			if( o == null )
			{
				writer.WriteNil();
				return;
			}
	
			var objectType = o.GetType();
			
			
			if( objectType.IsPrimitive )
			{
				if( objectType.Equals( typeof( int ) ) ) { writer.Write( ( int ) o ); return; }
				if( objectType.Equals( typeof( uint ) ) ) { writer.Write( ( uint ) o ); return; }
				if( objectType.Equals( typeof( float ) ) ) { writer.Write( ( float ) o ); return; }
				if( objectType.Equals( typeof( double ) ) ) { writer.Write( ( double ) o ); return; }
				if( objectType.Equals( typeof( long ) ) ) { writer.Write( ( long ) o ); return; }
				if( objectType.Equals( typeof( ulong ) ) ) { writer.Write( ( ulong )o ); return; }
				if( objectType.Equals( typeof( bool ) ) ) { writer.Write( ( bool ) o ); return; }
				if( objectType.Equals( typeof( byte ) ) ) { writer.Write( ( byte ) o ); return; }
				if( objectType.Equals( typeof( sbyte ) ) ) { writer.Write( ( sbyte ) o ); return; }
				if( objectType.Equals( typeof( short ) ) ) { writer.Write( ( short ) o ); return; }
				if( objectType.Equals( typeof( ushort ) ) ) { writer.Write( ( ushort ) o ); return; }
				
				// char, IntPtr and UIntPtr are primitive but not listed, so they throw here.
				throw new System.NotSupportedException();
			}
							
			var objectAsDictionary = o as IDictionary;
			if( objectAsDictionary != null )
			{
				writer.WriteMapHeader( objectAsDictionary.Count );
				// Keys and values are packed recursively in the dictionary's enumeration order,
				// key before value.
				foreach( DictionaryEntry kvp in objectAsDictionary )
				{
					this.Pack( writer, kvp.Key );
					this.Pack( writer, kvp.Value );
				}

				return;
			}
			
			if( objectType.IsArray )
			{
				var arrayObject = ( System.Array )o;
				var elementType = objectType.GetElementType();
				
				// An array of pairs is written as a map with one entry per element, but it unpacks
				// as a Dictionary, not an array.
				if( elementType.IsGenericType && elementType.GetGenericTypeDefinition().Equals( KeyValuePairDefinitionType ) )
				{
					//
					// this type instance should be treated as map
					//
					var keyProperty = elementType.GetProperty( "Key" );
					var valueProperty = elementType.GetProperty( "Value" );
					writer.WriteMapHeader( arrayObject.Length );
					for( int i = 0; i < arrayObject.Length; i++ )
					{
						object element = arrayObject.GetValue( i );
						this.Pack( writer, keyProperty.GetValue( element, null ) );
						this.Pack( writer, valueProperty.GetValue( element, null ) );
					}
					
					return;
				}
				
				// For example, new int[] { 1, 2 } writes an array header of 2, then the two ints.
				writer.WriteArrayHeader( arrayObject.Length );
				for( int i=0; i < arrayObject.Length; i++ )
				{
					this.Pack( writer, arrayObject.GetValue( i ) );
				}
				
				return;					
			}				
			
			throw new System.NotSupportedException();
		}
		
		/// <summary>
		/// Unpacks a serialized binary in the specified stream.
		/// </summary>
		/// <param name="strm">
		/// <see cref="Stream"/> from which serialized binary will be read.
		/// </param>
		/// <returns>The instance which is unpacked.</returns>
		public object Unpack( Stream strm )
		{
			var reader = new MsgPackReader( strm );
			return this.Unpack( reader );
		}
	
		/// <summary>
		/// Unpacks a serialized binary in the specified byte array.
		/// </summary>
		/// <param name="buf">
		/// A <see cref="Byte"/> array which contains serialized binary.
		/// </param>
		/// <param name="offset">
		/// The offset in <paramref name="buf"/> from which deserialize begins.
		/// </param>
		/// <param name="size">
		/// The byte size to deserialized.
		/// </param>
		/// <returns>The instance which is unpacked.</returns>
		public object Unpack( byte[] buf, int offset, int size )
		{				
			using( var strm = new MemoryStream( buf, offset, size ) )
			{
				return this.Unpack( strm );
			}
		}
	
		/// <summary>
		/// Unpacks a serialized binary in the specified byte array.
		/// </summary>
		/// <param name="buf">
		/// A <see cref="Byte"/> array which contains serialized binary.
		/// </param>
		/// <returns>The instance which is unpacked.</returns>		
		public object Unpack( byte[] buf )
		{
			return this.Unpack( buf, 0, buf.Length );
		}

		private object Unpack( MsgPackReader reader )
		{
			// No more data throws, including when an array or map ends early, since nested items
			// recurse through here.
			if( !reader.Read() )
			{
				throw new FormatException();
			}
			
			switch( reader.Type )
			{
				// The returned value's width follows the wire prefix, not the CLR type that was
				// packed.
				case TypePrefixes.Int8:
				case TypePrefixes.Int16:
				case TypePrefixes.Int32:
				case TypePrefixes.NegativeFixNum:
				case TypePrefixes.PositiveFixNum:
					return reader.ValueSigned;
					
				case TypePrefixes.Int64:
					return reader.ValueSigned64;
											
				case TypePrefixes.UInt8:
				case TypePrefixes.UInt16:
				case TypePrefixes.UInt32:
					return reader.ValueUnsigned;

				case TypePrefixes.UInt64:
					return reader.ValueUnsigned64;
					
				case TypePrefixes.True:
					return true;
				
				case TypePrefixes.False:
					return false;
				
				case TypePrefixes.Float:
					return reader.ValueFloat;
				
				case TypePrefixes.Double:
					return reader.ValueDouble;
				
				case TypePrefixes.Nil:
					return null;
				
				case TypePrefixes.Raw16:
				case TypePrefixes.Raw32:
				case TypePrefixes.FixRaw:
				{
					// Raw data comes back as bytes with no text decoding.
					var buf = new byte[ reader.Length ];
					reader.ReadValueRaw( buf, 0, buf.Length );
					return buf;
				}
				
				case TypePrefixes.Array16:
				case TypePrefixes.Array32:
				case TypePrefixes.FixArray:
				{
					// Always object[], whatever element type was packed.
					var buf = new object[ reader.Length ];
					for( int i = 0; i < buf.Length; i++ )
					{
						buf[ i ] = this.Unpack( reader );
					}
					
					return buf;
				}

				case TypePrefixes.Map16:
				case TypePrefixes.Map32:
				case TypePrefixes.FixMap:
				{
					// Always Dictionary<object,object>; a duplicate key makes Add throw, and so
					// does a null key.
					var buf = new Dictionary<object,object>( (int)reader.Length );
					var len = (int)reader.Length;
					for( int i = 0; i < len; i++ )
					{
						var k = this.Unpack( reader );
						var v = this.Unpack( reader );
						// byte[] keys compare by reference, so equal raw keys never count as
						// duplicates.
						buf.Add( k, v );
					}
					
					return buf;
				}
				
				default:
					// Any prefix not handled above throws.
					throw new FormatException();
			}
			
		}
		
	}
}
