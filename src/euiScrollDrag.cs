/*
 * Forwards NGUI press, drag and scroll events to a scroll view. The view is looked up in the
 * parents if it is not assigned. Events pass through only while this object is active in the
 * hierarchy and nguiMng allows sliding. Subclasses hook enabling and disabling through the two
 * virtual methods.
 */
using UnityEngine;

//----------------------------------------------------------
//	ScrollViewのスライドを行う
//----------------------------------------------------------
public class euiScrollDrag : MonoBehaviour
{
	public euiScrollViewInterface scrollView;
	
	private Transform m_trans;
	
	private void OnEnable() {
		m_trans = transform;
		FindScrollView();
		OnScrollDragEnable();
	}
	protected virtual void OnScrollDragEnable(){
	}
	private void OnDisable() {
		OnScrolDragDisable();
	}
	protected virtual void OnScrolDragDisable(){
	}
	
	private void FindScrollView(){
		if(scrollView == null){
			// Searched only while unset, so an assigned view is kept.
			scrollView = NGUITools.FindInParents<euiScrollViewInterface>(m_trans);
		}
	}
	
	private void Start() { FindScrollView(); }
	
	public bool CanDrag(){
		return scrollView != null 
			&& uiUtil.IsActiveInHierarchy(this)
			&& nguiMng.instance.CanSlide();
	}

#region // イベント
	protected virtual void OnPress(bool pressed){
		// Looked up again on press in case no parent view was found earlier.
		FindScrollView();
		if(CanDrag()){
			scrollView.Press(pressed);
		}
	}
	protected virtual void OnDrag(Vector2 delta){
		if(CanDrag()){
			// The drag delta is not passed on; the view is only told that a drag happened.
			scrollView.Drag();
		}
	}
	private void OnScroll (float delta){
		if(CanDrag()){
			scrollView.Scroll(delta);
		}
	}
#endregion // イベント
}
