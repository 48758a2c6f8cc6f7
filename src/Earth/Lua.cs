/*
 * Wraps the KopiLua stack API for reading and pushing values, and builds read-only global tables
 * from name/number pairs. A registered table is a proxy that holds the real data table in its raw
 * ".table" field. The proxy's metatable sends every other read to LuaReadOnlyIndex, which raises
 * an error for undefined keys, and every write to a key the proxy lacks to LuaReadOnlyNewIndex,
 * which always raises. The proxy also carries raw DumpTable and Length functions that reach the
 * data table the same way. The keyed getters pop what they push, while ToTable leaves the fetched
 * value on the stack.
 */
using System;
using KopiLua;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Debug = UnityEngine.Debug;

namespace Earth
{
	public static class Lua
	{
		//-------------------------------------------------------------------------------------------------
		// リードオンリーなテーブルのメタテーブルのキーです、変更しないでください

		private const string READONLY_BASE_TABLE = ".table";

		//-------------------------------------------------------------------------------------------------
		// 値変換

		public static int	Count( KopiLua.Lua.lua_State L) { return KopiLua.Lua.lua_gettop(L); }
		/// <summary>
		/// Only shrinks the stack: with top 5, count 3 drops two values, while count 7 does
		/// nothing.
		/// </summary>
		public static void	SetCount(KopiLua.Lua.lua_State L, int count)	{ if (count < KopiLua.Lua.lua_gettop(L)) KopiLua.Lua.lua_settop(L, count); }
		/// <summary>
		/// True both for nil and for an index past the top (none).
		/// </summary>
		public static bool	IsNull(KopiLua.Lua.lua_State L, int idx)		{ return KopiLua.Lua.lua_isnoneornil(L, idx); }

		/// <summary>
		/// lua_isnumber also accepts strings convertible to numbers and does not check for a whole
		/// number, so IsInt, IsFloat and IsDouble give the same answer for any value.
		/// </summary>
		public static bool	IsInt(KopiLua.Lua.lua_State L, int idx)			{ return (0 != KopiLua.Lua.lua_isnumber(L, idx)); }
		public static bool	IsFloat(KopiLua.Lua.lua_State L, int idx)		{ return (0 != KopiLua.Lua.lua_isnumber(L, idx)); }
		public static bool	IsDouble(KopiLua.Lua.lua_State L, int idx)		{ return (0 != KopiLua.Lua.lua_isnumber(L, idx)); }
		public static bool	IsBool(KopiLua.Lua.lua_State L, int idx)		{ return KopiLua.Lua.lua_isboolean(L, idx); }
		/// <summary>
		/// lua_isstring is also true for numbers.
		/// </summary>
		public static bool	IsString(KopiLua.Lua.lua_State L, int idx)		{ return (0 != KopiLua.Lua.lua_isstring(L, idx)); }

		/// <summary>
		/// lua_tointeger yields 0 when the value is neither a number nor a numeric string.
		/// </summary>
		public static int		ToInt(KopiLua.Lua.lua_State L, int idx)		{ return KopiLua.Lua.lua_tointeger(L, idx); }
		public static float		ToFloat(KopiLua.Lua.lua_State L, int idx)	{ return (float)KopiLua.Lua.lua_tonumber(L, idx); }
		public static double	ToDouble(KopiLua.Lua.lua_State L, int idx)	{ return KopiLua.Lua.lua_tonumber(L, idx); }
		/// <summary>
		/// Lua truthiness applies: only nil and false give false, so a numeric 0 reads as true.
		/// </summary>
		public static bool		ToBool(KopiLua.Lua.lua_State L, int idx)	{ return KopiLua.Lua.lua_toboolean(L, idx) == 0 ? false : true; }
		/// <summary>
		/// Returns null for values that are neither strings nor numbers; lua_tostring converts a
		/// number to a string in place on the stack.
		/// </summary>
		public static string	ToString(KopiLua.Lua.lua_State L, int idx)	{ return KopiLua.Lua.lua_isstring(L, idx) == 0 ? null : KopiLua.Lua.lua_tostring(L, idx).ToString(); }

		public static bool		IsTable(KopiLua.Lua.lua_State L, int idx)	{ return KopiLua.Lua.lua_istable(L, idx); }

		/// <summary>
		/// The keyed overloads push the key, look it up with lua_gettable and then pop the result.
		/// The key push shifts negative indices by one, so tableIdx should be absolute or already
		/// count that push. lua_gettable honours metamethods, so on a read-only proxy an undefined
		/// key raises an error instead of reading as nil.
		/// </summary>
		public static bool	IsNull(KopiLua.Lua.lua_State L, int tableIdx, string key)	{ KopiLua.Lua.lua_pushstring(L, key); KopiLua.Lua.lua_gettable(L, tableIdx); bool ret = IsNull(L, -1); KopiLua.Lua.lua_pop(L, 1); return ret; }
		public static bool	IsNull(KopiLua.Lua.lua_State L, int tableIdx, int key)		{ KopiLua.Lua.lua_pushinteger(L, key); KopiLua.Lua.lua_gettable(L, tableIdx); bool ret = IsNull(L, -1); KopiLua.Lua.lua_pop(L, 1); return ret; }

		public static int	ToInt(KopiLua.Lua.lua_State L, int tableIdx, string key)	{ KopiLua.Lua.lua_pushstring(L, key); KopiLua.Lua.lua_gettable(L, tableIdx); int ret = ToInt(L, -1); KopiLua.Lua.lua_pop(L, 1); return ret; }
		public static int	ToInt(KopiLua.Lua.lua_State L, int tableIdx, int key)		{ KopiLua.Lua.lua_pushinteger(L, key); KopiLua.Lua.lua_gettable(L, tableIdx); int ret = ToInt(L, -1); KopiLua.Lua.lua_pop(L, 1); return ret; }

		public static float		ToFloat(KopiLua.Lua.lua_State L, int tableIdx, string key)	{ KopiLua.Lua.lua_pushstring(L, key); KopiLua.Lua.lua_gettable(L, tableIdx); float ret = ToFloat(L, -1); KopiLua.Lua.lua_pop(L, 1); return ret; }
		public static float		ToFloat(KopiLua.Lua.lua_State L, int tableIdx, int key)		{ KopiLua.Lua.lua_pushinteger(L, key); KopiLua.Lua.lua_gettable(L, tableIdx); float ret = ToFloat(L, -1); KopiLua.Lua.lua_pop(L, 1); return ret; }
		
		public static double	ToDouble(KopiLua.Lua.lua_State L, int tableIdx, string key)	{ KopiLua.Lua.lua_pushstring(L, key); KopiLua.Lua.lua_gettable(L, tableIdx); double ret = ToDouble(L, -1); KopiLua.Lua.lua_pop(L, 1); return ret; }
		public static double	ToDouble(KopiLua.Lua.lua_State L, int tableIdx, int key)	{ KopiLua.Lua.lua_pushinteger(L, key); KopiLua.Lua.lua_gettable(L, tableIdx); double ret = ToDouble(L, -1); KopiLua.Lua.lua_pop(L, 1); return ret; }

		public static bool		ToBool(KopiLua.Lua.lua_State L, int tableIdx, string key)	{ KopiLua.Lua.lua_pushstring(L, key); KopiLua.Lua.lua_gettable(L, tableIdx); bool ret = ToBool(L, -1); KopiLua.Lua.lua_pop(L, 1); return ret; }
		public static bool		ToBool(KopiLua.Lua.lua_State L, int tableIdx, int key)		{ KopiLua.Lua.lua_pushinteger(L, key); KopiLua.Lua.lua_gettable(L, tableIdx); bool ret = ToBool(L, -1); KopiLua.Lua.lua_pop(L, 1); return ret; }
			
		public static string	ToString(KopiLua.Lua.lua_State L, int tableIdx, string key)	{ KopiLua.Lua.lua_pushstring(L, key); KopiLua.Lua.lua_gettable(L, tableIdx); string ret = ToString(L, -1); KopiLua.Lua.lua_pop(L, 1); return ret; }
		public static string	ToString(KopiLua.Lua.lua_State L, int tableIdx, int key)	{ KopiLua.Lua.lua_pushinteger(L, key); KopiLua.Lua.lua_gettable(L, tableIdx); string ret = ToString(L, -1); KopiLua.Lua.lua_pop(L, 1); return ret; }

		/// <summary>
		/// Leaves the fetched value on the stack and returns its absolute index when it is a table;
		/// otherwise it returns 0 with the non-table still pushed. The caller pops it either way.
		/// For example, with three values already on the stack, a table result sits at index 4 and
		/// 4 is returned.
		/// </summary>
		public static int		ToTable(KopiLua.Lua.lua_State L, int tableIdx, string key)	{ KopiLua.Lua.lua_pushstring(L, key); KopiLua.Lua.lua_gettable(L, tableIdx); int ret = Count(L); return IsTable(L, ret) ? ret : 0; }
		public static int		ToTable(KopiLua.Lua.lua_State L, int tableIdx, int key)		{ KopiLua.Lua.lua_pushinteger(L, key); KopiLua.Lua.lua_gettable(L, tableIdx); int ret = Count(L); return IsTable(L, ret) ? ret : 0; }

		/// <summary>
		/// Empties the whole stack.
		/// </summary>
		public static void		Clear(KopiLua.Lua.lua_State L)								{ KopiLua.Lua.lua_settop(L, 0); }

		public static void PushValue(KopiLua.Lua.lua_State L, int value)		{ KopiLua.Lua.lua_pushinteger(L, value); }
		/// <summary>
		/// Floats are widened to double for lua_pushnumber.
		/// </summary>
		public static void PushValue(KopiLua.Lua.lua_State L, float value)		{ KopiLua.Lua.lua_pushnumber(L, value); }
		public static void PushValue(KopiLua.Lua.lua_State L, double value)		{ KopiLua.Lua.lua_pushnumber(L, value); }
		public static void PushValue(KopiLua.Lua.lua_State L, bool value)		{ KopiLua.Lua.lua_pushboolean(L, value ? 1 : 0); }
		public static void PushValue(KopiLua.Lua.lua_State L, string value)		{ KopiLua.Lua.lua_pushstring(L, value); }

		//-------------------------------------------------------------------------------------------------
		// luaのエラーハンドリング

		public static int LError(KopiLua.Lua.lua_State L, KopiLua.Lua.CharPtr fmt, params object[] p)
		{
			// luaL_error formats with Lua's own specifiers (%s, %d), prepends the script position
			// and raises the error; the int return lets callbacks write return LError(...).
			return KopiLua.Lua.luaL_error(L, fmt, p);
		}

		//-------------------------------------------------------------------------------------------------
		// リードオンリーなテーブル系の定義

		// 読み取り専用テーブルへの書き込み
		private static int LuaReadOnlyNewIndex(KopiLua.Lua.lua_State L)
		{
			// Runs as __newindex for any key the proxy does not already hold raw, so adding or
			// changing a data field always raises.
			return LError(L, "Attempt to modify read-only table");
		}

		// 読み取り専用テーブルからの読み込み
		private static int LuaReadOnlyIndex(KopiLua.Lua.lua_State L)
		{
			// Called as __index with the proxy at 1 and the key at 2; the next four calls build
			// the stack [proxy, key, data, data[key]].
			PushValue(L, READONLY_BASE_TABLE);
			// -3 is the proxy here; rawget reads the field without metamethods.
			KopiLua.Lua.lua_rawget(L, -3);
			KopiLua.Lua.lua_pushvalue(L, -2);
			// Looks the key up in the data table, honouring any metatable the data table has.
			KopiLua.Lua.lua_gettable(L, -2);

			if(IsNull(L, -1))
			{
				// A nil value counts as undefined too; for example, data {A=1} read as T.B fails
				// naming B. Index -3 is the key, and ToString gives null for a key that is neither
				// string nor number.
				return LError(L, "Attempt to access undefined key:%s", ToString(L, -3));
			}

			// Removing index -2 three times drops data, key and proxy in turn, so the value is the
			// only result.
			KopiLua.Lua.lua_remove(L, -2);
			KopiLua.Lua.lua_remove(L, -2);
			KopiLua.Lua.lua_remove(L, -2);
			
			return 1;
		}

		/// <summary>
		/// Exposed as the proxy's raw Length field rather than __len, so it runs only when called,
		/// as T:Length(). The proxy must be the last argument, because the lookup uses -2 after the
		/// key push. lua_objlen counts the data table's array part, so a table built only from
		/// string keys, as RegisterROTable builds, reports 0.
		/// </summary>
		private static int LuaReadonlyLenEvent(KopiLua.Lua.lua_State L)
		{
			PushValue(L, READONLY_BASE_TABLE);
			KopiLua.Lua.lua_rawget(L, -2);
			int len = (int)KopiLua.Lua.lua_objlen(L, -1);
			// Clears arguments and temporaries so the length is the only result.
			KopiLua.Lua.lua_settop(L, 0);
			PushValue(L, len);
			return 1;
		}

		/// <summary>
		/// Logs the table at -1, one line per entry, indented by nLevel spaces. A nested table is
		/// walked by the recursive call and logged as its own entry before the parent's, because
		/// each level logs only after its loop. The stack is left as found, and a non-table logs
		/// nothing.
		/// </summary>
		private static int LuaPrintTable(KopiLua.Lua.lua_State L, int nLevel = 0)
		{
			if(!IsTable(L, -1))
			{
				return 0;
			}

			var str = new System.Text.StringBuilder();
			
			// table is in the stack at index 't' 
			KopiLua.Lua.lua_pushnil(L);  // first key
			// lua_next pops the key and pushes the next key and value, or pushes nothing and
			// returns 0 once the table is exhausted.
			while (KopiLua.Lua.lua_next(L, -2) != 0) {
				// uses 'key' (at index -2) and 'value' (at index -1) 

				for(int i=0;i<nLevel;++i) str.Append(" ");

				switch (KopiLua.Lua.lua_type(L, -2))
				{
				case KopiLua.Lua.LUA_TBOOLEAN:
					str.Append(ToBool(L, -2)).Append(":");
					break;

				case KopiLua.Lua.LUA_TNIL:
					str.Append("Nil:");
					break;

				case KopiLua.Lua.LUA_TNUMBER:
					var nValue = ToDouble(L, -2);
					str.Append("[").Append(nValue).Append("]:");
					break;
				
				case KopiLua.Lua.LUA_TSTRING:
					str.Append("'").Append(ToString(L, -2)).Append("':");
					break;
				
				default:
					str.Append("UNSUP:");
					break;
				}
				
				switch (KopiLua.Lua.lua_type(L, -1))
				{
				case KopiLua.Lua.LUA_TBOOLEAN:
					str.Append(ToBool(L, -1)).AppendLine();
					break;

				case KopiLua.Lua.LUA_TNIL:
					str.AppendLine("Nil");
					break;
					
				case KopiLua.Lua.LUA_TNUMBER:
					var nValue = ToDouble(L, -1);
					str.Append(nValue).AppendLine();
					break;
					
				case KopiLua.Lua.LUA_TSTRING:
					str.Append("'").Append(ToString(L, -1)).AppendLine("'");
					break;

				case KopiLua.Lua.LUA_TTABLE:
					str.AppendLine("table");
					// The value is at -1, where the recursive call expects its table.
					LuaPrintTable(L, nLevel+1);
					break;

				case KopiLua.Lua.LUA_TFUNCTION:
					// Any function, Lua or C, is labelled CFunction.
					str.AppendLine("CFunction");
					break;

				case KopiLua.Lua.LUA_TLIGHTUSERDATA:
					str.AppendLine("LightUserData");
					break;

				case KopiLua.Lua.LUA_TTHREAD:
					str.AppendLine("thread");
					break;

				default:
					str.AppendLine("UNSUP");
					break;
				}
				
				// removes 'value'; keeps 'key' for next iteration 
				KopiLua.Lua.lua_pop(L, 1);
			}
			Debug.Log(str.ToString());
			
			return 0;
		}

		/// <summary>
		/// Body of the proxy's DumpTable method: with the proxy on top, as in T:DumpTable(), it
		/// fetches the data table, logs it and pops it again. Anything else on top is ignored, and
		/// no Lua values are returned.
		/// </summary>
		private static int LuaBindTable(KopiLua.Lua.lua_State L)
		{
			// テーブルかチェックする
			int tblIdx = -1;
			if(!IsTable(L, tblIdx))
			{
				return 0;
			}
			
			PushValue(L, READONLY_BASE_TABLE);
			KopiLua.Lua.lua_rawget(L, -2);
			
			// table is in the stack at index 't' 
			LuaPrintTable(L, 0);
			KopiLua.Lua.lua_pop(L, 1);
			
			return 0;
		}


		/// <summary>
		/// Pushing the key and value moves a relative table index down by two, so a negative nIndex
		/// is adjusted; for example, -1 (table on top) becomes -3. Absolute indices need no change.
		/// lua_rawset bypasses metamethods, pops the key and value, and overwrites an existing key.
		/// </summary>
		public static void LuaDeclareMember (KopiLua.Lua.lua_State L, int nIndex, string pName, bool value)
		{
			PushValue(L, pName);
			PushValue(L, value);
			
			if(nIndex < 0)
				nIndex -= 2;
			
			KopiLua.Lua.lua_rawset(L, nIndex);
		}
		
		/// <summary>
		/// Same as the bool form; the int is pushed with lua_pushinteger.
		/// </summary>
		public static void LuaDeclareMember (KopiLua.Lua.lua_State L, int nIndex, string pName, int value)
		{
			PushValue(L, pName);
			PushValue(L, value);
			
			if(nIndex < 0)
				nIndex -= 2;
			
			KopiLua.Lua.lua_rawset(L, nIndex);
		}
		
		/// <summary>
		/// The float is stored as a Lua number (double).
		/// </summary>
		public static void LuaDeclareMember (KopiLua.Lua.lua_State L, int nIndex, string pName, float value)
		{
			PushValue(L, pName);
			PushValue(L, value);
			
			if(nIndex < 0)
				nIndex -= 2;
			
			KopiLua.Lua.lua_rawset(L, nIndex);
		}
		
		public static void LuaDeclareMember (KopiLua.Lua.lua_State L, int nIndex, string pName, double value)
		{
			PushValue(L, pName);
			PushValue(L, value);
			
			if(nIndex < 0)
				nIndex -= 2;
			
			KopiLua.Lua.lua_rawset(L, nIndex);
		}

		public static void LuaDeclareMember (KopiLua.Lua.lua_State L, int nIndex, string pName, string value)
		{
			PushValue(L, pName);
			PushValue(L, value);
			
			if(nIndex < 0)
				nIndex -= 2;
			
			KopiLua.Lua.lua_rawset(L, nIndex);
		}

		//-------------------------------------------------------------------------------------------------
		// LuaDefTable :テーブル

		public static void RegisterROTable(KopiLua.Lua.lua_State L, string pTableName, Dictionary<string, int> dic)
		{
			int nTop = KopiLua.Lua.lua_gettop( L );
			// The data table is built first; LuaSetReadonlyTable then swaps it on the stack for
			// its read-only proxy, and lua_setglobal pops that proxy, leaving the stack as it
			// started. For example, {"A":1} registered as T lets scripts read T.A as 1, while T.B
			// and T.A = 2 raise errors.
			KopiLua.Lua.lua_newtable( L );

			foreach(var item in dic)
			{
				LuaDeclareMember(L, -1, item.Key, item.Value);
			}

			// メタテーブルを設定する
			LuaSetReadonlyTable( L );
			
			KopiLua.Lua.lua_setglobal( L, pTableName );
		}

		/// <summary>
		/// Name/number pair for the array-based registration.
		/// </summary>
		public struct LUADEF
		{
			public string	name;
			public int		num;
			public LUADEF(string name, int num) { this.name = name; this.num = num; }
		}

		/// <summary>
		/// Array form of RegisterROTable; a repeated name keeps the later number.
		/// </summary>
		[System.Obsolete("use RegisterROTable (LuaState L, string pTableName, LuaDefTable dic)")]
		public static void LuaRegisterROTable(KopiLua.Lua.lua_State L, string pTableName, Lua.LUADEF[] pDefs)
		{
			int nTop = KopiLua.Lua.lua_gettop( L );
			KopiLua.Lua.lua_newtable( L );
			
			for(int i=0; i<pDefs.Length; ++i)
			{
				LuaDeclareMember(L, -1, pDefs[i].name, pDefs[i].num);
			}
			
			// メタテーブルを設定する
			LuaSetReadonlyTable( L );
			
			KopiLua.Lua.lua_setglobal( L, pTableName );
		}

		public struct LUADEFTBL
		{
			public string	name;
			public Lua.LUADEF[] def;
			public LUADEFTBL(string name, Lua.LUADEF[] def) { this.name = name; this.def = def; }
		}

		[System.Obsolete("use RegisterROTable (LuaState L, string pTableName, LuaDefTable dic)")]
		public static void LuaRegisterROTables(KopiLua.Lua.lua_State L, Lua.LUADEFTBL[] pDefTable)
		{
			// Registers one global per entry; a repeated table name replaces the earlier global.
			for(int i=0; i<pDefTable.Length; ++i)
			{
				LuaRegisterROTable(L, pDefTable[i].name, pDefTable[i].def);
			}
		}

		//-------------------------------------------------------------------------------------------------
		// メタテーブル設定

		// 現在トップにあるバインド用テーブルのメタテーブルを設定します
		//
		// テーブルの状態で
		//	・値の参照 : data.a -> data["a"] -> OK
		//	・値の設定 : data.b = 999 -> data["b"] = 999 エラー
		//	・関数呼び出し : data.c = function() ... エラー
		//	・メソッド呼び出し : data:d("text") -> data.d(data, "text") エラー
		//	・配列の要素数 : #data -> data.Length になる予定
		//	・素のindex触る : data[] -> data.Content[] 触ってくんな
		//  
		//	といった挙動を防ぎます

		public static void LuaSetReadonlyTable(KopiLua.Lua.lua_State L)
		{
			// Absolute index of the data table, kept so it stays valid while the proxy and
			// metatable are pushed above it.
			int nBindTable = KopiLua.Lua.lua_gettop(L);
			// The proxy: an empty table whose raw fields are only the two methods and the data
			// reference.
			KopiLua.Lua.lua_newtable(L);
			
			// リードオンリーテーブル用メソッドの登録
			KopiLua.Lua.lua_pushstring(L, "DumpTable");
			KopiLua.Lua.lua_pushcfunction(L, LuaBindTable);
			// -3 is the proxy: [data, proxy, key, function].
			KopiLua.Lua.lua_rawset(L, -3);

			// lenイベントの追加 JPN が使ってる可能性がある
			KopiLua.Lua.lua_pushstring(L, "Length");
			KopiLua.Lua.lua_pushcfunction(L, LuaReadonlyLenEvent);
			KopiLua.Lua.lua_rawset(L, -3);
			
			// リードオンリーテーブルメタテーブルの作成
			KopiLua.Lua.lua_newtable(L);
			
			// インデックスに対するメソッドを登録
			KopiLua.Lua.lua_pushstring(L, "__index");
			// -3 is now the metatable, which sits above the proxy.
			KopiLua.Lua.lua_pushcfunction(L, LuaReadOnlyIndex);
			KopiLua.Lua.lua_rawset(L, -3);
			
			// リードオンリーテーブルのテーブルの指定
			KopiLua.Lua.lua_pushstring(L, READONLY_BASE_TABLE);
			KopiLua.Lua.lua_pushvalue(L, nBindTable); // ここでリードオンリーなテーブルへの参照を渡す
			// The stack is [data, proxy, metatable, key, data], so -4 stores the data reference on
			// the proxy, not on the metatable.
			KopiLua.Lua.lua_rawset(L, -4);
			
			// newIndexに対するメソッドを登録
			KopiLua.Lua.lua_pushstring(L, "__newindex");
			KopiLua.Lua.lua_pushcfunction(L, LuaReadOnlyNewIndex);
			KopiLua.Lua.lua_rawset(L, -3);

			// メタテーブルが参照できないようにする
			KopiLua.Lua.lua_pushstring(L, "__metatable");
			// With __metatable set, getmetatable on the proxy returns 0 and setmetatable on it
			// raises, so scripts cannot strip the protection.
			KopiLua.Lua.lua_pushinteger(L, 0);
			KopiLua.Lua.lua_rawset(L, -3);

			// リードオンリーなメタテーブルの登録
			// myvar = setmetatable({}, new_readonly_table)
			KopiLua.Lua.lua_setmetatable(L, -2);
			// Removes the data table and leaves the proxy in its slot, so the stack height is
			// unchanged; the data stays reachable through the proxy's .table field.
			KopiLua.Lua.lua_remove(L, -2);
		}

		//-------------------------------------------------------------------------------------------------
		// その他

		public static bool IsRunning( LuaMng.LuaInfo luaInfo )
		{
			// True only for a non-null info whose isFinish is false.
			if( luaInfo != null && luaInfo.isFinish == false )
			{
				return true;
			}
			
			return false;
		}
	}
}
