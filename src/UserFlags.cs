/*
 * Holds GAMEDEFINE.FLAGS_MAX boolean flags and packs them to and from a hex string, four flags per
 * character. It tracks whether any flag changed since the last ResetChange or ToHexString. Set is
 * the only method that writes a flag; when a value really changes, it marks the change and updates
 * top-menu UI for certain flag IDs. The string overloads look up the ID in the Lua FLAGID table.
 */
using UnityEngine;

public class UserFlags
{
	private const int BIT_CNT = 4;
	/// <summary>
	/// The index of a character in this string is its 4-bit value; only uppercase A-F decode, and
	/// any character not found decodes to 0.
	/// </summary>
	readonly string BIT_CODE = "0123456789ABCDEF"; // bin <-> char

	bool[] flags;
	bool change = false;					// cgi送信切り替え

	public UserFlags()
	{
		int flagCnt = GAMEDEFINE.FLAGS_MAX;
		flags = new bool[flagCnt];
	}

	public bool IsChange()
	{
		return change;
	}
	
	public void ResetChange()
	{
		change = false;
	}

	/// <summary>
	/// Length of the hex string in characters; integer division drops any remainder, so flags
	/// beyond the last full group of four are never packed.
	/// </summary>
	public int NesLen()
	{
		return GAMEDEFINE.FLAGS_MAX / BIT_CNT;
	}

	/// <summary>
	/// Reads exactly NesLen() characters, so a shorter string throws. Each flag goes through Set,
	/// so loading can mark a change and fire the same UI updates as gameplay. Example: 'D' is 13,
	/// binary 1101, which sets flags 4i, 4i+2 and 4i+3 true and 4i+1 false.
	/// </summary>
	public void Setup( string text )
	{
		for( int i = 0; i < GAMEDEFINE.FLAGS_MAX / BIT_CNT; i++)
		{
			char ch = text[i];
			int digit = 0;
			for(int j=0; j<BIT_CODE.Length; j++)
			{
				if(ch == BIT_CODE[j])
				{
					digit = j;
					break;
				}
			}

			for( int j = 0; j < BIT_CNT; j++)
			{
				if( (digit & (1<<j)) != 0 )
				{
					Set( BIT_CNT * i + j , true );
				}
				else
				{
					Set( BIT_CNT * i + j , false );
				}
			}
		}
	}

	/// <summary>
	/// Inverse of Setup, with the lowest-index flag of each group as bit 0; calling it also clears
	/// the change mark.
	/// </summary>
	public string ToHexString()
	{
		change = false;
		string ret = string.Empty;
		for( int i = 0; i < GAMEDEFINE.FLAGS_MAX / BIT_CNT; i++)
		{
			int digit = 0;
			for( int j = 0; j < BIT_CNT; j++)
			{
				digit += (flags[ BIT_CNT * i + j ] ? 1 : 0) << j;
			}
			ret += BIT_CODE[digit];
		}
		return ret;
	}

	public void Set( int no , bool state )
	{
		// Out-of-range numbers are ignored without error.
		if( no < 0 || GAMEDEFINE.FLAGS_MAX <= no )
		{
			return ;
		}
		// Only a real change marks the object and triggers the per-flag UI side effects; writing
		// the current value does nothing.
		if( flags[no] != state )
		{
			change = true;
			flags[no] = state;
			switch((eFLAGID)no)
			{
			case eFLAGID.BUY_GEM:
				Earth.TopUI.Status.UpdateBuyGemButton();
				break;
			case eFLAGID.TOP_HOME:
				Earth.TopUI.Menu.Unlock(euiTopMenu.eMenu.Party,state);
				break;
			case eFLAGID.TOP_QUEST:
				Earth.TopUI.Menu.Unlock(euiTopMenu.eMenu.Quest,state);
				break;
			case eFLAGID.TOP_EARTH:
				Earth.TopUI.Menu.Unlock(euiTopMenu.eMenu.Map,state);
				break;
			case eFLAGID.TOP_MULTI:
				Earth.TopUI.Menu.Unlock(euiTopMenu.eMenu.Multi,state);
				break;
			case eFLAGID.TOP_GACYA:
				Earth.TopUI.Menu.Unlock(euiTopMenu.eMenu.Gacya,state);
				break;
			case eFLAGID.TOP_RABBIT:
				Earth.TopUI.Menu.Unlock(euiTopMenu.eMenu.Base,state);
				// Recursive call, so OPEN_KIRAKIRA follows this flag in both directions.
				Set( (int)eFLAGID.OPEN_KIRAKIRA, state);//ラビルームが開放されるとキラキラメニューも開放
				break;
			case eFLAGID.TOP_KIRAKIRA:
				if(state && Earth.UI.SceneMode != eUISceneMode.None)
				{
					Earth.TopUI.Kirakira.Disp();
				}
				break;
			case eFLAGID.DISTRIBUTE_KIRAKIRA:
				dbKirakiraMast.instance.Enable(state);
				break;
			}
		}
	}

	public void Set( eFLAGID no , bool state )
	{
		Set((int)no , state);
	}

	public void Set( string eNo ,bool state)
	{
		LuaInterface.LuaTable flagTable = LuaMng.instance.GetReadonlyTable( "FLAGID" );
		if( flagTable!= null )
		{
			// Lua numbers arrive as double, so the value is unboxed as double before it is
			// narrowed to int.
			Set( (int)(double)flagTable[eNo] , state );
		}
	}

	public bool Get( int no )
	{
		if( no < 0 || GAMEDEFINE.FLAGS_MAX <= no )
		{
			return false;
		}
		return flags[no];
	}

	public bool Get( eFLAGID no )
	{
		return Get((int)no);
	}

	public bool Get( string no)
	{
		object flagNo = LuaMng.instance.GetReadonlyTableValue( "FLAGID" , no );
		if( flagNo != null )
		{
			return Get((int)flagNo);
		}
		return false;
	}

	public void FlagAll(bool state)
	{
		for(int i=0; i<GAMEDEFINE.FLAGS_MAX; i++)
		{
			Set( i, state );
		}
	}
};
