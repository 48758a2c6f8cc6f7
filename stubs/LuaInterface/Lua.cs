// Stand-in for LuaInterface (KopiLuaInterface, with the game's static onError): Lua, LuaFunction and
// LuaTable over one NLua/KeraLua state, which KopiLua calls reach through luaState. Values come
// back as Lua 5.1 gave them: numbers as double, a call without results as null. A script error
// goes to onError when one is set (the call then answers null), else it is thrown as
// LuaScriptException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace LuaInterface
{
	public class LuaException : Exception
	{
		public LuaException(string message) : base(message) {}
	}

	public class LuaScriptException : LuaException
	{
		public LuaScriptException(string message) : base(message) {}
	}

	public class Lua : IDisposable
	{
		/// <summary>
		/// Told each script error as its message, in place of the exception.
		/// </summary>
		public static Action<string> onError;

		public KopiLua.Lua.lua_State luaState;

		private NLua.Lua nlua;
		internal KeraLua.Lua state;
		// Registered glue functions: the native side holds only pointers to these.
		private readonly List<KeraLua.LuaFunction> functions = new List<KeraLua.LuaFunction>();
		private int refIndex;
		private int refNewIndex;
		// References of LuaTable/LuaFunction objects the garbage collector has finalized; released
		// on the state's own thread at the next call.
		internal readonly System.Collections.Concurrent.ConcurrentQueue<int> released = new System.Collections.Concurrent.ConcurrentQueue<int>();

		// Lua 5.1 names that 5.4 dropped, and 5.1's way of writing a number ("%.14g").
		private const string PRELUDE = @"
unpack = unpack or table.unpack
loadstring = loadstring or load
table.getn = table.getn or function(t) return #t end
table.maxn = table.maxn or function(t) local n = 0 for k in pairs(t) do if type(k) == 'number' and k > n then n = k end end return n end
math.pow = math.pow or function(x, y) return x ^ y end
math.mod = math.mod or math.fmod
math.ldexp = math.ldexp or function(m, e) return m * 2.0 ^ e end
math.log10 = math.log10 or function(x) return math.log(x, 10) end
math.cosh = math.cosh or function(x) return (math.exp(x) + math.exp(-x)) / 2 end
math.sinh = math.sinh or function(x) return (math.exp(x) - math.exp(-x)) / 2 end
math.tanh = math.tanh or function(x) local a, b = math.exp(x), math.exp(-x) return (a - b) / (a + b) end
string.gfind = string.gfind or string.gmatch
do
	local rawtostring = tostring
	tostring = function(v)
		if math.type(v) == 'float' then
			if v ~= v then return 'nan' end
			if v == math.huge then return 'inf' end
			if v == -math.huge then return '-inf' end
			return (string.format('%.14g', v))
		end
		return rawtostring(v)
	end
	local rawprint, select, concat = print, select, table.concat
	print = function(...)
		local t = {}
		for i = 1, select('#', ...) do t[i] = tostring((select(i, ...))) end
		rawprint(concat(t, '\t'))
	end
end
return function(t, k) return t[k] end, function(t, k, v) t[k] = v end
";

		public Lua()
		{
			this.nlua = new NLua.Lua();
			this.state = this.nlua.State;
			this.state.Encoding = System.Text.Encoding.UTF8;
			this.luaState = KopiLua.Lua.lua_State.Attach(this.state);

			int top = this.state.GetTop();
			if(this.state.LoadString(PRELUDE, "prelude") != KeraLua.LuaStatus.OK || this.state.PCall(0, 2, 0) != KeraLua.LuaStatus.OK)
			{
				string message = this.state.ToString(-1, false);
				this.state.SetTop(top);
				throw new LuaException(message);
			}
			this.refNewIndex = this.state.Ref(KeraLua.LuaRegistry.Index);
			this.refIndex = this.state.Ref(KeraLua.LuaRegistry.Index);
		}

		//-------------------------------------------------------------------------------------------------
		// 実行

		public object[] DoString(string chunk)
		{
			return this.DoString(chunk, "chunk");
		}

		public object[] DoString(string chunk, string chunkName)
		{
			int top = this.state.GetTop();
			if(this.state.LoadString(chunk, chunkName) != KeraLua.LuaStatus.OK)
			{
				return this.Fail(top);
			}
			return this.CallTop(top, 0);
		}

		public object[] DoFile(string fileName)
		{
			int top = this.state.GetTop();
			if(this.state.LoadFile(fileName) != KeraLua.LuaStatus.OK)
			{
				return this.Fail(top);
			}
			return this.CallTop(top, 0);
		}

		private void Release()
		{
			int r;
			while(this.released.TryDequeue(out r))
			{
				if(this.state != null)
				{
					this.state.Unref(KeraLua.LuaRegistry.Index, r);
				}
			}
		}

		// Calls the function under nArgs arguments; its results (null if none) replace them.
		internal object[] CallTop(int top, int nArgs)
		{
			this.Release();
			if(this.state.PCall(nArgs, -1, 0) != KeraLua.LuaStatus.OK)
			{
				return this.Fail(top);
			}
			int n = this.state.GetTop() - top;
			if(n <= 0)
			{
				this.state.SetTop(top);
				return null;
			}
			var ret = new object[n];
			for(int i = 0; i < n; ++i)
			{
				ret[i] = this.ToObject(top + 1 + i);
			}
			this.state.SetTop(top);
			return ret;
		}

		private object[] Fail(int top)
		{
			string message = this.state.ToString(-1, false) ?? "(error object is not a string)";
			this.state.SetTop(top);
			if(onError != null)
			{
				onError(message);
				return null;
			}
			throw new LuaScriptException(message);
		}

		//-------------------------------------------------------------------------------------------------
		// 取り出す

		/// <summary>
		/// A global, or a path through tables ("a.b.c"); null unless it is a function.
		/// </summary>
		public LuaFunction GetFunction(string fullPath)
		{
			object o = this.GetObjectFromPath(fullPath);
			// A global or path that holds something other than a function gives null here through
			// as, unlike LuaInterface, which casts the value to LuaFunction and so throws
			// InvalidCastException for it.
			return o as LuaFunction;
		}

		private object GetObjectFromPath(string fullPath)
		{
			string[] path = fullPath.Split('.');
			this.state.GetGlobal(path[0]);
			object o = this.ToObject(-1);
			this.state.Pop(1);
			for(int i = 1; i < path.Length && o != null; ++i)
			{
				LuaTable t = o as LuaTable;
				o = (t == null) ? null : t[path[i]];
			}
			return o;
		}

		internal object Index(int tableRef, object key)
		{
			int top = this.state.GetTop();
			this.state.RawGetInteger(KeraLua.LuaRegistry.Index, this.refIndex);
			this.state.RawGetInteger(KeraLua.LuaRegistry.Index, tableRef);
			this.Push(key);
			object[] ret = this.CallTop(top, 2);
			return (ret == null) ? null : ret[0];
		}

		internal void NewIndex(int tableRef, object key, object value)
		{
			int top = this.state.GetTop();
			this.state.RawGetInteger(KeraLua.LuaRegistry.Index, this.refNewIndex);
			this.state.RawGetInteger(KeraLua.LuaRegistry.Index, tableRef);
			this.Push(key);
			this.Push(value);
			this.CallTop(top, 3);
		}

		//-------------------------------------------------------------------------------------------------
		// 値の変換

		internal object ToObject(int idx)
		{
			return this.ToObject(this.state, idx);
		}

		internal object ToObject(KeraLua.Lua s, int idx)
		{
			switch(s.Type(idx))
			{
			case KeraLua.LuaType.Boolean:
				return s.ToBoolean(idx);
			case KeraLua.LuaType.Number:
				return s.ToNumber(idx);
			case KeraLua.LuaType.String:
				return s.ToString(idx, false);
			case KeraLua.LuaType.Table:
				s.PushCopy(idx);
				return new LuaTable(s.Ref(KeraLua.LuaRegistry.Index), this);
			case KeraLua.LuaType.Function:
				s.PushCopy(idx);
				return new LuaFunction(s.Ref(KeraLua.LuaRegistry.Index), this);
			case KeraLua.LuaType.UserData:
			{
				// An object NLua handed to Lua comes back as itself.
				if(s.Handle != this.state.Handle) return null;
				s.PushCopy(idx);
				return this.nlua.Pop();
			}
			default:
				return null;
			}
		}

		internal void Push(object o)
		{
			this.Push(this.state, o);
		}

		internal void Push(KeraLua.Lua s, object o)
		{
			if(o == null)
			{
				s.PushNil();
				return;
			}
			switch(o)
			{
			case bool b:	s.PushBoolean(b); return;
			case string str:	s.PushString(str); return;
			case int i:		s.PushInteger(i); return;
			case long l:	s.PushInteger(l); return;
			case short h:	s.PushInteger(h); return;
			case byte y:	s.PushInteger(y); return;
			case sbyte z:	s.PushInteger(z); return;
			case ushort u:	s.PushInteger(u); return;
			case uint w:	s.PushInteger(w); return;
			case float f:	KopiLua.Lua.PushNumber(s, f); return;
			case double d:	KopiLua.Lua.PushNumber(s, d); return;
			case LuaBase r:	s.RawGetInteger(KeraLua.LuaRegistry.Index, r.reference); return;
			case Enum e:	s.PushInteger(Convert.ToInt64(e)); return;
			}
			if(s.Handle == this.state.Handle)
			{
				this.nlua.Push(o);
			}
			else
			{
				s.PushString(o.ToString());
			}
		}

		//-------------------------------------------------------------------------------------------------
		// C#の関数の登録

		/// <summary>
		/// Makes the method callable from Lua under the global name path. Lua arguments are
		/// converted to the parameter types (a number to int truncates, a table to LuaTable), the
		/// result is pushed back; an exception in the method is a Lua error.
		/// </summary>
		public LuaFunction RegisterFunction(string path, object target, MethodBase function)
		{
			var binder = new Binder(this, target, function);
			KeraLua.LuaFunction f = binder.Invoke;
			this.functions.Add(f);

			this.state.PushCFunction(f);
			int top = this.state.GetTop();
			this.state.SetGlobal(path);
			this.state.GetGlobal(path);
			var ret = this.ToObject(-1) as LuaFunction;
			this.state.SetTop(top - 1);
			return ret;
		}

		private class Binder
		{
			private readonly Lua owner;
			private readonly object target;
			private readonly MethodBase method;
			private readonly ParameterInfo[] parameters;
			private readonly bool hasResult;

			public Binder(Lua owner, object target, MethodBase method)
			{
				this.owner = owner;
				this.target = target;
				this.method = method;
				this.parameters = method.GetParameters();
				var mi = method as MethodInfo;
				this.hasResult = (mi != null && mi.ReturnType != typeof(void));
			}

			public int Invoke(IntPtr p)
			{
				KeraLua.Lua state = (p == this.owner.state.Handle) ? this.owner.state : KopiLua.Lua.lua_State.Thread(p);
				string error = null;
				int results = 0;
				try
				{
					int n = state.GetTop();
					var args = new object[this.parameters.Length];
					for(int i = 0; i < args.Length; ++i)
					{
						args[i] = this.ToParameter(state, i + 1, n, this.parameters[i]);
					}
					object ret = this.method.Invoke(this.target, args);
					if(this.hasResult)
					{
						this.owner.Push(state, ret);
						results = 1;
					}
				}
				catch(TargetInvocationException e)
				{
					Exception inner = e.InnerException ?? e;
					error = inner.GetType().Name + ": " + inner.Message;
				}
				catch(Exception e)
				{
					error = e.Message;
				}
				if(error != null)
				{
					state.Where(1);
					string where = state.ToString(-1, false);
					state.Pop(1);
					return KopiLua.Lua.RaiseError(state, where + error);
				}
				return results;
			}

			private object ToParameter(KeraLua.Lua state, int idx, int top, ParameterInfo pi)
			{
				Type t = pi.ParameterType;
				KeraLua.LuaType lt = (idx <= top) ? state.Type(idx) : KeraLua.LuaType.None;

				if(lt == KeraLua.LuaType.None)
				{
					if(pi.HasDefaultValue) return pi.DefaultValue;
					throw new LuaException("invalid arguments to method call: " + this.method.Name);
				}
				if(t == typeof(string))
				{
					if(lt == KeraLua.LuaType.Nil) return null;
					if(lt == KeraLua.LuaType.Number) return KopiLua.Lua.NumberToString(state.ToNumber(idx));
					if(lt == KeraLua.LuaType.String) return state.ToString(idx, false);
				}
				else if(t == typeof(bool))
				{
					return state.ToBoolean(idx);
				}
				else if(t.IsPrimitive || t.IsEnum || t == typeof(decimal))
				{
					if(state.IsNumber(idx))
					{
						double d = state.ToNumber(idx);
						if(t.IsEnum) return Enum.ToObject(t, (long)d);
						if(t == typeof(double)) return d;
						if(t == typeof(float)) return (float)d;
						if(t == typeof(decimal)) return (decimal)d;
						if(t == typeof(long)) return (long)d;
						if(t == typeof(ulong)) return (ulong)d;
						return Convert.ChangeType((long)d, t);
					}
				}
				else if(t == typeof(LuaTable))
				{
					if(lt == KeraLua.LuaType.Nil || lt == KeraLua.LuaType.Table) return this.owner.ToObject(state, idx);
				}
				else if(t == typeof(LuaFunction))
				{
					if(lt == KeraLua.LuaType.Nil || lt == KeraLua.LuaType.Function) return this.owner.ToObject(state, idx);
				}
				else
				{
					object o = this.owner.ToObject(state, idx);
					if(o == null || t.IsInstanceOfType(o)) return o;
				}
				throw new LuaException("invalid arguments to method call: " + this.method.Name);
			}
		}

		//-------------------------------------------------------------------------------------------------
		// 後始末

		public void Dispose()
		{
			if(this.nlua == null)
			{
				return;
			}
			KopiLua.Lua.lua_State.Detach(this.luaState);
			this.nlua.Dispose();
			this.nlua = null;
			this.state = null;
			this.functions.Clear();
		}
	}

	/// <summary>
	/// A Lua value held in the registry of its state.
	/// </summary>
	public abstract class LuaBase
	{
		internal readonly int reference;
		internal readonly Lua owner;

		internal LuaBase(int reference, Lua owner)
		{
			this.reference = reference;
			this.owner = owner;
		}

		/// <summary>
		/// When the collector finalizes a LuaTable or LuaFunction, this stub queues its reference,
		/// and the owner's next CallTop unrefs it from the registry on the state's own thread.
		/// LuaInterface's finalizer instead calls Dispose(false), which frees no reference.
		/// </summary>
		~LuaBase()
		{
			this.owner.released.Enqueue(this.reference);
		}

		public override bool Equals(object o)
		{
			var other = o as LuaBase;
			if(other == null || other.owner != this.owner || this.owner.state == null) return false;
			var s = this.owner.state;
			s.RawGetInteger(KeraLua.LuaRegistry.Index, this.reference);
			s.RawGetInteger(KeraLua.LuaRegistry.Index, other.reference);
			// Two values are compared raw here, so a __eq metamethod is never asked. LuaInterface
			// compares them with lua_equal, which does ask it. Values of different owners, or of a
			// disposed owner, are unequal in this stub.
			bool eq = s.RawEqual(-1, -2);
			s.Pop(2);
			return eq;
		}

		public override int GetHashCode() { return this.reference; }
	}

	public class LuaFunction : LuaBase
	{
		internal LuaFunction(int reference, Lua owner) : base(reference, owner) {}

		/// <summary>
		/// The function's results, numbers as double; null when it returns nothing.
		/// </summary>
		public object[] Call(params object[] args)
		{
			KeraLua.Lua s = this.owner.state;
			int top = s.GetTop();
			s.RawGetInteger(KeraLua.LuaRegistry.Index, this.reference);
			int n = (args == null) ? 0 : args.Length;
			for(int i = 0; i < n; ++i)
			{
				this.owner.Push(args[i]);
			}
			return this.owner.CallTop(top, n);
		}

		public override string ToString() { return "function"; }
	}

	public class LuaTable : LuaBase
	{
		internal LuaTable(int reference, Lua owner) : base(reference, owner) {}

		/// <summary>
		/// t[field] as Lua reads it (metamethods included); numbers as double.
		/// </summary>
		public object this[string field]
		{
			get { return this.owner.Index(this.reference, field); }
			set { this.owner.NewIndex(this.reference, field, value); }
		}

		public object this[object field]
		{
			get { return this.owner.Index(this.reference, field); }
			set { this.owner.NewIndex(this.reference, field, value); }
		}

		public override string ToString() { return "table"; }
	}
}
