/*
 * Tracks what one scene scope has loaded: prefab objects, sprite names, icon sprite names and icon
 * layouts. The Entry methods start loads through the scene and record them. WaitLoad and
 * IsLoadCompleted check the recorded items. Unload releases everything and then makes fresh empty
 * collections, so the same instance can be used again.
 */
using UnityEngine;
using System.Collections.Generic;

public class euiBaseResource
{
	private List<nguiObject> m_ListObject;
	private Dictionary<string, nguiObject> m_ListObjectDic;
	private List<string> m_ListSprite;
	private List<string> m_ListIcon;
	
	private int m_loadPri;
	private euiScene m_scene;
	private System.Collections.Generic.List<euiBaseIconItem> m_iconPanelMng;

	public euiBaseResource( euiScene scene )
	{
		m_scene = scene;
		euiBaseResouceInit();
		// 40 is only a starting value; each EntryLoadObject call overwrites it.
		m_loadPri = 40;
	}

	public void euiBaseResouceInit()
	{
		m_ListObject = new List<nguiObject>();
		m_ListObjectDic = new Dictionary<string, nguiObject>();
		m_ListSprite = new List<string>();
		m_ListIcon = new List<string>();
		m_iconPanelMng = new System.Collections.Generic.List<euiBaseIconItem>();

		m_ListObject.Clear();
		m_ListObjectDic.Clear();
		m_ListSprite.Clear();
		m_ListIcon.Clear();
		m_iconPanelMng.Clear();

	}

	public nguiObject EntryLoadObject(string file_name, int pri = 40)
	{
		m_loadPri = pri;
		nguiObject obj = m_scene.LoadObject(file_name, m_loadPri);
		// A failed load is not recorded. Loading the same name twice adds both objects to the
		// list, but the dictionary keeps only the latest one.
		if(obj == null) return null;
		m_ListObject.Add(obj);
		m_ListObjectDic[file_name] = obj;
		return obj;
	}
	
	public void ChangePriorityLoadObject(string file_name, int pri = 40)
	{
		// The name must have been entered through EntryLoadObject, or the dictionary lookup throws
		// KeyNotFoundException.
		uiUtil.ChangeLoadPriority( m_ListObjectDic[file_name], pri );
	}
	
	public void EntryLoadSprite( string sprite_name, int pri = 40 )
	{
		m_scene.LoadSprite( sprite_name, pri );
		m_ListSprite.Add(sprite_name);
	}
	public void ChangePriorityLoadSprite( string sprite_name, int pri = 40 )
	{
		uiUtil.ChangeSpriteLoadPriority( sprite_name, pri );
	}
	
	//アイコンデータをスコープのリソース管理に登録
	public euiBaseIconItem EntryLoadIcon( string sprite_name = null, int pri = 40 )
	{
		//公開関数のため使用中にデストロイされても問題ない様にスコープに加える
		euiBaseIconItem iconItem = m_scene.AddLayout<euiBaseIconItem>(null);
		// The priority is set before Load so the load starts with it.
		iconItem.ChangePriorityRule( pri );
		iconItem.Load();
		if( sprite_name != null )
		{
			iconItem.UpdateIconPanel( sprite_name, false );	//第二引数がfalseだとサムネと対応したアイコンを生成
		}
		m_iconPanelMng.Add( iconItem );
		
		return iconItem;
	}

	public void Unload()
	{
		if( m_iconPanelMng != null )
		{
			foreach( euiBaseIconItem icon in m_iconPanelMng )
			{
				if( icon != null )
				{
					icon.Unload();
				}
			}
		}

		m_scene.UnloadSprites( ref m_ListSprite );
		m_scene.UnloadIconSprites( ref m_ListIcon );
		m_scene.DestroyObjects(ref m_ListObject);
		// The lists were passed by ref, so each one is null-checked before it is cleared.
		if(m_ListObject != null)
		m_ListObject.Clear();
		if(m_ListObjectDic != null)
		m_ListObjectDic.Clear();
		if(m_ListIcon != null)
		m_ListIcon.Clear();
		if(m_ListSprite != null)
		m_ListSprite.Clear();
		
		if(m_iconPanelMng != null)
		m_iconPanelMng.Clear();

		m_ListObject = null;
		m_ListObjectDic = null;
		m_ListIcon = null;
		m_ListSprite = null;
		m_iconPanelMng = null;
		
		// Fresh collections let the scope be used again after Unload.
		euiBaseResouceInit();
	}

	/// <summary>
	/// Without changePriority, this returns a wait for the first unloaded item, checking sprites,
	/// then icon sprites, then objects. The caller yields on it and calls again until it gets null.
	/// With changePriority, every unloaded item first has its priority raised, and then one
	/// end-of-frame wait is returned if anything is still loading. The while loops return on their
	/// first pass.
	/// </summary>
	public YieldInstruction WaitLoad( bool changePriority = false )
	{
		if( !changePriority )
		{
			foreach(string s in m_ListSprite)
			{
				if( !m_scene.IsLoadedSprite( s ) )
					return m_scene.WaitLoadSprite( s );
			}
			foreach( string ic in m_ListIcon )
			{
				if( !m_scene.IsLoadedIconSprite( ic ) )
					return m_scene.WaitLoadIconSprite( ic );
			}
			foreach( nguiObject o in m_ListObject )
			{
				if( !o.isLoaded )
					return m_scene.WaitLoadObject( o );
			}
		}
		else
		{
			foreach( string s in m_ListSprite )
			{
				if( !m_scene.IsLoadedSprite( s ) )
				{
					m_scene.ChangeSpriteLoadPriority( s );
				}
			}
			foreach( string ic in m_ListIcon )
			{
				if( !m_scene.IsLoadedIconSprite( ic ) )
				{
					m_scene.ChangeIconSpriteLoadPriority( ic );
				}
			}
			foreach( nguiObject o in m_ListObject )
			{
				if( !o.isLoaded )
				{
					m_scene.ChangeLoadPriority( o );
				}
			}
			foreach(string s in m_ListSprite)
			{
				while( !m_scene.IsLoadedSprite( s ) )
				{
					return new WaitForEndOfFrame();
				}
			}
			foreach( string ic in m_ListIcon )
			{
				while( !m_scene.IsLoadedIconSprite( ic ) )
				{
					return new WaitForEndOfFrame();
				}
			}
			foreach( nguiObject o in m_ListObject )
			{
				while( !o.isLoaded )
				{
					return new WaitForEndOfFrame();
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Each loop breaks at the first unloaded item. Empty lists count as complete.
	/// </summary>
	public bool IsLoadCompleted()
	{
		bool ret = true;
		foreach(string s in m_ListSprite)
		{
			if( !m_scene.IsLoadedSprite( s ) )
			{
				ret = false;
				break;
			}
		}
		foreach( string ic in m_ListIcon )
		{
			if( !m_scene.IsLoadedIconSprite( ic ) )
			{
				ret = false;
				break;
			}
		}
		foreach( nguiObject o in m_ListObject )
		{
			if( !o.isLoaded )
			{
				ret = false;
				break;
			}
		}
		return ret;
	}
}
