using System;
using System.IO;

using UnityEngine;

public class CacheWriter
{
	private string fullpath;
	private FileStream binaryFile = null;
	private BinaryWriter writer = null;

	/// <summary>
	/// With a null filename the writer stays null, and any later write throws
	/// NullReferenceException.
	/// </summary>
	public void Initialize(string filename, eLOAD_PATH path = eLOAD_PATH.COMMON) {
		if(filename != null)
		{
			fullpath = ExternalUtil.CreateFullpath(filename, path, false);

			binaryFile = new FileStream(fullpath, FileMode.Create, FileAccess.Write);
			writer = new BinaryWriter(binaryFile);
		}
	}

	public void Terminate() {
		if(writer != null) {
			writer.Close();
			writer = null;
		}
		if(binaryFile != null) {
			binaryFile.Close();
			binaryFile.Dispose();
			binaryFile = null;
		}
		fullpath = null;
	}

	public void Int(int value) {
		writer.Write(value);
	}

	public void Long(long value) {
		writer.Write(value);
	}

	public void Float(float value) {
		writer.Write(value);
	}

	public void Bool(bool value) {
		writer.Write(value);
	}

	/// <summary>
	/// Null is stored as an empty string, which CacheReader.String turns back into null.
	/// </summary>
	public void String(string value) {
		if(value == null) {
			writer.Write(string.Empty);
		}else{
			writer.Write(value);
		}
	}

	public void Vec3(Vector3 value) {
		writer.Write(value.x);
		writer.Write(value.y);
		writer.Write(value.z);
	}

	public void DateTime(System.DateTime datetime) {
		writer.Write(datetime.Ticks);
	}

	public void TimeSpan(System.TimeSpan timespan) {
		writer.Write(timespan.Ticks);
	}

	/// <summary>
	/// Dispatches on the runtime type. Any type outside these eight, including null, writes
	/// nothing, which shifts the field order the reader expects.
	/// </summary>
	public void Object(object value) {
		if(value is int) {
			Int((int)value);
		}else
		if(value is long) {
			Long((long)value);
		}else
		if(value is float) {
			Float((float)value);
		}else
		if(value is bool) {
			Bool((bool)value);
		}else
		if(value is string) {
			String((string)value);
		}else
		if(value is Vector3) {
			Vec3((Vector3)value);
		}else
		if(value is System.DateTime) {
			DateTime((System.DateTime)value);
		}else
		if(value is System.TimeSpan) {
			TimeSpan((System.TimeSpan)value);
		}
	}
}
