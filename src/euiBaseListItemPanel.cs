/*
 * List row that stores a recipe and an icon item through properties and provides a touch handler
 * for the item panel.
 */
using UnityEngine;

public class euiBaseListItemPanel : nguiListItem
{
	entityRecipe m_Recipe;
	
	public entityRecipe Recipe
	{
		get{return m_Recipe;} 
		set{m_Recipe = value;}
	}
	
	
	euiBaseIconItem m_icon_item;
	public euiBaseIconItem IconItem {get {return m_icon_item;} set {m_icon_item = value;}}
	
	
	public void OnTouchButtonItemPanel( GameObject obj )
	{
		euiBase scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBase>();
	}
}
