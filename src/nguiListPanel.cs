/*
 * The list panel type that the non-generic ListUI.Create overloads build.
 */
using UnityEngine;




public class nguiListPanel : nguiListPanelBase<euiScrollView, euiScrollDrag> {

}
