/*
 * Reports whether the view type is panel or avatar.
 */
using UnityEngine;

namespace Earth.PartyUI.EquipMainUIView
{
	public interface ICheckViewType
	{
		bool ViewTypeIsPanel();
		bool ViewTypeIsAvatar();
		
	}


}
