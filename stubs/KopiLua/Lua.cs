// Stand-in for KopiLua (the Lua 5.1 C API ported to C#): the members the game calls, handing each
// on to KeraLua (Lua 5.4, native liblua54). Values behave as Lua 5.1 gave them: a number read back
// is a double, lua_tointeger truncates, lua_tostring writes a number as "%.14g".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;

[assembly: InternalsVisibleTo("LuaInterface")]

namespace KopiLua
{
	public static partial class Lua
	{
		//-------------------------------------------------------------------------------------------------
		// 型の番号 (lua.h, 5.1)

		public const int LUA_TNONE			= -1;
		public const int LUA_TNIL			= 0;
		public const int LUA_TBOOLEAN		= 1;
		public const int LUA_TLIGHTUSERDATA	= 2;
		public const int LUA_TNUMBER		= 3;
		public const int LUA_TSTRING		= 4;
		public const int LUA_TTABLE			= 5;
		public const int LUA_TFUNCTION		= 6;
		public const int LUA_TUSERDATA		= 7;
		public const int LUA_TTHREAD		= 8;

		public delegate int lua_CFunction(lua_State L);

		/// <summary>
		/// One Lua state (or a thread of it). The main states are the ones LuaInterface.Lua creates;
		/// a C function called on a coroutine gets a wrapper of that thread.
		/// </summary>
		public class lua_State
		{
			internal readonly KeraLua.Lua state;

			private static readonly Dictionary<IntPtr, lua_State> mains = new Dictionary<IntPtr, lua_State>();

			internal lua_State(KeraLua.Lua state) { this.state = state; }

			internal static lua_State Attach(KeraLua.Lua state)
			{
				var L = new lua_State(state);
				lock(mains) { mains[state.Handle] = L; }
				return L;
			}

			internal static void Detach(lua_State L)
			{
				lock(mains) { mains.Remove(L.state.Handle); }
			}

			internal static lua_State FromIntPtr(IntPtr p)
			{
				lock(mains)
				{
					lua_State L;
					if(mains.TryGetValue(p, out L)) return L;
				}
				return new lua_State(Thread(p));
			}

			/// <summary>
			/// A coroutine's state; strings cross as UTF-8, as on the main state.
			/// </summary>
			internal static KeraLua.Lua Thread(IntPtr p)
			{
				KeraLua.Lua state = KeraLua.Lua.FromIntPtr(p);
				state.Encoding = Encoding.UTF8;
				return state;
			}
		}

		/// <summary>
		/// KopiLua's char pointer; here a string holder. A string converts to it.
		/// </summary>
		public class CharPtr
		{
			private readonly string text;

			public CharPtr(string text) { this.text = text; }

			public static implicit operator CharPtr(string text) { return (text == null) ? null : new CharPtr(text); }

			public override string ToString() { return this.text; }
		}

		public class luaL_Reg
		{
			public CharPtr name;
			public lua_CFunction func;

			public luaL_Reg(CharPtr name, lua_CFunction func)
			{
				this.name = name;
				this.func = func;
			}
		}

		/// <summary>
		/// Raised by luaL_error; the C function trampoline turns it into a Lua error.
		/// </summary>
		internal class LuaRaise : Exception
		{
			public LuaRaise(string message) : base(message) {}
		}

		//-------------------------------------------------------------------------------------------------
		// C関数の受け渡し

		// The native side keeps only a function pointer, so each delegate handed to Lua is kept here
		// against the garbage collector, one per C# function.
		private static readonly Dictionary<lua_CFunction, KeraLua.LuaFunction> trampolines = new Dictionary<lua_CFunction, KeraLua.LuaFunction>();

		internal static KeraLua.LuaFunction Trampoline(lua_CFunction f)
		{
			lock(trampolines)
			{
				KeraLua.LuaFunction t;
				if(!trampolines.TryGetValue(f, out t))
				{
					t = p => CallCFunction(f, p);
					trampolines.Add(f, t);
				}
				return t;
			}
		}

		private static int CallCFunction(lua_CFunction f, IntPtr p)
		{
			lua_State L = lua_State.FromIntPtr(p);
			string error = null;
			try
			{
				return f(L);
			}
			catch(LuaRaise e)
			{
				error = e.Message;
			}
			catch(Exception e)
			{
				error = Where(L, 1) + e.GetType().Name + ": " + e.Message;
			}
			// A managed exception must not cross the native frames: it becomes a Lua error here,
			// outside the handler.
			return RaiseError(L.state, error);
		}

		internal static int RaiseError(KeraLua.Lua state, string message)
		{
			state.PushString(message);
			return state.Error();
		}

		internal static string Where(lua_State L, int level)
		{
			L.state.Where(level);
			string s = L.state.ToString(-1, false);
			L.state.Pop(1);
			return s ?? "";
		}

		//-------------------------------------------------------------------------------------------------
		// 数値の文字列化 (5.1 の LUA_NUMBER_FMT "%.14g")

		internal static string NumberToString(double n)
		{
			if(double.IsNaN(n)) return (BitConverter.DoubleToInt64Bits(n) < 0) ? "-nan" : "nan";
			if(double.IsPositiveInfinity(n)) return "inf";
			if(double.IsNegativeInfinity(n)) return "-inf";
			if(n == Math.Floor(n) && Math.Abs(n) < 1e14)
			{
				if(n == 0 && double.IsNegative(n)) return "-0";
				return ((long)n).ToString(CultureInfo.InvariantCulture);
			}
			string s = n.ToString("G14", CultureInfo.InvariantCulture);
			return s.Replace("E", "e");
		}

		//-------------------------------------------------------------------------------------------------
		// スタック

		public static int	lua_gettop(lua_State L)					{ return L.state.GetTop(); }
		public static void	lua_settop(lua_State L, int idx)		{ L.state.SetTop(idx); }
		public static void	lua_pop(lua_State L, int n)				{ L.state.Pop(n); }
		public static void	lua_remove(lua_State L, int idx)		{ L.state.Remove(idx); }
		public static void	lua_pushvalue(lua_State L, int idx)		{ L.state.PushCopy(idx); }

		//-------------------------------------------------------------------------------------------------
		// テーブル

		public static void	lua_newtable(lua_State L)				{ L.state.NewTable(); }
		public static void	lua_gettable(lua_State L, int idx)		{ L.state.GetTable(idx); }
		public static void	lua_rawget(lua_State L, int idx)		{ L.state.RawGet(idx); }
		public static void	lua_rawset(lua_State L, int idx)		{ L.state.RawSet(idx); }
		public static void	lua_setglobal(lua_State L, CharPtr name)	{ L.state.SetGlobal(name.ToString()); }
		public static int	lua_setmetatable(lua_State L, int idx)	{ L.state.SetMetaTable(idx); return 1; }
		public static int	lua_next(lua_State L, int idx)			{ return L.state.Next(idx) ? 1 : 0; }
		public static uint	lua_objlen(lua_State L, int idx)		{ return (uint)L.state.RawLen(idx); }

		//-------------------------------------------------------------------------------------------------
		// 積む

		public static void	lua_pushnil(lua_State L)				{ L.state.PushNil(); }
		public static void	lua_pushinteger(lua_State L, int n)		{ L.state.PushInteger(n); }
		public static void	lua_pushboolean(lua_State L, int b)		{ L.state.PushBoolean(b != 0); }

		/// <summary>
		/// Lua 5.1 had only doubles. A whole number goes in as a 5.4 integer so that scripts print
		/// it as 5.1 did ("3", not "3.0"); any other value goes in as a float.
		/// </summary>
		public static void	lua_pushnumber(lua_State L, double n)	{ PushNumber(L.state, n); }

		internal static void PushNumber(KeraLua.Lua state, double n)
		{
			if(n == Math.Floor(n) && Math.Abs(n) <= 9007199254740992.0 && !(n == 0 && double.IsNegative(n)))
			{
				state.PushInteger((long)n);
			}
			else
			{
				state.PushNumber(n);
			}
		}

		public static void	lua_pushstring(lua_State L, CharPtr s)
		{
			if(s == null)
			{
				L.state.PushNil();
			}
			else
			{
				L.state.PushString(s.ToString());
			}
		}

		public static void	lua_pushcfunction(lua_State L, lua_CFunction f)	{ L.state.PushCFunction(Trampoline(f)); }

		//-------------------------------------------------------------------------------------------------
		// 調べる・取り出す

		public static int	lua_type(lua_State L, int idx)			{ return (int)L.state.Type(idx); }
		public static int	lua_isnumber(lua_State L, int idx)		{ return L.state.IsNumber(idx) ? 1 : 0; }
		public static int	lua_isstring(lua_State L, int idx)		{ return L.state.IsStringOrNumber(idx) ? 1 : 0; }
		public static bool	lua_isboolean(lua_State L, int idx)		{ return L.state.Type(idx) == KeraLua.LuaType.Boolean; }
		public static bool	lua_istable(lua_State L, int idx)		{ return L.state.Type(idx) == KeraLua.LuaType.Table; }
		public static bool	lua_isnoneornil(lua_State L, int idx)	{ return L.state.IsNoneOrNil(idx); }

		public static double	lua_tonumber(lua_State L, int idx)	{ return L.state.ToNumber(idx); }
		/// <summary>
		/// Truncates toward zero as 5.1 did; 5.4's own lua_tointeger gives 0 for 1.5.
		/// </summary>
		public static int		lua_tointeger(lua_State L, int idx)	{ return (int)L.state.ToNumber(idx); }
		public static int		lua_toboolean(lua_State L, int idx)	{ return L.state.ToBoolean(idx) ? 1 : 0; }

		/// <summary>
		/// null unless the value is a string or a number; a number is written as 5.1 wrote it and,
		/// as in 5.1, the slot then holds that string.
		/// </summary>
		public static CharPtr	lua_tostring(lua_State L, int idx)
		{
			switch(L.state.Type(idx))
			{
			case KeraLua.LuaType.String:
				return L.state.ToString(idx, false);
			case KeraLua.LuaType.Number:
			{
				string s = NumberToString(L.state.ToNumber(idx));
				int abs = L.state.AbsIndex(idx);
				L.state.PushString(s);
				L.state.Replace(abs);
				return s;
			}
			default:
				return null;
			}
		}

		//-------------------------------------------------------------------------------------------------
		// 補助ライブラリ

		/// <summary>
		/// Raises a Lua error "where: message". The format takes %s, %d, %f, %c and %% as
		/// lua_pushfstring does. It does not return: the C function that called it ends there.
		/// </summary>
		public static int luaL_error(lua_State L, CharPtr fmt, params object[] p)
		{
			throw new LuaRaise(Where(L, 1) + Format(fmt == null ? "" : fmt.ToString(), p));
		}

		private static string Format(string fmt, object[] p)
		{
			var sb = new StringBuilder();
			int arg = 0;
			for(int i = 0; i < fmt.Length; ++i)
			{
				char c = fmt[i];
				if(c != '%' || i + 1 >= fmt.Length)
				{
					sb.Append(c);
					continue;
				}
				char f = fmt[++i];
				object v = (p != null && arg < p.Length) ? p[arg] : null;
				switch(f)
				{
				case 's': sb.Append(v == null ? "(null)" : v.ToString()); ++arg; break;
				case 'd': sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); ++arg; break;
				case 'f': sb.Append(NumberToString(Convert.ToDouble(v, CultureInfo.InvariantCulture))); ++arg; break;
				case 'c': sb.Append(Convert.ToChar(v, CultureInfo.InvariantCulture)); ++arg; break;
				case '%': sb.Append('%'); break;
				default: sb.Append('%').Append(f); break;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// 5.1 luaL_register: with a name, the functions go into the global table of that name
		/// ("_G" is the global table itself), made if missing and kept in package.loaded; the
		/// table is left on the stack. The list ends at the first entry without a name.
		/// </summary>
		public static void luaL_register(lua_State L, CharPtr libname, luaL_Reg[] l)
		{
			KeraLua.Lua s = L.state;
			if(libname != null)
			{
				string name = libname.ToString();
				if(name == "_G")
				{
					s.PushGlobalTable();
				}
				else
				{
					s.GetGlobal(name);
					if(s.Type(-1) != KeraLua.LuaType.Table)
					{
						s.Pop(1);
						s.NewTable();
						s.PushCopy(-1);
						s.SetGlobal(name);
					}
				}
				if(s.GetGlobal("package") == KeraLua.LuaType.Table)
				{
					if(s.GetField(-1, "loaded") == KeraLua.LuaType.Table)
					{
						s.PushCopy(-3);
						s.SetField(-2, name);
					}
					s.Pop(1);
				}
				s.Pop(1);
			}
			for(int i = 0; i < l.Length && l[i].name != null; ++i)
			{
				s.PushCFunction(Trampoline(l[i].func));
				s.SetField(-2, l[i].name.ToString());
			}
		}
	}
}
