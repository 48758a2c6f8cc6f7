/*
 * Wraps the Encrypt and Decrypt methods of the dynamically loaded RESUME_ENCRYPT assembly, passing
 * the byte array and an offset that defaults to 0 and casting the result back to byte[].
 */
using UnityEngine;
using Ionic.Zip;

namespace Earth {
	namespace Asm  {
		namespace Method {
			public static class Smilodon
			{
				public static byte[] Encrypt(byte[] src, int offset = 0)
				{
					return (byte[])SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.RESUME_ENCRYPT, "Encrypt", new object[]{src, offset});
				}

				public static byte[] Decrypt(byte[] src, int offset = 0)
				{
					return (byte[])SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.RESUME_ENCRYPT, "Decrypt", new object[]{src, offset});
				}
			}
		}
	}
}
