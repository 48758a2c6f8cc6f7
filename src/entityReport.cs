/*
 * Holds one report entry: a party number, a time text, an image, a message id and up to three
 * insert slots, each with a tag, a message and a kind.
 */
using UnityEngine;


public class entityReport {
	public int		partynum		= 0; 
	public string	datetime; 
	public string	imagefile; 
	public string	msgid; 
	public string	ins1_tag; 
	public string	ins1_msg; 
	public int		ins1_kind		= 0; 
	public string	ins2_tag; 
	public string	ins2_msg; 
	public int		ins2_kind		= 0; 
	public string	ins3_tag; 
	public string	ins3_msg; 
	public int		ins3_kind		= 0; 
	public float	delay			= 0f; 
	public bool		new_report		= true; 
	
	/// <summary>
	/// Fills insert slot 1, 2 or 3, and any other number changes nothing. The kind is stored as its
	/// int value.
	/// </summary>
	public void SetInsertMsg(int insertNum, string tag, string msg, eMsgKind kind=eMsgKind.COMMON) {
		switch(insertNum) {
		case 1:
			ins1_tag = tag;
			ins1_msg = msg;
			ins1_kind = (int)kind;
			break;
		case 2:
			ins2_tag = tag;
			ins2_msg = msg;
			ins2_kind = (int)kind;
			break;
		case 3:
			ins3_tag = tag;
			ins3_msg = msg;
			ins3_kind = (int)kind;
			break;
		}
	}
}
