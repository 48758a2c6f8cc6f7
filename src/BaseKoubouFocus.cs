/*
 * Switches a set of scene objects between idle, work and focus displays, and tweens a _DecrPower
 * material value for focus. SetWork, SetFocus and SetIdle each first hide the active, focus and
 * idle groups. Each then shows only its own group and sets the "work" animator bool; the animators
 * themselves are not reset. StartFocusDecrPower and EndFocusDecrPower start a tween that
 * UpdateFocusDecrPower advances on each call, so that method must be called every frame.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class BaseKoubouFocus 
{
	public MeshRenderer DecrPowerTarget;
	public List<GameObject> IdleList;
	public List<GameObject> FocusList;
	public List<Animator> FocusAnimList;
	public List<Animator> WorkList;
	public List<GameObject> ActiveList;

    public void DestroyData()
    {
        DecrPowerTarget = null;
        if (IdleList != null)
        {
            IdleList.Clear();
            IdleList = null;
        }
        if (FocusList != null)
        {
            FocusList.Clear();
            FocusList = null;
        }
        if (FocusAnimList != null)
        {
            FocusAnimList.Clear();
            FocusAnimList = null;
        }
        if (WorkList != null)
        {
            WorkList.Clear();
            WorkList = null;
        }
        if (ActiveList != null)
        {
            ActiveList.Clear();
            ActiveList = null;
        }
    }

	private bool isPlay = false;
	private float playTime = 0.0f;
	private float factor = 1.0f;
	private float focus_time = 0.5f;
	private bool focus = false;

	// 演出切替
	public void SetDecrPower( float power)
	{
		// Reading material gives this renderer its own material instance, so other renderers
		// sharing the asset are not changed.
		if( DecrPowerTarget != null ){
			if( DecrPowerTarget.material != null ){			
				DecrPowerTarget.material.SetFloat( "_DecrPower" , power );
			}	
		}
	}

	// 演出切替
	public void SetWork( bool enable )
	{
		Reset();
		foreach( GameObject go in ActiveList )
		{
			if( go != null ){			
				go.SetActive( enable );
			}	
		}
		foreach( Animator anim in  WorkList ){
			if( anim != null ){			
				anim.SetBool("work" , enable );
			}	
		}

	}

	public void SetFocus(bool enable )
	{
		Reset();
		foreach( GameObject go in FocusList ){
			if( go != null ){			
				go.SetActive( enable );
			}	
		}
		foreach( Animator anim in  WorkList ){
			if( anim != null ){			
				// Work animators are turned off while focused and turned back on when focus is
				// removed.
				anim.SetBool("work" , !enable );
			}	
		}
		foreach( Animator anim in  FocusAnimList ){
			if( anim != null ){			
				anim.SetBool("work" , enable );
			}	
		}
	}
	public void SetIdle( bool enable )
	{
		Reset();
		foreach( GameObject go in IdleList ){
			if( go != null ){			
				go.SetActive( enable );
			}	
		}
	}

	/// <summary>
	/// Enumerates all three lists, so none may be null; DestroyData nulls them, so the display
	/// methods cannot run after it.
	/// </summary>
	private void Reset()
	{
		foreach( GameObject go in ActiveList )
		{
			if( go != null ){			
				go.SetActive( false );
			}	
		}
		foreach( GameObject go in FocusList ){
			if( go != null ){			
				go.SetActive( false );
			}	
		}
		foreach( GameObject go in IdleList ){
			if( go != null ){			
				go.SetActive( false );
			}	
		}	
	}

	public void UpdateFocusDecrPower()
	{
		if( isPlay )
		{
			float from = 0.0f;
			float len = 0.0f;
			if( !focus ){ 
				from = 0.0f;
				len = 1.0f;
			}
			else {
				from = 1.0f;
				len = -1.0f;
			}
			// Time is normalised over focus_time: focusing runs the value from 1 toward 0, and
			// unfocusing runs it from 0 toward 1.
			factor = Easing.CalcEaseInOut( playTime /focus_time , from , len, 1.0f  );

			SetDecrPower( factor );

			// playTime clamps at focus_time, so the end value is applied before isPlay clears:
			// with 0.2 s frames, calls evaluate at 0, 0.4, 0.8 and 1.0 of the duration, and the
			// fourth call stops the tween.
			if( playTime < focus_time ){
				playTime += Time.deltaTime;
				if( playTime > focus_time ){
					playTime = focus_time;
				}
			}
			else {
				isPlay = false;
			}

		}
	}

	public void StartFocusDecrPower()
	{
		// Ignored when already focused, or when factor is already 0, such as after
		// ResetFocusDecrPower.
		if( factor != 0.0f && !focus ){ 
			isPlay = true;
			playTime = 0.0f;
			focus = true;
		}
	}

	public void EndFocusDecrPower()
	{
		if( factor != 1.0f && focus ){ 
			isPlay = true;
			playTime = 0.0f;
			focus = false;
		}
	}
	public void ResetFocusDecrPower()
	{
			// Changes neither focus nor the material, but blocks StartFocusDecrPower until another
			// tween moves factor off 0.
			factor = 0.0f;
	}


}
