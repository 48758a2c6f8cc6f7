/*
 * Maps plant ids to display data: message ids for the name and window, an icon file name, and a
 * label and frame colour. Init fills the map with five fixed entries, and the lookups and sprite
 * helpers read from it by id. The sprite helpers pass the icon name to the given scene, and
 * SetupPlantName applies one entry's data to a UI object. DestroyData should be the last call,
 * since the other instance methods use the map without checking it for null.
 */
using UnityEngine;
using System.Collections.Generic;

public class BasePlantData
{
	//--------------------------------------------------
	//	メンバ
	//--------------------------------------------------
	public Dictionary<string, Data> m_ListPlantData = new Dictionary<string, Data>();


	//--------------------------------------------------
	//	データ破棄
	//--------------------------------------------------
	public void DestroyData()
	{
		// After this the map is null, so a later lookup or even Init throws, because each calls
		// ContainsKey or Clear on it.
		if( m_ListPlantData != null ){
			m_ListPlantData.Clear();
			m_ListPlantData = null;
		}
	}

	//--------------------------------------------------
	//	データ取得
	//--------------------------------------------------
	public Data GetPlantData( string plant_id )
	{
		if(string.IsNullOrEmpty(plant_id)){
			return null;
		}
		if(m_ListPlantData.ContainsKey(plant_id)){
			return m_ListPlantData[plant_id];
		}
		return null;
	}

	/// <summary>
	/// Empty ids and ids already in the map are ignored, so the first Data added for an id wins and
	/// is never overwritten.
	/// </summary>
	private void AddPlantData( string plant_id, Data data )
	{
		if( string.IsNullOrEmpty(plant_id) ){
			return;
		}

		if( m_ListPlantData.ContainsKey(plant_id) ){
			return;
		}
		m_ListPlantData[plant_id] = data;
	}

	//--------------------------------------------------
	//	初期化
	//--------------------------------------------------
	public void Init()
	{
		// Clearing first means a second Init rebuilds the same five entries instead of the
		// duplicate check keeping older Data.
		m_ListPlantData.Clear();
		AddPlantData ( "PLT_EQUIP",		new Data("SYS_PLT_EQUIP",		"SYS_PLT_EQUIP_WIN",	"pro_signboard01",	new Color(0.627451f, 0.57254905f, 0.11764706f),	new Color(1f, 0.78431374f, 0.11764706f)) );
		AddPlantData ( "PLT_SKILL",		new Data("SYS_PLT_SKILL",		"SYS_PLT_SKILL_WIN",	"pro_signboard05",	new Color(0.627451f, 0.57254905f, 0.11764706f),	new Color(1f, 0.78431374f, 0.11764706f)) );
		AddPlantData ( "PLT_COOK",		new Data("SYS_PLT_COOK",		"SYS_PLT_COOK_WIN",		"pro_signboard04",	new Color(0.627451f, 0.57254905f, 0.11764706f),	new Color(1f, 0.78431374f, 0.11764706f)) );
		// PLT_ITEM gets its own label and frame colours; the other four entries share one pair.
		AddPlantData ( "PLT_ITEM",		new Data("SYS_PLT_ITEM",		"SYS_PLT_ITEM_WIN",		"pro_signboard03",	new Color(0.47058824f, 0.7058824f, 0.19607843f),	new Color(0.3137255f, 1f, 0.3137255f)) );
		AddPlantData ( "PLT_ACCESSARY",	new Data("SYS_PLT_ACCESSARY",	"SYS_PLT_ACCESSARY_WIN",	"pro_signboard02",	new Color(0.627451f, 0.57254905f, 0.11764706f),	new Color(1f, 0.78431374f, 0.11764706f)) );
	}

	//--------------------------------------------------
	//	IDから植物のスプライトを読み込む
	//--------------------------------------------------
	public void LoadSprite(string plant_id, euiLayoutBase scene)
	{
		if (string.IsNullOrEmpty(plant_id))
		{
			return;
		}
		// Ids not added by Init are skipped quietly, so only registered icon files are ever
		// requested from the scene.
		if (!m_ListPlantData.ContainsKey(plant_id))
		{
			return;
		}
		scene.LoadSprite(m_ListPlantData[plant_id].m_fileIcon, 10);
	}

	//--------------------------------------------------
	//	IDから植物のスプライトをアンロードする
	//--------------------------------------------------
	public void UnloadSprite(string plant_id, euiLayoutBase scene)
	{
		if (string.IsNullOrEmpty(plant_id))
		{
			return;
		}
		if (!m_ListPlantData.ContainsKey(plant_id))
		{
			return;
		}
		scene.UnloadSprite(m_ListPlantData[plant_id].m_fileIcon);
	}

	//--------------------------------------------------
	//	IDから植物のスプライトを読み込めたか判定する
	//--------------------------------------------------
	public bool IsLoadedSprite(string plant_id, euiLayoutBase scene)
	{
		if (string.IsNullOrEmpty(plant_id))
		{
			return false;
		}
		// An unknown id also gives false, so callers cannot tell it apart from an icon that has
		// not finished loading.
		if (!m_ListPlantData.ContainsKey(plant_id))
		{
			return false;
		}
		return scene.IsLoadedSprite(m_ListPlantData[plant_id].m_fileIcon);
	}

	//--------------------------------------------------
	//	植物の名前をセット
	//--------------------------------------------------
	public static void SetupPlantName( GameObject obj, Data plant_data, euiLayoutBase scene)
	{
		// obj must have direct children with these two names; otherwise Find returns null and the
		// component lookups below throw.
		Transform LabelPlantName = obj.transform.Find("WorkShop Label");
		Transform LabelPlantNameBack = obj.transform.Find("WorkShop_Back");
		euiLayoutBase.SetLabelMsg(LabelPlantName, plant_data.m_msgIdPlantName);
		scene.SetSprite(obj.transform, "SignBoard", plant_data.m_fileIcon);
		 ((UILabel)LabelPlantName.GetComponent<EarthUILabel>()).effectColor = plant_data.m_colorLabel;
		LabelPlantNameBack.GetComponent<EarthUISprite>().spriteColor = plant_data.m_colorFrame;
	}

	//***************************************************
	//	データ
	//***************************************************
	public class Data
	{
		public Data(
			string name,
			string win,
			string icon,
			Color label,
			Color frame
		)
		{
			m_msgIdPlantName = name;
			m_msgIdWindow = win;
			m_fileIcon = icon;
			m_colorLabel = label;
			m_colorFrame = frame;
		}
		public string	m_msgIdPlantName;
		public string	m_msgIdWindow;
		public string	m_fileIcon;
		public Color	m_colorLabel;
		public Color	m_colorFrame;
	}
}
