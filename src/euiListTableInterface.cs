/*
 * Base for list tables: it caches the transform in Awake for subclasses and runs Reposition at
 * Start, and info holds the layout settings that the subclass reads.
 */
using UnityEngine;



public abstract class euiListTableInterface : MonoBehaviour {

	public nguiListInfo info;

	public abstract Bounds bounds {
		get;
	}


	public abstract void Clear();
	public abstract void Reposition();
	public abstract void UpdateBounds();

	public abstract Transform GetItem( int index );
	public abstract int GetItemIndex( Transform trans );

	protected Transform m_transform;



	private void Awake() {
		m_transform = this.transform;
	}

	private void Start() {
		Reposition();
	}

	protected bool IsInfo() {
		return ( info != null );
	}

}
