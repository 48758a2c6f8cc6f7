/*
 * Plain settings object for a list, read by the list table: the view's clip rect and softness,
 * scroll direction, content pivot, add position, grid counts and padding.
 */
using UnityEngine;



public class nguiListInfo {

	public Vector4				clipRange		= Vector4.zero;
	public Vector2				softness		= Vector2.zero;
	public eNguiListMovement	movement		= eNguiListMovement.Vertical;
	public UIWidget.Pivot		pivot			= UIWidget.Pivot.Center;
	public eNguiListAddPos		addPos;
	public int					xNum			= 0;
	public int					yNum			= 0;
	public bool					sortByIndex		= true;
	public Vector2				padding			= Vector2.zero;
	public bool					renameGO		= false;
	public int					loadPriority	= 30;
	public bool					hideInactive	= false;
	public bool					fitItem			= false;
	public bool					childOffset		= false;
	public bool					scrollBar		= false;
	public float				scrollBarScale	= 1f;


	/// <summary>
	/// center and size are views onto clipRange: x and y hold the view center, z and w its width
	/// and height, and the returned vectors have z 0.
	/// </summary>
	public Vector3 center {
		get {
			return new Vector3( clipRange.x, clipRange.y );
		}
		set {
			clipRange.x = value.x;
			clipRange.y = value.y;
		}
	}

	public Vector3 size {
		get {
			return new Vector3( clipRange.z, clipRange.w );
		}
		set {
			clipRange.z = value.x;
			clipRange.w = value.y;
		}
	}
}
