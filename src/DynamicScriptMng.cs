/*
 * Loads an encrypted assembly stored as a Resources text asset, has a native plugin decode it, and
 * loads the bytes with Assembly.Load. It then creates one object per ASM_NO slot by type name, so
 * other code can call methods and read static members on those objects by reflection. Awake sets
 * the order: Init builds the slot table and Entry fills in type names, Setup decodes and loads the
 * assembly, then Add instantiates each slot. If loading fails, the app quits after two seconds
 * instead. The slot table, assembly and init flag are static and so are shared across instances,
 * while OnDestroy releases the per-slot objects.
 */
using UnityEngine;
using System.Collections;

using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;

public class DynamicScriptMng : SingletonMonoBehaviour<DynamicScriptMng>
{
	/// <summary>
	/// One slot holds the type name to look up, an optional GameObject, and the instance and Type
	/// that Add fills in. With m_go set, the instance becomes a component on that GameObject;
	/// otherwise it is built with the parameterless constructor.
	/// </summary>
	public class ASM_SET
	{
		public string				m_typeName;			//	タイプ名.
		public GameObject			m_go;				//	ゲームオブジェクト.
		public System.Object		m_object;			//	インスタンス.
		public Type					m_type;				//	タイプ.
		public ASM_SET()
		{
		}
		public void Init( string typeName ,GameObject go )
		{
			m_typeName	= typeName;
			m_go		= go;
		}
		// コンポーネントアタッチ.
		public bool IsComponent()
		{
			return m_go != null;
		}
	};
	/// <summary>
	/// Indexes into m_asm_set. MAX sizes the table and bounds the loops in Init and Awake, so new
	/// entries go before it and need a matching SetTyp in Entry.
	/// </summary>
	public enum ASM_NO
	{
		URL_API				,
		URL_LOBBY			,	
		GAMEDEFINE			,
		BASE				,
		BATTLEMNG_CORE		,
		WORK				,
		RESUME_ENCRYPT		,
		SUBCONNECT_EXCHANGE ,
		MAX					,	//	以降は記載しないこと.
	};

	public static ASM_SET[]		m_asm_set = null;
	/// <summary>
	/// Set when Setup fails; Awake then skips Add and schedules the quit coroutine.
	/// </summary>
	public static bool			failure	= false;

	[DllImport("nativeplugin")]
	public static extern int _GetAssemblyGainedIV(out IntPtr ptr);
	
	[DllImport("nativeplugin")]
	public static extern int _GetAssemblyGainedKey(out IntPtr ptr);

	[DllImport("nativeplugin")]
	public static extern int _DecodeStringFromBytes(byte[] data, int dize, out IntPtr ptr);
	
	[DllImport("nativeplugin")]
	public static extern void _NativeFree(IntPtr ptr);
	//アセンブリ本体
	private static System.Reflection.Assembly m_asm = null;

    /// <summary>
    /// Becomes true once the assembly has loaded. Because it is static, later Awake calls skip
    /// rebuilding the table and loading again.
    /// </summary>
    static bool m_init = false;
	//アセンブリを登録する関数
	void Entry()
	{
		SetTyp( ASM_NO.URL_API					, "URL_API"		 				);
		SetTyp( ASM_NO.URL_LOBBY				, "URL_LOBBY"		 			);
		SetTyp( ASM_NO.GAMEDEFINE				, "GAMEDEFINE"		 			);
		SetTyp( ASM_NO.BASE						, "BaseCalc"		 			);
		SetTyp( ASM_NO.BATTLEMNG_CORE			, "svBattleMngCore"		 			);
		SetTyp( ASM_NO.WORK						, "WorkCalc"		 			);
		SetTyp( ASM_NO.RESUME_ENCRYPT			, "Smilodon"		 			);
		SetTyp( ASM_NO.SUBCONNECT_EXCHANGE		, "SubConnectExchange"			);
	}

	private string GainedKey{
		get{
			IntPtr ptr;
			// The native buffer is copied into managed memory and then freed before being read as
			// UTF-8. A size of zero or less gives an empty string and frees nothing.
			int size = _GetAssemblyGainedKey(out ptr);
			string retStr = string.Empty;
			if (size > 0) {
				var arr = new byte[size];
				System.Runtime.InteropServices.Marshal.Copy(ptr, arr, 0, size);
				_NativeFree(ptr);
				retStr = Encoding.UTF8.GetString(arr);
			}
			return retStr;
		}
	}

	private string GainedIv{
		get{
			IntPtr ptr;
			// Same copy-then-free pattern as GainedKey, using the IV getter.
			int size = _GetAssemblyGainedIV(out ptr);
			string retStr = string.Empty;
			if (size > 0) {
				var arr = new byte[size];
				System.Runtime.InteropServices.Marshal.Copy(ptr, arr, 0, size);
				_NativeFree(ptr);
				retStr = Encoding.UTF8.GetString(arr);
			}
			return retStr;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		if( !m_init )
		{
			Init();
	        // asm/Libの解凍.
	        if( !m_init )
	        {
	            // Setup returns false when the resource is missing or the native decoder reports
	            // no bytes.
	            if (Setup(Resources.Load("Android/AsmLib") as TextAsset)){
	                m_init = true;
	            }else{
		            failure = true;
		        }
	        }
		}
        //解凍に失敗していたらキル.
		if (failure){
			StartCoroutine(killCoroutine());
			return;
		}
		// Runs on every Awake that gets this far, including after an earlier successful load, so
		// each slot gets a fresh object.
		for( ASM_NO no = ASM_NO.URL_API ; no < ASM_NO.MAX ; no++ )
		{
			Add( no );
		}

	}

	//キル.	
	private IEnumerator killCoroutine()
	{
		yield return new WaitForSeconds(2);
		Application.Quit();
	}


	private void Init()
	{
		// Skipped once loaded, so the existing slot objects are not replaced by empty ones.
		if( m_init )return;
		//解凍綾系アセンブリの比定
		m_asm_set = new ASM_SET[(int)ASM_NO.MAX];
		for( int i = 0 ; i < (int)ASM_NO.MAX ; i++ )
		{
		    m_asm_set[i] = new ASM_SET();
		}
		Entry();
	}
	public override void OnDestroy()
	{
		base.OnDestroy();
		Remove();
	
	}
	//アセンブリ名称とゲームオブジェクトを設定する関数
	private void SetTyp( ASM_NO no , string typeName , GameObject go = null )
	{
		m_asm_set[(int)no].m_typeName		= typeName;
		m_asm_set[(int)no].m_go				= go;
	}
	private bool Setup( TextAsset _assembly = null )		//	起動.
	{
		if( _assembly == null )	return false;
       	byte[] lockedAsset = _assembly.bytes;
		byte[] Key = StringToByteArray(GainedKey);
		byte[] IV = StringToByteArray(GainedIv);
        //===========================
        //  native の関数で複合化する.
        //===========================
        IntPtr ptr;
        // The native call takes only the raw asset bytes and their length. It returns a size and a
        // buffer that must be released with _NativeFree after copying.
        int size = _DecodeStringFromBytes(lockedAsset, lockedAsset.Length, out ptr);
        byte[] decyptedAsset = null;
		if (size > 0) {
            decyptedAsset = new byte[size];
			System.Runtime.InteropServices.Marshal.Copy(ptr, decyptedAsset, 0, size);
			_NativeFree(ptr);
		}else{
            return false;
        }
        // The image is loaded straight from memory; every later type lookup goes through m_asm.
        m_asm = System.Reflection.Assembly.Load(decyptedAsset);
		return true;

	}

	private void Remove()				//	終了.
	{
		if( m_asm_set != null )
		{
			for( int no = 0 ; no < m_asm_set.Length ; no++ )
			{
				ASM_SET _asm_set = m_asm_set[no];
				if( _asm_set.m_object != null )
				{
					// コンポーネントアタッチ.
					if( _asm_set.IsComponent() )
					{
						// Only component instances are destroyed through Unity; plain instances
						// are dropped by clearing the reference.
						Destroy( ((UnityEngine.Object)_asm_set.m_object) ) ;
					}
					_asm_set.m_object = null;
				}
			}
		}
		
	}

	private byte[] StringToByteArray(string value)
	{
		// 16進数から2文字ずつ切り出してbyteに変換
		byte[] data = new byte[value.Length / 2];
		for (var i = 0; i < value.Length; i += 2)
		{
			// Each two-character pair is parsed as one base-16 byte, so "0aff" gives {0x0A, 0xFF}.
			data[i / 2] = Convert.ToByte(value.Substring(i, 2), 16);
		}
		return data;
	}
    
	//複合化
	private byte[] DecodeStringFromBytes(byte[] value, byte[] Key, byte[] IV)
	{
		byte[] result = null; 
		using (RijndaelManaged rijndael = new RijndaelManaged())
		{
			// Uses Rijndael in CBC mode with PKCS7 padding. A null IV makes a random one.
			rijndael.Mode = CipherMode.CBC;
			rijndael.Padding = PaddingMode.PKCS7;
			rijndael.Key = Key;
			if (IV == null)
			{
				rijndael.GenerateIV();
			}
			else
			{
				rijndael.IV = IV;
			}
			var decryptor = rijndael.CreateDecryptor(rijndael.Key, rijndael.IV);

			using (var decryptStream = new MemoryStream(value))
			using (var cryptoStream = new CryptoStream(decryptStream, decryptor, CryptoStreamMode.Read))
			using (var reader = new BinaryReader(cryptoStream))
			{
				// Asks for as many bytes as the ciphertext holds, which is at least the plaintext
				// length after padding is removed, so ReadBytes stops at the end of the decrypted
				// stream.
				result = reader.ReadBytes((int)decryptStream.Length);
			}
		}

		return result;
	}

	private void Add( ASM_NO num )		//	追加.
	{
		// Ignores slot numbers beyond the table.
		if( m_asm_set.Length <= (int)num )	return;
		ASM_SET	_asm_set	= m_asm_set[(int)num];
        // コンポーネントアタッチ.
        if( _asm_set.IsComponent() )
        {
            AddComponentAssembly(_asm_set.m_go, _asm_set.m_typeName ,out _asm_set.m_object ,out _asm_set.m_type );
        }else{
            _asm_set.m_object = CreateInstance(_asm_set.m_typeName ,out _asm_set.m_type );
        }
	}

	//渡す文字列をクラスで作成
	private Type GetType(string typeName)
	{
		Type type = null;
		//なかったらnullを返す
		if( m_asm == null ) return null;
		type = m_asm.GetType( typeName );
		return type;
	}
		
	private void AddComponentAssembly( GameObject go , string typeName , out System.Object component,out Type type )
	{
		component		= null;
		type			= null;
		//なかったらnullを返す
		if( m_asm == null ) return;
		type = GetType(typeName);
		component = go.AddComponent(type);
	}
	private System.Object CreateInstance( string typeName,out Type type )
	{
		type			= null;
		//なかったらnullを返す
		if( m_asm == null ) return null;
		type = GetType(typeName);
        if(type == null ){
            return null;
        }
        // Builds the object through the type's own assembly. An unknown type name leaves both
        // object and type null, and InvokeMethod and GetMember then return null for that slot.
        return type.Assembly.CreateInstance( typeName );
	}

	//コンポーネントアタッチ.
	public System.Object InvokeMethod( ASM_NO num , string methodName , System.Object[] parameters   )
	{
		// Slot contents come from Add. Before Awake has run, m_asm_set is null.
		return InvokeMethod( m_asm_set[(int)num].m_object , m_asm_set[(int)num].m_type , methodName , parameters   );
	}

	//コンポーネントアタッチ
	private System.Object InvokeMethod( System.Object component,Type type , string methodName , System.Object[] parameters   )
	{
		if( component == null || type == null ) return null;
		//なかったらnullを返す
		if( m_asm == null ) return null;

		// The public method is found by name alone and invoked on the slot's object with the given
		// arguments.
		return type.GetMethod(methodName).Invoke( component , parameters );
	}

	//コンポーネントアタッチ
	public object GetMember( ASM_NO num , string memberName )
	{
		return GetMember( m_asm_set[(int)num].m_object , m_asm_set[(int)num].m_type , memberName );
	}
	//コンポーネントアタッチ
	private object GetMember( object obj,Type type , string memberName )
	{
		// Reads a public static field or property by name. Because the binding is static, the
		// value comes from the type rather than from obj.
		if( obj == null || type == null || string.IsNullOrEmpty( memberName ) ) return null;
		
		//静的でパブリックなフィールドまたはプロパティ
		return type.InvokeMember( memberName ,
			 BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField | BindingFlags.GetProperty,
			 null,
			 obj,
			 null);
	}
}
