/*
 * A MonoBehaviour that builds a list of recipe product icons through a state machine driven by
 * Update. Init stores the description and two resource scopes and sets LOAD, but Update has no
 * LOAD case, so the caller must call Load. Load creates an icon for each entry through the
 * instance scope and moves to WAITLOAD. Update then polls until every icon is loaded, and Setup
 * builds the list panel, places each icon, wires a touch button and shows the panel. In UPDATE the
 * virtual UpdateProc runs each frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class euiBaseItemList : MonoBehaviour
{
	public class itemListDesc
	{
		public string 				list_name;
		public GameObject 			parent;
		public Vector2 				size;
		public Vector2 				ofs_pos;
		public euiBaseCommon.RESOLUTION_ALIGN 	align;
		public List<euiBaseItemListData> item_list;
		public euiItemUtil.eDispFlag		item_flag;
	};

	private enum STATE
	{
		INIT,
		READY,
		LOAD,
		WAITLOAD,
		SETUP,
		UPDATE,
		UNLOAD,
		FINALIZE,
	};

	private STATE 				state;
	private itemListDesc 		desc;
	private nguiListPanel 		panel;
	private euiBaseResource		ressources;
	private euiBaseResource		instances;

	public nguiListPanel ListPanel{ get{ return panel ; } }

	/// <summary>
	/// desc is null until Init, so neither accessor works before it.
	/// </summary>
	public List<euiBaseItemListData> DescListItem{ get{ return desc.item_list ; } set{ desc.item_list = value ; } }

	public void Init( itemListDesc _desc, euiBaseResource _ressources, euiBaseResource _instances )
	{
		ressources	= _ressources;
		instances	= _instances;

		desc = _desc;
		state = STATE.LOAD;
	}

	/// <summary>
	/// A non-null argument replaces the stored resource scope. Each entry's product id is then
	/// queued as a sprite at priority 40.
	/// </summary>
	public void PreLoad( euiBaseResource _ressources = null )
	{
		if( _ressources != null )
		{
			ressources	= _ressources;
		}
		
		if( ressources != null )
		{
			foreach( euiBaseItemListData data in desc.item_list )
			{
				ressources.EntryLoadSprite( data.Recipe.ProductItemId, 40 );
			}
		}
	}

	public void Load()
	{
		foreach( euiBaseItemListData data in desc.item_list )
		{
			euiBaseIconItem item = instances.EntryLoadIcon( data.Recipe.ProductItemId, 10 );
			data.IconItem = item;
		}
		state = STATE.WAITLOAD;
	}

	/// <summary>
	/// With an empty item list, the loop finds nothing unloaded and goes straight to SETUP.
	/// </summary>
	void WaitLoad()
	{
		bool isLoaded = true;
		foreach( euiBaseItemListData data in desc.item_list )
		{
			if( data.IconItem.isLoaded == false )
			{
				isLoaded = false;
				break;
			}
		}
		if( isLoaded == true )
		{
			state = STATE.SETUP;
		}
	}

	void Setup()
	{
		panel = euiBaseCommon.CreateListObject<euiBase>(
			desc.list_name,
			desc.parent,
			desc.size.x,
			desc.size.y,
			desc.ofs_pos.x,
			desc.ofs_pos.y,
			4,
			0,
			desc.align,
			true );


		Transform items_root = ListPanel.tableObject.transform;

		GameObject obj;
		Bounds area_clip_rect;
		// Every item gets the same 110 by 110 clip area centred on the origin.
		area_clip_rect = new Bounds( new Vector3(0,0), new Vector3( 110.0f, 110.0f ) );

		int index = 0;
		string fld_name;
		entityRecipe recipe;

		foreach( euiBaseItemListData data in desc.item_list )
		{
			// index moves with the foreach, so this reads the same element as data.
			recipe = desc.item_list[index].Recipe;
			fld_name = recipe.ProductItemId;
			obj = data.IconItem.gameObject;
			uiUtil.SetParent( obj.transform, items_root );

			obj.name = fld_name;

			euiBaseListItemPanel item_panel = ListPanel.Add<euiBaseListItemPanel>( obj, area_clip_rect, recipe.list_pos );
			item_panel.Recipe		= data.Recipe;
			item_panel.IconItem		= data.IconItem;

			// Each icon is set to show its count before it is displayed.
			data.IconItem.dispSetting.dispCount = true;
			data.IconItem.Disp();

			data.ItemPanel = item_panel;

			SetupButton( item_panel );

			index ++;
		}

		ListPanel.Reposition();
		ListPanel.Disp( false );
		state = STATE.UPDATE;

	}

	public void SetupButton( euiBaseListItemPanel item_panel )
	{
		if( item_panel != null )
		{
			// The touch target must be the first child of the panel's first child.
			Transform btn_item_panel = item_panel.trans.GetChild(0).GetChild(0);
			euiButton.AddTouchEvent( btn_item_panel.gameObject, EarthUIButton.Trigger.OnRelease, item_panel.OnTouchButtonItemPanel );
		}	
	}

	public void Disp()
	{
		ListPanel.Disp(false);
	}

	public void DispOff()
	{
		ListPanel.DispOff();
	}

	void Update()
	{
		STATE stat;
		// The switch runs again whenever a step changed the state, so WAITLOAD to SETUP to UPDATE
		// can all happen in one frame, and UpdateProc runs in that same frame. States with no case
		// leave the state unchanged and end the loop.
		do{
			stat = state;
			switch( state )
			{
			case STATE.INIT:
				break;
			case STATE.READY:
				break;
			case STATE.WAITLOAD:
				WaitLoad();
				break;
			case STATE.SETUP:
				Setup();
				break;
			case STATE.UPDATE:
				UpdateProc();
				break;
			}
		}while( stat != state );
	}

	public void Unload()
	{
		ListPanel.Unload();
	}

	protected virtual void UpdateProc()
	{
	}

	public bool StateCheck_Update()
	{
		if( state == STATE.UPDATE )
		{
			return true;
		}
		return false;
	}
}
