using UnityEngine;

//----------------------------------------------------------------
/*!
	@brief	オブジェクトフェード
*/
//----------------------------------------------------------------
public class ObjFade
{
	//----------------------------------------------------------------
	// メンバ変数
	//----------------------------------------------------------------
	private bool func = false;		// 動作フラグ
	private OnEndFade callback;		// コールバック

	//--------------------------------------------------------
	// アルファ値
	//--------------------------------------------------------
	private float alphaNow		= 1.0f;
	private float alphaTarget	= 1.0f;
	
	//--------------------------------------------------------
	// フェードタイム
	//--------------------------------------------------------
	private float fadeTime		= 1.0f;
	
	//----------------------------------------------------------------
	/*!
		@brief	設定
		@param	アルファ有効無効
		@retval	なし
	*/
	//----------------------------------------------------------------
	public void Setup(GameObject obj, bool enable)
	{
		if(enable)
		{
			alphaTarget	= 1.0f;
			alphaNow	= 1.0f;
		}
		else
		{
			alphaTarget	= 0.0f;
			alphaNow	= 0.0f;
		}
		
		// Applied before Update because alphaNow already equals alphaTarget, so ForceUpdate only
		// stops the fade without stepping.
		GraphicsUtil.SetObjectAlpha(obj, alphaNow);

		// func is set and then cleared so the Update call runs once with the callback of a
		// previous Disp that has not finished; that callback fires here.
		func = true;
		Update(obj);
		func = false;
	}
	
	//----------------------------------------------------------------
	/*!
		@brief	表示非表示
		@param	コールバック
		@param	アルファ有効無効
		@param	フェード時間
		@retval	なし
	*/
	//----------------------------------------------------------------
	public void Disp( OnEndFade cb, bool enable, float fadeTime=1.0f )
	{
		if(enable)
		{
			alphaTarget	= 1.0f;
		}
		else
		{
			alphaTarget	= 0.0f;
		}
		// A zero fadeTime makes the step infinite, reaching the target in one frame; a negative
		// value would move alpha away from the target.
		this.fadeTime	= fadeTime;
		
		func		= true;
		// Replaces any callback from an earlier Disp that has not yet finished, so only the latest
		// one is called.
		callback	= cb;
	}
	
	//----------------------------------------------------------------
	/*!
		@brief	表示状態かどうか
		@param	なし	
		@retval	アルファ値が0より大きければtrue
	*/
	//----------------------------------------------------------------
	public bool IsDisp()
	{
		if(alphaNow > 0.0f){ return true; }
		return false;
	}
	
	//----------------------------------------------------------------
	/*!
		@brief	非表示状態かどうか
		@param	なし	
		@retval	アルファ値が0より大きければfalse
	*/
	//----------------------------------------------------------------
	public bool IsDispOff()
	{
		if(alphaNow > 0.0f){ return false; }
		return true;
	}
	
	//----------------------------------------------------------------
	/*!
		@brief	フェード終了したか
		@param	なし	
		@retval	終了していればtrue
	*/
	//----------------------------------------------------------------
	public bool IsEndFade()
	{
		return !func;
	}

	//----------------------------------------------------------------
	/*!
		@brief	更新
		@param	なし	
		@retval	なし
	*/
	//----------------------------------------------------------------
	public void Update(GameObject obj)
	{
		if(func)
		{
			ForceUpdate(obj);
			// The callback runs only on the frame where ForceUpdate finished the fade, and never
			// through a direct ForceUpdate call.
			if(!func)
			{
				if(callback != null)
				{
					OnEndFade cb = callback;
					callback = null;
					cb();
				}
			}
		}
	}
	
	//----------------------------------------------------------------
	/*!
		@brief	強制更新
		@param	なし	
		@retval	なし
	*/
	//----------------------------------------------------------------
	public void ForceUpdate(GameObject obj)
	{
		if(alphaNow < alphaTarget)
		{
			// The step is per second over fadeTime, e.g. fadeTime 0.5 at 60 fps adds about 0.033
			// per frame, reaching 1 in 30 frames.
			alphaNow += Time.deltaTime/this.fadeTime;
			if(alphaNow >= alphaTarget)
			{
				alphaNow = alphaTarget;
				func = false;
			}
		}
		else if(alphaNow > alphaTarget)
		{
			alphaNow -= Time.deltaTime/this.fadeTime;
			if(alphaNow <= alphaTarget)
			{
				alphaNow = alphaTarget;
				func = false;
			}
		}
		else
		{
			// Alpha already at target ends the fade without changing it, but SetObjectAlpha is
			// still applied below.
			func = false;
		}
		GraphicsUtil.SetObjectAlpha(obj, alphaNow);
	}
}
