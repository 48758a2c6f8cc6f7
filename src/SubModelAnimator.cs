/*
 * Drives a model's Animator components through logical tags and fades the model's transparency.
 * eTag values index parallel tables of parameter hashes and state hashes. PlayAnim clears the
 * previous tag's parameter and sets the new one on every child Animator that has a controller, and
 * IsPlayAnim compares each Animator's current layer-0 state hash. Alpha fades run in one coroutine
 * started through CoroutineMng, which moves alpha toward m_alphaEnd each frame by battle delta
 * time and ends itself once the target is reached. Init must supply the model before alpha changes
 * reach any renderer.
 */
using UnityEngine;
using System.Collections;

/*
**	モデルアニメーション
*/
public class SubModelAnimator : MonoBehaviour
{
	/// <summary>
	/// Index into animIdle; Normal's entry there is 0, meaning it has no idle parameter.
	/// </summary>
	public enum eIdle
	{
		Normal,
		Guard,
		Down,

		Num,
	};

	protected objModel			m_model;

	/// <summary>
	/// Non-null while the state coroutine runs; isPlayAlpha reports this.
	/// </summary>
	protected System.Collections.IEnumerator	m_cor	= null;

	/// <summary>
	/// The order must match animTriggerList and animStatus, since a tag indexes both directly.
	/// </summary>
	public enum eTag
	{
		None,
		Idle,
		Walk,
		Attack,
		Damage,
		Win,
		Dead,
		Magic,
		Skill,
        Item,
        Guard,
        Evasion,
        Enter,
        Addition1,
        Addition2,
        Addition3,
        NoWeapon1,
        NoWeapon2,
        NoWeapon3,
        Num,

    }
    /// <summary>
    /// Animator parameter hashes per tag. None maps to 0, Walk maps to the float "Speed", and Guard
    /// reuses "StartIdle".
    /// </summary>
    protected static readonly int	 []	animTriggerList = new int []
    {
		0,
        Animator.StringToHash("StartIdle"),
        Animator.StringToHash("Speed"),
        Animator.StringToHash("StartAttack"),
        Animator.StringToHash("StartDamage"),
        Animator.StringToHash("StartWin"),
        Animator.StringToHash("StartDead"),
        Animator.StringToHash("StartMagic"),
        Animator.StringToHash("StartCritical"),
        Animator.StringToHash("StartItem"),
        Animator.StringToHash("StartIdle"),
        Animator.StringToHash("StartEvasion"), 
        Animator.StringToHash("StartEnter"),
        Animator.StringToHash("StartCritical1"),
        Animator.StringToHash("StartCritical2"),
        Animator.StringToHash("StartCritical3"),
        Animator.StringToHash("StartCriticalNW1"),
        Animator.StringToHash("StartCriticalNW2"),
        Animator.StringToHash("StartCriticalNW3"),
    };
    /// <summary>
    /// Full-path layer-0 state hashes compared against nameHash; Guard and Evasion both map to the
    /// Idle state.
    /// </summary>
    protected static readonly int	 []	animStatus = new int []
    {
        0,
        Animator.StringToHash("Base Layer.Idle"),
        Animator.StringToHash("Base Layer.Forward"),
        Animator.StringToHash("Base Layer.Attack"),
        Animator.StringToHash("Base Layer.Damage"),
        Animator.StringToHash("Base Layer.Win"),
        Animator.StringToHash("Base Layer.Dead"),
        Animator.StringToHash("Base Layer.Magic"),
        Animator.StringToHash("Base Layer.Critical"),
        Animator.StringToHash("Base Layer.Item")   ,
        Animator.StringToHash("Base Layer.Idle")   ,
        Animator.StringToHash("Base Layer.Idle")   ,
        Animator.StringToHash("Base Layer.Enter"),
        Animator.StringToHash("Base Layer.Critical1"),
        Animator.StringToHash("Base Layer.Critical2"),
        Animator.StringToHash("Base Layer.Critical3"),
        Animator.StringToHash("Base Layer.CriticalNW1"),
        Animator.StringToHash("Base Layer.CriticalNW2"),
        Animator.StringToHash("Base Layer.CriticalNW3"),
};
    protected static readonly int[] animIdle = new int[]
	{
        0,
        Animator.StringToHash("Guard"),
        Animator.StringToHash("StateDown"),
	};

	// タグからその時のアニメーションのトリガーを取得
	protected int GetAnimTrigger(eTag tag)
	{
		// Tags at or beyond Num return 0 instead of indexing past the table.
		if (eTag.Num <= tag) return 0;
		return animTriggerList[(int)tag];
	}

	// タグからその時のアニメーションの状態を取得
	protected int GetAnimState(eTag tag)
	{
		if (eTag.Num <= tag) return 0;
		return animStatus[(int)tag];
	}

	public bool IsNoWeaponMotion(eTag tag)
	{
		if(tag==eTag.NoWeapon1
		|| tag==eTag.NoWeapon2
		|| tag==eTag.NoWeapon3
		)
		{
			return true;
		}

		return false;
	}

	// ループアニメーションかチェック
	protected bool IsAnimLoop(eTag tag)
	{
		switch(tag)
		{
		case eTag.Idle:
		case eTag.Walk:
			return true;
		}
		return false;
	}

    public bool isPlayAlpha		{ get { return m_cor != null; }}

    /// <summary>
    /// 透明度
    /// </summary>
    protected float m_alpha = 1.0f;
	public virtual bool isEnable			{ get { return m_model != null; }}
	public void SetVisible(bool visible)
	{
		Renderer []renderer = GetComponentsInChildren<Renderer>();
		
		for (int i = 0; i < renderer.Length; ++i)
		{
			renderer[i].enabled = visible;
		}
	}
    public virtual float alpha
    {
        get { return m_alpha; }
        set
        {
            // The value is stored even without a model, but renderers are touched only once a
            // model is set.
            if (m_alpha != value)
            {
                m_alpha = value;

                if (m_model != null)
                {
                    // Renderers are turned off at or below 0.01, so a faded-out model is not drawn
                    // at all.
                    SetVisible(m_alpha > 0.01f);
                    GraphicsUtil.SetObjectAlpha(m_model.gameObject, m_alpha);
                }
            }
        }
    }

	public void Init(objModel model)
	{
		m_model = model;
	}

	public virtual void	Clear()
	{
		StopUpdateState();
	}

    /// <summary>
    /// 再生
    /// </summary>
    /// <param name="tag"></param>
    protected eTag m_animNow = eTag.Idle;
    public virtual void PlayAnim(eTag tag)
	{
		// The previous tag's parameter is read before m_animNow is updated at the end.
		int trigger		= GetAnimTrigger(m_animNow);
		int nextTrigger	= GetAnimTrigger(tag);
		int	idleTrigger	= GetAnimTrigger(eTag.Idle);

        Animator []animators = GetComponentsInChildren<Animator>(true);
		if (animators != null)
		{
			foreach (Animator animator in animators)
			{
				if (animator.runtimeAnimatorController == null) {
					continue;
				}

				// 現在が遷移用
				if(m_animNow == eTag.Walk) {
					// Walk drives a float, so it is cleared to 0 rather than reset as a bool.
					animator.SetFloat(trigger, 0.0f);
				}
				// それ以外なら消す
				else if(m_animNow != eTag.None) {
					animator.SetBool(trigger, false);
				}

				// 次が遷移用
                if (tag == eTag.Walk)
                {
                    animator.SetBool(idleTrigger, true);
                    // Walk sets the idle bool plus a speed of 0.11, the same value PlayWalkAnim
                    // uses.
                    animator.SetFloat(nextTrigger, 0.11f);
                }
				// Idleはそのまま再生
				else if (tag == eTag.Idle) {
					animator.SetBool(idleTrigger, true);
				}
				// 前と次が違うアニメーションならそのまま再生
				else if (nextTrigger != trigger) {
					animator.SetBool(nextTrigger, true);
				}
				// 同じアニメーションならもう一度再生
				else
				{
					// Replaying the same tag: outside Idle, the bool is cleared and the current
					// state restarts at time 0 on layer 0; inside Idle, the bool is set again.
					AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
					
					// 待機でないなら
					if(GetAnimState(eTag.Idle) != state.nameHash)
					{
						// アニメーションを再生しないと、次回同じアニメーションを再生したときに処理が呼ばれない
						animator.SetBool(nextTrigger, false);
						animator.Play(state.nameHash, 0, 0);
					}
					else
					{
						// 再生終了チェック
						animator.SetBool(nextTrigger, true);
					}
				}
			}
        }

		m_animNow = tag;
		// Also starts the alpha coroutine, which exits on its first check when no fade is pending.
		StartUpdateState();
	}

    /// <summary>
    /// アニメーション再生中チェック
    /// </summary>
    /// <returns></returns>
    protected virtual bool IsPlayAnim()
    {
        return IsPlayAnim(m_animNow);
    }

    public virtual bool IsPlayAnim(eTag tag)
    {
        int state = GetAnimState(tag);

        Animator []animators = GetComponentsInChildren<Animator>(true);
		if (animators != null)
		{
			foreach (Animator animator in animators)
			{
				if (animator.runtimeAnimatorController == null) {
					continue;
				}
				
				// 再生終わってなかったら
				if (animator.GetCurrentAnimatorStateInfo(0).nameHash == state)
				{
				    return true;
				}
			}
		}
        
		return false;
    }
    

    protected eIdle m_animIdle = eIdle.Normal;
	public void SetIdleAnim(eIdle idle)
	{
		m_animIdle = idle;
		
        Animator []animators = GetComponentsInChildren<Animator>(true);
		if (animators != null)
		{
			foreach (Animator animator in animators)
			{
				if (animator.runtimeAnimatorController != null)
				{
	                // Starts at 1 to skip Normal, whose hash is 0. E.g. for Down, Guard is cleared
	                // and StateDown is set.
	                for (int i = 1; i < (int)eIdle.Num; ++i)
					{
						if(idle != (eIdle)i)
						{
							animator.SetBool(animIdle[i], false);
						}
	                }

					if(animIdle[(int)idle] != 0) {
						animator.SetBool(animIdle[(int)idle], true);
					}
				}

				// For Guard or Down, the StartIdle bool is also cleared.
				if(idle != eIdle.Normal) {
					animator.SetBool(GetAnimTrigger(eTag.Idle), false);
				}
			}
		}

		// Recording Idle makes the next PlayAnim clear the idle bool.
		m_animNow = eTag.Idle;
	}

	public eIdle GetIdleAnim()
	{
		return m_animIdle;
	}

	public void ResetIdleAnim()
	{
		m_animIdle = eIdle.Normal;
	}

	protected float	m_alphaSpeed = 1;
	protected float	m_alphaEnd = 1;
	public virtual void PlayAlphaAnim(float alphaEnd, float alphaSpeed = 0.5f)
	{
		m_alphaEnd		= alphaEnd;
		m_alphaSpeed	= alphaSpeed;
		
		StartUpdateState();
	}

	protected virtual void UpdateAlphaAnim()
	{
        if (m_model == null)
        {
            // Without a model the value jumps straight to the target, so the fade ends at the next
            // check.
            m_alpha = m_alphaEnd;
        }
        else
        {
            if (m_alpha != m_alphaEnd)
            {
                // E.g. alpha 1, target 0, speed 0.5, delta 0.1: speed -0.5, min 0, max 1, new
                // alpha 0.95. Clamping stops it overshooting the target.
                float speed = m_alpha < m_alphaEnd ? m_alphaSpeed : -m_alphaSpeed;
                float min = m_alpha < m_alphaEnd ? m_alpha : Mathf.Max(0, m_alphaEnd);
                float max = m_alpha < m_alphaEnd ? Mathf.Min(1, m_alphaEnd) : m_alpha;

                alpha = Mathf.Clamp(speed * EarthUtil.GetBattleDeltaTime() + m_alpha, min, max);
            }
        }
	}

	protected virtual bool IsPlayAlphaAnim()
	{
		return m_alpha != m_alphaEnd;
	}

	protected virtual System.Collections.IEnumerator CoroutineUpdateState()
	{
		while(true)
        {
			if(IsPlayAlphaAnim())
            {
                UpdateAlphaAnim();
            }
			else
            {
				break;
			}
			yield return null;
		}

        // Cleared so StartUpdateState can start a new coroutine later.
        m_cor = null;
	}
	

	protected void StartUpdateState()
	{
		// Only one coroutine runs at a time; a call during a fade lets the running one pick up the
		// new targets.
		if (m_cor == null)
        {
            m_cor = CoroutineUpdateState();
            CoroutineMng.Start(m_cor);
		}
	}

    public void StopUpdateState()
    {
		if (m_cor != null)
        {
            CoroutineMng.Stop(m_cor);
            m_cor = null;
        }
    }

    public void PlayWalkAnim(float addTime)
    {
        Animator []animators = GetComponentsInChildren<Animator>(true);
		if (animators != null)
		{
			foreach (Animator animator in animators)
			{
                animator.SetFloat(GetAnimTrigger(eTag.Walk), 0.11f);
                // Every child Animator, with or without a controller, plays the Forward state on
                // layer 0 at normalized time addTime.
                animator.Play(animStatus[(int)eTag.Walk], 0, addTime);
            }
        }
        m_animNow = eTag.Walk;
    }

    public virtual void SetFrame(float addTime)
    {
        Animator []animators = GetComponentsInChildren<Animator>(true);
		if (animators != null)
		{
			foreach (Animator animator in animators)
			{
                // Uses the state being transitioned into. After three one-second manual updates
                // the same state is played again at addTime, so it ends at the requested
                // normalized time.
                AnimatorStateInfo state = animator.GetNextAnimatorStateInfo(0);
                animator.Play(state.nameHash, 0, addTime);
                animator.Update(1.0f);
                animator.Update(1.0f);
                animator.Update(1.0f);

                animator.Play(state.nameHash, 0, addTime);
            }
        }
    }
}
