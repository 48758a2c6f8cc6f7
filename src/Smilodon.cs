/*
 * Static entry points that pass a byte array and offset unchanged to Earth.Asm.Method.Smilodon and
 * return its byte array.
 */
using Earth.Asm.Method;
using System;

public static class Smilodon {
	public static Byte[] Encrypt(Byte[] src, Int32 offset = 0)
	{
		return Earth.Asm.Method.Smilodon.Encrypt(src, offset);
	}

	public static Byte[] Decrypt(Byte[] src, Int32 offset = 0)
	{
		return Earth.Asm.Method.Smilodon.Decrypt(src, offset);
	}
}
