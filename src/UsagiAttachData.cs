/*
 * Serializable record of a label, an animator controller and two material indices.
 */
using UnityEngine;

//---[OPTION_BLOCK_MIKI]---
[System.Serializable]
public class UsagiAttachData
{
	public string m_Label ;
	public string m_RuntimeAnimatorControllerName;
	public int m_MaterialNo;
	public int m_MaterialNoBody;
	
}
