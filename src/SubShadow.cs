/*
 * Keeps a shadow quad under a target transform, flattened onto the plane y = 0, and hides it while
 * the target is below y = -0.5.
 */
using UnityEngine;
public class SubShadow : MonoBehaviour 
{
	private Transform m_target = null;
	private Renderer m_renderer;
	private Transform m_transform;
	private bool forceVisible = true;
	void Awake()
	{
		m_renderer = transform.FindChild("Quad").GetComponent<Renderer>();
		m_transform = transform;
	}

	void Update()
	{
		if( m_target != null )
		{
			Vector3 pos = m_target.position;
			if (pos.y < -0.5f)
			{
				setVisible(false);
			}
			else{
				pos.y = 0;
				// A shadow hidden through SetVisible(false) stays hidden after the target rises
				// again, until SetVisible(true) is called.
				if( forceVisible )
				setVisible(true);
			}
			m_transform.position = pos;
		}
	}

	public void Setup( Transform target , Vector3 size)
	{
		m_target = target;
		m_transform = transform;
		transform.localScale = size;
		m_renderer = m_transform.GetChild(0).GetComponent<Renderer>();
	}

	void setVisible(bool flag)
	{
		m_renderer.enabled = flag;
	}

	public void SetVisible(bool flag)
	{
		forceVisible = flag;
		setVisible(flag);
	}

	public void SetTarget( Transform trans )
	{
		m_target = trans;
		// The shadow is parented to its target, so it is destroyed along with it, while Update
		// still rewrites its world position every frame.
		gameObject.transform.parent = trans;
		uiUtil.SetLayer( gameObject , trans.gameObject.layer );
	}
}
