/*
 * Holds one list row: its recipe, the icon that euiBaseItemList.Load creates for it, and the panel
 * that its Setup builds.
 */
using UnityEngine;

public class euiBaseItemListData
{
	private entityRecipe		m_Recipe;
	private euiBaseIconItem		m_icon_item;
	private euiBaseListItemPanel		m_ItemPanel;

	public entityRecipe Recipe
	{
		get{ return m_Recipe; }
		set{ m_Recipe = value; }
	}

	public euiBaseIconItem IconItem
	{
		get{ return m_icon_item; }
		set{ m_icon_item = value; }
	}

	public euiBaseListItemPanel ItemPanel
	{
		get{ return m_ItemPanel; }
		set{ m_ItemPanel = value; }
	}
}
