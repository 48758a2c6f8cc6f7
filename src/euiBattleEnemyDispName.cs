/*
 * Shows an enemy's name on a "Target_UI" prefab placed under this layout. Load starts loading the
 * asset. Init then makes one instance under m_transform, hides its "Offset" branch and the whole
 * cursor, and keeps the name label. Setup places the layout and fills in or hides the label.
 * SetVisible plays the "open3" animation when the cursor is shown and deactivates it when hidden.
 */
using UnityEngine;
using Earth.BattleUI;


public class euiBattleEnemyDispName : euiLayout
{
	private const int CursorDepth = 100;

	private static readonly string CURSOR_ROOT_PATH = "Offset";
	private static readonly string NAMELABEL_PATH   = "Offset_Label/Label";

	public object property;
	private nguiObject cursorObject;

	private Transform cursorTrans;
	private GameObject nameLabelObject;


	public void Load(int pri)
	{
		// pri is the load priority. If the handle already exists, nothing is loaded again.
		if( cursorObject == null ) { cursorObject = base.LoadObject( "Target_UI" , pri); }
	}

	
	public override void Unload()
	{
		property = null;
		UnloadObject( ref cursorObject );

		base.Unload();
	}

	public void Init()
	{
		property = null;

		// An instance is made only when the asset handle exists but has none yet. A repeated Init
		// keeps the first instance and its cached cursorTrans and nameLabelObject.
		if( cursorObject != null && cursorObject.gameObject == null )
		{
			GameObject cursorInstance = cursorObject.Instantiate( m_transform );
			cursorTrans = cursorInstance.transform;
						
			uiUtil.SetActive( cursorTrans , CURSOR_ROOT_PATH , false );
			nameLabelObject = cursorTrans.FindChild( NAMELABEL_PATH ).gameObject;

			cursorTrans.localScale = (Vector3.one)*euiBattleWindow.WindowScale;

			uiUtil.SetDepth( cursorTrans , CursorDepth );

			uiUtil.SetActive( cursorTrans , false);
		}
	}

	public void Setup( string monsterId , bool isBoss )
	{
		// Vector3.one becomes the layout's local position, and the cursor scale is the window
		// scale on all three axes.
		Setup(Vector3.one , Vector3.one * euiBattleWindow.WindowScale , monsterId , isBoss);
	}

	public void Setup( Vector3 position , Vector3 scale , string monsterId , bool isBoss )
	{
		m_transform.localPosition = position;
		if( cursorTrans != null )
		{
			cursorTrans.localScale = scale;
		}

		// A null or empty monsterId hides the label. Any other text is written into it and shown.
		if (string.IsNullOrEmpty(monsterId))
		{
			uiUtil.SetActive(nameLabelObject,false);
		}
		else
		{
			uiUtil.SetActive(nameLabelObject,true);
			uiUtil.SetLabelMsg(nameLabelObject , monsterId );
		}
	
	}



	protected override void SetVisible(bool visible)
	{
		// Returns early when nothing changes, so showing an already visible cursor does not
		// restart "open3".
		if (m_visible == visible)
		{
			return;
		}

		m_visible = visible;

		if( visible == true )
		{
			uiUtil.PlayAnim( cursorTrans, "open3");
		}
		else
		{
			uiUtil.SetActive( cursorTrans, false);		
		}
	}	

	public override void ChangeLoadPriority(int pri)
	{
		if( cursorObject != null ) cursorObject.ChangeLoadPriority( pri );
	}


	public override bool isLoaded
	{
		get
		{
			if( cursorObject == null ) return false;
			if( ! cursorObject.isLoaded ) return false;

			return true;
		}
	}


	public override bool isError
	{
		get
		{
			if( cursorObject.isError ) return true;
			return false;
		}
	}

	public void SetNamePivot( UIWidget.Pivot pivot )
	{
		if (nameLabelObject != null)
		{
			var un = nameLabelObject.GetComponent<EarthUIWidget>();
			un.pivot = pivot;
		}
	}
}
