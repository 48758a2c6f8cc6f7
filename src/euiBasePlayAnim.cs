/*
 * A component that finds an Animator on itself or its children, sets it up with the static init
 * tag set, and plays tags through uiUtil. ResetableUtil fills the static tag arrays at scene start
 * and clears them at scene end. SetInitTags overrides the init tags until ResetInitTags restores
 * the defaults. Setting isPlay makes the next Update play animTag once and clear the flag.
 */
using UnityEngine;

public class euiBasePlayAnim : MonoBehaviour {
	
	public bool isPlay;
	public string animTag = "idle_out";
	public Animator animTarget;
	private bool init = false;
	public static string[] init_tags;
	public static string[] default_tags;

	public static void SetInitTags( string[] tags )
	{
		init_tags = tags;
	}
	public static void ResetInitTags()
	{
		init_tags = default_tags;
	}

	void Start () {
		
		Init();
	}

	/// <summary>
	/// This runs only once. If init_tags is null, the Animator is still set up, but idle_out is not
	/// played.
	/// </summary>
	public void Init()
	{
		if( init == false )
		{
			init = true;
			animTarget = this.gameObject.GetComponent<Animator>();
			if( animTarget == null )
			{
				animTarget = this.gameObject.GetComponentInChildren<Animator>();	
			}
			if( animTarget != null )
			{
				uiUtil.InitAnim(animTarget.transform, init_tags );

				if( init_tags != null )
				{
					idle_out();
				}
			}
		}
	}

	void Update () {
	
		UpdateProc();
	}

	void UpdateProc()
	{
		if( isPlay == true )
		{
			isPlay = false;
			AnimTagSetBool( animTag );
		}
	}

	/// <summary>
	/// The fallback looks only at this object's own Animator, not at its children.
	/// </summary>
	void AnimTagSetBool( string tag )
	{
		Animator anim = animTarget;
		if( anim == null )
		{
			anim = this.gameObject.GetComponent<Animator>();
		}

		if( anim != null )
		{
			uiUtil.PlayAnim(anim.transform, tag);
		}
	}

	public void open()
	{
		AnimTagSetBool( "open" );
	}
	public void close()
	{
		AnimTagSetBool( "close" );
	}
	public void idle_out()
	{
		AnimTagSetBool( "idle_out" );
	}
	/// <summary>
	/// This plays idle_out at once, then plays animTag too if isPlay was set.
	/// </summary>
	public void idle_out_now()
	{
		idle_out();
		UpdateProc();
	}

	public void open_now()
	{
		open();
		UpdateProc();
	}

	public void Reset()
	{
		if(animTarget != null)
		{
			uiUtil.ResetfAlpha(animTarget.transform, "idle_out");
		}
	}

	public class ResetableUtil : Resetable
	{
		
		//MonoBehaviourから分離
		public override void OnStartScene_Impl ()
		{
			// The two fields get separate arrays of the same three tags.
			euiBasePlayAnim.init_tags = new string[]{"idle_out", "open", "close"};
			euiBasePlayAnim.default_tags = new string[]{"idle_out", "open", "close"}; 
		}
		
		//MonoBehaviourから分離
		public override void OnEndScene_Impl ()
		{
			euiBasePlayAnim.init_tags = null;
			euiBasePlayAnim.default_tags = null;
		}
	}

}
