using System;
using System.IO;

using UnityEngine;

public class CacheReader
{
	private string fullpath;
	private BinaryReader reader = null;
	private MemoryStream stream = null;
	private byte[] bytes = null;

	/// <summary>
	/// Unlike Initialize, this skips the dbEncryptFileMap lookup and always decodes.
	/// </summary>
	public void Initialize_efm(string filename, eLOAD_PATH path = eLOAD_PATH.COMMON) {
		if(filename != null)
		{
			fullpath = ExternalUtil.CreateFullpath(filename, path, false);

			if(!File.Exists(fullpath)) {
				return;
			}

			using(FileStream srcfile = new FileStream(fullpath, FileMode.Open, FileAccess.Read)) {
				using(BinaryReader binaryReader = new BinaryReader(srcfile)) {
					bytes = new byte[srcfile.Length];
					bytes = binaryReader.ReadBytes( ((int)srcfile.Length) );
					bytes = NetworkUtil.DecodeFile(bytes, false, 32);
					stream = new MemoryStream(bytes);
					reader = new BinaryReader(stream);
				}
			}
		}
	}

	public void Initialize(string filename, eLOAD_PATH path = eLOAD_PATH.COMMON, bool encrypt = true) {
		if(filename != null)
		{
			fullpath = ExternalUtil.CreateFullpath(filename, path, false);

			if(!File.Exists(fullpath)) {
				return;
			}

			// A null map means the file is not listed, so its bytes are used unchanged.
			var map = SingletonMonoBehaviour<dbEncryptFileMap>.instance.Get(filename);
			if(map == null) {
				using(FileStream fs = new FileStream(fullpath, FileMode.Open, FileAccess.Read)) {
					bytes = new byte[fs.Length];
					fs.Read(bytes, 0, bytes.Length);
					stream = new MemoryStream(bytes);
					reader = new BinaryReader(stream);
				}
			}else{
				if(map.obfuscate) {
					if(SingletonMonoBehaviour<dbEncryptFileMap>.instance.IsObfuscate(filename)) {
						using(FileStream srcfile = new FileStream(fullpath, FileMode.Open, FileAccess.Read)) {
							using(BinaryReader binaryReader = new BinaryReader(srcfile)) {
								bytes = new byte[srcfile.Length];
								bytes = binaryReader.ReadBytes( ((int)srcfile.Length) );
								bytes = NetworkUtil.DecodeFile(bytes, false, 32);
								stream = new MemoryStream(bytes);
								reader = new BinaryReader(stream);
							}
						}
					}
				}else{
					using(FileStream fs = new FileStream(fullpath, FileMode.Open, FileAccess.Read)) {
						bytes = new byte[fs.Length];
						fs.Read(bytes, 0, bytes.Length);
						stream = new MemoryStream(bytes);
						reader = new BinaryReader(stream);
					}
				}
			}
		}
	}

	public void Terminate() {
		if(reader != null) {
			reader.Close();
			reader = null;
		}
		if(stream != null) {
			stream.Close();
			stream.Dispose();
			stream = null;
		}
		bytes = null;
		fullpath = null;
	}

	public bool Exist() {
		return !(reader == null);
	}

	/// <summary>
	/// Returns the loaded buffer, already decoded where decoding applied, or null before loading or
	/// after Terminate.
	/// </summary>
	public byte[] GetAllBytes() {
		return bytes;
	}

	public int Int() {
		return reader.ReadInt32();
	}

	public void Int(ref int value) {
		value = Int();
	}

	public long Long() {
		return reader.ReadInt64();
	}

	public void Long(ref long value) {
		value = Long();
	}

	public float Float() {
		return reader.ReadSingle();
	}

	public void Float(ref float value) {
		value = Float();
	}

	public bool Bool() {
		return reader.ReadBoolean();
	}

	public void Bool(ref bool value) {
		value = Bool();
	}

	/// <summary>
	/// An empty string comes back as null, because CacheWriter.String writes null as empty, so null
	/// and "" both read as null. Reading past the end also yields null here, while the other
	/// readers throw.
	/// </summary>
	public string String() {
		try
		{
			string val = reader.ReadString();
			if(val == string.Empty) {
				val = null;
			}
			return val;
		}catch(System.IO.EndOfStreamException) {}
		return null;
	}

	public void String(ref string value) {
		value = String();
	}

	public Vector3 Vec3() {
		var val = new Vector3();
		val.x = reader.ReadSingle();
		val.y = reader.ReadSingle();
		val.z = reader.ReadSingle();
		return val;
	}

	public void Vec3(ref Vector3 value) {
		value = Vec3();
	}

	/// <summary>
	/// Only ticks are stored, so the restored value has DateTimeKind.Unspecified.
	/// </summary>
	public System.DateTime DateTime() {
		return new System.DateTime(reader.ReadInt64());
	}

	public void DateTime(ref System.DateTime value) {
		value = DateTime();
	}

	public System.TimeSpan TimeSpan() {
		return System.TimeSpan.FromTicks(reader.ReadInt64());
	}

	public void TimeSpan(ref System.TimeSpan value) {
		value = TimeSpan();
	}
}
