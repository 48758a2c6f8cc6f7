/*
 * Wraps a native plugin that encodes and decodes server text and files. Alongside it are managed
 * AES-CFB routines and an RSA step for the multiplayer room key, an MD5 hash, and a small splitter
 * for the top-level members of a JSON object. Native calls that return a buffer through an out
 * IntPtr also report its size; the managed side copies that many bytes and then releases the
 * pointer with _NativeFree. The room key state is static. SetRoomSeed stores the public key and
 * exponent that GetEncryptedKey needs, and GetEncryptedKey replaces the key that GetRoomPassword
 * returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

/// <summary>
/// Every member is static, and the constructor does nothing.
/// </summary>
public class NetworkUtil
{
    //---------------- Private Data ----------------
    private const string parse_error_msg = "Responce data error";

    /// <summary>
    /// Room key last generated or set, returned by GetRoomPassword.
    /// </summary>
    private static string multiRoomKey;
    /// <summary>
    /// Public key and exponent strings from SetRoomSeed, passed to the native RSA call as UTF-8
    /// bytes.
    /// </summary>
    private static string multiPubKey;
    private static string multiExponent;

    /// <summary>
    /// Releases buffers the plugin returns through out pointers; each one is released after its
    /// bytes are copied.
    /// </summary>
    [DllImport("nativeplugin")]
    public static extern void _NativeFree(IntPtr ptr);

    [DllImport("nativeplugin")]
    public static extern void _InitEncryptor();

    [DllImport("nativeplugin")]
    public static extern string _DecodeResponceTextCommonKey(string responceText, int size);

    [DllImport("nativeplugin")]
    public static extern string _DecodeResponceText(string responceText, int size);

    [DllImport("nativeplugin")]
    public static extern string _EncodeHex(string plainText, int size, bool useCommonKey, int slot);

    [DllImport("nativeplugin")]
    public static extern bool _GetError();

    [DllImport("nativeplugin")]
    public static extern int _GetLastVp();

    [DllImport("nativeplugin")]
    public static extern int _GetLastHandling();

    [DllImport("nativeplugin")]
    public static extern void _SetSlot(int slot);
    
    [DllImport("nativeplugin")]
    public static extern int _DecodeFile ( byte[] plainText, int size, out IntPtr decodeBinaryAddr, bool binary );

    [DllImport("nativeplugin")]
    public static extern int _GetLastCipher(  );

    [DllImport("nativeplugin")]
    public static extern int _GetLastCav();

    [DllImport("nativeplugin")]
    public static extern long _GetLastUnixTime();

    [DllImport("nativeplugin")]
    public static extern void _SetDD(string text, int size);

    [DllImport("nativeplugin")]
    public static extern int _GetDD(out IntPtr text);

    [DllImport( "nativeplugin" )]
    public static extern int _RSAEncryptPublicKey(byte[] data, int data_size, byte[] pubkey, int pubkey_size, byte[] exponent, int exponent_size, out IntPtr outputAddr);

    [DllImport( "nativeplugin" )]
    public static extern int _GenerateRoomKey(out IntPtr outputAddr);

    #region INITIALISE
    public NetworkUtil()
    {
    }
    #endregion
    #region PUBLIC_SMM
    public static void Init()
    {
        _InitEncryptor();
    }

    public static bool GetIsLastError()
    {
        return _GetError();
    }

    public static string GetHash( string text )
    {
        // Computes MD5 over the UTF-8 bytes of text and returns it converted by
        // BytesConverter.ToHexString.
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        List<byte> encempty_list = new List<byte>();
        byte[] encempty = null;
        encempty_list.AddRange( Encoding.UTF8.GetBytes( text ) );
        encempty = md5.ComputeHash( encempty_list.ToArray() );
        return BytesConverter.ToHexString( encempty );
    }

    public static string DecodeResponseTextCommonKey( string responseText )
    {
        // The size passed is the string's UTF-16 character count, not a byte count.
        string decodeResponseText = _DecodeResponceTextCommonKey( responseText, responseText.Length );
        return decodeResponseText;
    }

    public static string DecodeResponseText( string responseText )
    {
        string decodeResponseText = _DecodeResponceText( responseText, responseText.Length );
        return decodeResponseText;
    }

    public static int GetLastVp()
    {
        return _GetLastVp();
    }

    public static int GetLastHandling()
    {
        return _GetLastHandling();
    }

    public static int GetLastCipher()
    {
        return _GetLastCipher();
    }

    public static int GetLastCav()
    {
        return _GetLastCav();
    }

    public static long GetLastUnixTime()
    {
        return _GetLastUnixTime();
    }

    public static string GetDD()
    {
        IntPtr text = IntPtr.Zero;
        int tl = _GetDD( out text );
        // A non-positive size means no text: the empty string is returned and nothing is freed.
        if ( 0 < tl ) {
            byte[] buf = new byte[tl];
            Marshal.Copy( text, buf, 0, tl );
            // Freed only after Marshal.Copy, so buf already holds the bytes when the native buffer
            // is released.
            _NativeFree( text );
            return Encoding.UTF8.GetString( buf );
        }
        return string.Empty;
    }

    public static void SetDD( string text )
    {
        // The size passed is text's character count.
        _SetDD( text, text.Length );
    }

    #region AES
    // CFB解読
    public static byte[] DecodeUsingKey_multi( byte[] encodedStrBytes, string key )
    {
        // The input layout is a 16-byte IV followed by ciphertext. Fewer than 16 bytes make the
        // array size negative and throw. Exactly 16 bytes leave an empty ciphertext, which the
        // helper rejects.
        byte[] buf;

        byte[] text = null;
        byte[] iv = null;

        int ivLength = 16;

        byte[] encoded = encodedStrBytes;
        text = new byte[encoded.Length - ivLength];
        Array.Copy( encoded, ivLength, text, 0, encoded.Length - ivLength );

        iv = new byte[ivLength];
        Array.Copy( encoded, 0, iv, 0, ivLength );

        // The key is the UTF-8 bytes of key, so its byte length must be one that Rijndael accepts
        // (16, 24 or 32), or setting it throws.
        buf = DecodeStringFromBytes_multi_debug( text, Encoding.UTF8.GetBytes( key ), iv );

        return buf;
    }

    // CFB解読 マルチ用
    static byte[] DecodeStringFromBytes_multi_debug( byte[] cipherText, byte[] Key, byte[] IV )
    {
        // Both checks throw ArgumentNullException for empty arrays as well as null ones.
        if ( cipherText == null || cipherText.Length <= 0 ) {
            throw new System.ArgumentNullException( "cipherText" );
        }
        if ( Key == null || Key.Length <= 0 ) {
            throw new System.ArgumentNullException( "Key" );
        }

        byte[] retBuf = null;

        using ( var aesAlg = new RijndaelManaged() ) {
            aesAlg.Mode = CipherMode.CFB;
            // CFB mode and ISO10126 padding match the settings EncodeHex_Multi_Debug encrypts
            // with.
            aesAlg.Padding = PaddingMode.ISO10126;
            aesAlg.Key = Key;

            if ( IV == null ) {
                // Without an IV, a random one is generated.
                aesAlg.GenerateIV();
            } else {
                aesAlg.IV = IV;
            }

            // Create a decrytor to perform the stream transform.
            ICryptoTransform decryptor = aesAlg.CreateDecryptor( aesAlg.Key, aesAlg.IV );

            // read the decrypted bytes from the decrypting stream
            // with a BinaryReader
            using ( MemoryStream msDecrypt = new MemoryStream( cipherText ) ) {
                using ( CryptoStream csDecrypt = new CryptoStream( msDecrypt, decryptor, CryptoStreamMode.Read ) ) {
                    using ( BinaryReader srDecrypt = new BinaryReader( csDecrypt ) ) {
                        // Asks for as many bytes as the ciphertext holds. ReadBytes returns fewer
                        // once padding is stripped, so the result has the plaintext length.
                        retBuf = srDecrypt.ReadBytes( (int)msDecrypt.Length );
                    }
                }
            }
        }

        return retBuf;
    }
    #endregion
    /// <summary>
    /// Splits one JSON object into its members, keyed by name, with values kept as raw text. Only
    /// object values (kept with their braces) and string values (kept with their quotes) are
    /// recognized. For {"a":{"b":"c"},"d":"e"}, a maps to {"b":"c"} and d maps to "e".
    /// </summary>
    public static Dictionary<string, string> GetJsonClassString(string jsonString)
    {
        string s = jsonString;
        Dictionary<string, string> dic = new Dictionary<string, string>();


        char startChar = '{';
        char endChar = '}';
		char startSring = '"';
        int currentIndex = s.IndexOf(startChar);
        int next = currentIndex;
        while (true)
        {
			
			bool isBreak = false;
			// The next pair of quotes after the previous value is taken as the key.
			int startIndex = s.IndexOf(startSring, next);
			int endIndex = s.IndexOf(startSring, startIndex + 1);
			if (startIndex < 0 || endIndex < 0) {
				break;
			}

            char valueStartChar = startChar, valueEndChar = endChar;

			int valueStartIndex = s.IndexOf(startChar,endIndex+1);
            int EndIndex = s.IndexOf(startSring, endIndex + 1);
            if (valueStartIndex < 0 && EndIndex < 0)
            {
                break;
            }
            
			// If a quote comes before the next brace, or no brace remains, the value is a string
			// that starts at that quote.
			if (valueStartIndex < 0 || (EndIndex >= 0 && valueStartIndex > EndIndex)) 
            {
                valueStartIndex = EndIndex;
				isBreak = true;
			}
            int valueEndIndex = valueStartIndex;

            int depth = 0;
            bool isInParenthesis = false;
            if (!isBreak)
            {
                for (; ; )
                {
                    // Braces change depth only outside quotes, and the loop stops at the brace
                    // that brings depth back to zero.
                    if (!isInParenthesis && s[valueEndIndex] == valueStartChar)
                    {
                        depth++;
                    }
                    else if (!isInParenthesis && s[valueEndIndex] == valueEndChar)
                    {
                        depth--;
                        if (depth <= 0)
                        {
                            break;
                        }
                    }
                    else if (s[valueEndIndex] == startSring)
                    {
                        // Each quote toggles the in-string state, so braces inside string text are
                        // ignored.
                        isInParenthesis = !isInParenthesis;
                    }
                    ++valueEndIndex;
                    if (valueEndIndex >= s.Length)
                    {
                        break;
                    }
                }
            }
            else
            {
                ++valueEndIndex;
                for (; ; )
                {
                    // Scans from just after the opening quote to the closing one.
                    if (s[valueEndIndex] == startSring)
                    {
                        break;
                    }
                    ++valueEndIndex;
                    if (valueEndIndex >= s.Length)
                    {
                        break;
                    }
                }
            }

            // A value that runs to the end of the text without closing is dropped, and parsing
            // stops there.
            if (valueEndIndex >= s.Length)
            {
                break;
            }

			next = valueEndIndex+1;
			string key = s.Substring(startIndex+1,((endIndex-(startIndex)-1)));
			string value = s.Substring(valueStartIndex,((valueEndIndex-valueStartIndex)+1));
			// A repeated key makes Dictionary.Add throw ArgumentException.
			dic.Add (key,value);
        }

        return dic;
    }
    #endregion
    #region Encode
    // Encode
    public static string EncodeHex(string param, bool useCommonKey = false, int slot = 0)
    {
        // param.Length is passed as the size, counting characters; slot is forwarded unchanged.
        string encodeHex = _EncodeHex(param, param.Length, useCommonKey, slot);
        return encodeHex;
    }

    #region AES
    // CFB暗号化
    // 引数 param 暗号化する文字列, passward パスワード
    // IV、暗号化されたバイト列の順につなげ、16進数値の文字列に変換して返す
    public static string EncodeHex_Multi_Debug( string param, string passward )
    {
        // パスワードをbyteに変換
        byte[] passBytes = System.Text.Encoding.UTF8.GetBytes( passward );
        string encodedString = string.Empty;
        try {
            string plainText = param;
            using ( var r = new RijndaelManaged() ) {
                r.Key = passBytes;
                // r only supplies a random IV and holds the key; rijAlg does the encryption with
                // the same values.
                r.GenerateIV();

                // Check arguments.  
                if ( plainText == null || plainText.Length <= 0 ) {
                    throw new ArgumentNullException( "plainText" );
                }
                if ( r.Key == null || r.Key.Length <= 0 ) {
                    throw new ArgumentNullException( "Key" );
                }
                if ( r.IV == null || r.IV.Length <= 0 ) {
                    throw new ArgumentNullException( "Key" );
                }

                byte[] encrypted;
                using ( var rijAlg = new RijndaelManaged() ) {
                    rijAlg.Mode = CipherMode.CFB;
                    rijAlg.Padding = PaddingMode.ISO10126;
                    rijAlg.Key = r.Key;
                    rijAlg.IV = r.IV;

                    // Create an encryptor to perform the stream transform.
                    ICryptoTransform encryptor = rijAlg.CreateEncryptor( rijAlg.Key, rijAlg.IV );

                    // Create the streams used for encryption.  
                    using ( MemoryStream msEncrypt = new MemoryStream() ) {
                        using ( CryptoStream csEncrypt = new CryptoStream( msEncrypt, encryptor, CryptoStreamMode.Write ) ) {
                            // StreamWriter writes UTF-8. Disposing it flushes and closes the
                            // CryptoStream, which writes the final padded block.
                            using ( StreamWriter swEncrypt = new StreamWriter( csEncrypt ) ) {
                                //Write all data to the stream.
                                swEncrypt.Write( plainText );
                            }
                            // ToArray works on the closed MemoryStream, so reading here, after the
                            // writer is disposed, gives the complete ciphertext.
                            encrypted = msEncrypt.ToArray();
                        }
                    }
                }

                List<byte> arr = new List<byte>();
                // The IV goes first so it can be split off again; DecodeUsingKey_multi takes the
                // first 16 bytes after hex decoding.
                arr.AddRange( r.IV );
                arr.AddRange( encrypted );
                // Convert the IV and the encrypted bytes to a hex string.
                encodedString = BytesConverter.ToHexString( arr.ToArray() );

            }
        } catch ( Exception e ) {
            // On any exception, the exception's text is returned in place of the hex string.
            return e.ToString();
        }
        return encodedString;
    }
    #endregion
    #endregion
    #region Decode
    // assetsbundle 解読
    public static byte[] DecodeFile( byte[] responseText, bool isUTF16 = false, int slot = 32 )
    {
        // Selects the plugin slot before decoding; the default is 32.
        _SetSlot( slot );
        IntPtr decodeBinaryAddr;
        // The final true requests binary output. A non-positive size returns null.
        int size = _DecodeFile( responseText, responseText.Length, out decodeBinaryAddr, true );
        if ( 0 < size ) {
            byte[] buf = new byte[size];
            Marshal.Copy( decodeBinaryAddr, buf, 0, size );
            _NativeFree( decodeBinaryAddr );
            return buf;
        }
        return null;
    }
    public static string DecodeFileString ( byte[] text, bool isUTF16 = false, int slot = 32 )
    {
        // If DecodeFile returns null, Encoding.GetString throws ArgumentNullException.
        return Encoding.UTF8.GetString( DecodeFile( text, isUTF16, slot ) );
    }

    public static string DecodeWithHexString ( string encodedHexStr, int slot)
    {
        // Hex text becomes bytes before the native decode; a null decode result again makes
        // GetString throw.
        byte[] encodedBytes = BytesConverter.FromHexString( encodedHexStr );
        byte[] decodedBytes = DecodeFile( encodedBytes, false, slot );

        return Encoding.UTF8.GetString( decodedBytes );
    }
    #endregion
    #region PUBLIC_MULTI

    public static string GetRoomPassword()
    {
        return multiRoomKey;
    }

    public static void SetRoomPassword( string newKey )
    {
        multiRoomKey = newKey;
    }

    public static string GetEncryptedKey()
    {
        // Every call generates and stores a new room key, replacing any key set through
        // SetRoomPassword.
        multiRoomKey = GenerateRoomKey();
        byte[] key = Encoding.UTF8.GetBytes( multiRoomKey );
        // SetRoomSeed must run first, because GetBytes throws on a null string.
        byte[] pubKey = Encoding.UTF8.GetBytes( multiPubKey );
        byte[] exponent = Encoding.UTF8.GetBytes( multiExponent );

        IntPtr encryptedKeyAddr;
        int size = _RSAEncryptPublicKey( key, key.Length, pubKey, pubKey.Length, exponent, exponent.Length, out encryptedKeyAddr );
        string buf = string.Empty;
        if ( 0 < size ) {
            byte[] destByte = new byte[size];
            Marshal.Copy( encryptedKeyAddr, destByte, 0, size );
            _NativeFree( encryptedKeyAddr );
            // The encrypted result is read as UTF-8 text. A non-positive size gives the empty
            // string.
            buf = Encoding.UTF8.GetString( destByte );
        }
        return buf;
    }

    public static void SetRoomSeed( string pubKey, string expo )
    {
        multiPubKey = pubKey;
        multiExponent = expo;
    }

    static string GenerateRoomKey()
    {
        IntPtr encryptedKeyAddr;
        // Uses the same copy-then-free pattern as GetDD; the key is empty when the plugin reports
        // no bytes.
        int size = _GenerateRoomKey( out encryptedKeyAddr );
        string buf = string.Empty;
        if ( 0 < size ) {
            byte[] destByte = new byte[size];
            Marshal.Copy( encryptedKeyAddr, destByte, 0, size );
            _NativeFree( encryptedKeyAddr );
            buf = Encoding.UTF8.GetString( destByte );
        }
        return buf;
    }
    #endregion
}
