/*
 * A MonoBehaviour that only carries three public fields: an on flag, a number and an eLISTSORT
 * sort type.
 */
using UnityEngine;
using Earth;

//================================================
/*! 
*	@brief	魂ソート
*	@note	niguiのInspectorで設定するクラスのため、M_始まりは使用禁止
*/
//================================================
public class ItemSortBTN : MonoBehaviour {
	public bool on;
	public int num;
    public eLISTSORT sortType;
}
