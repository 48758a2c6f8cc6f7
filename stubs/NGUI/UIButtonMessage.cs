// Stand-in for the NGUI widget kit: UIButtonMessage, which passes a UI event of its object on as
// a message (functionName) to a target object.
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
		OnDoubleClick,
	}

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;
	public bool includeChildren = false;

	bool mStarted = false;

	protected void Start()
	{
		mStarted = true;
	}

	protected void OnEnable()
	{
		if (mStarted)
		{
			OnHover(UICamera.hoveredObject == gameObject);
		}
	}

	protected void OnHover(bool isOver)
	{
		if (enabled)
		{
			if ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut))
			{
				Send();
			}
		}
	}

	protected void OnPress(bool isPressed)
	{
		if (enabled)
		{
			if ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))
			{
				Send();
			}
		}
	}

	protected void OnSelect(bool isSelected)
	{
		if (enabled && (!isSelected || UICamera.currentScheme == UICamera.ControlScheme.Controller))
		{
			OnHover(isSelected);
		}
	}

	protected void OnClick()
	{
		if (enabled && trigger == Trigger.OnClick)
		{
			Send();
		}
	}

	protected void OnDoubleClick()
	{
		if (enabled && trigger == Trigger.OnDoubleClick)
		{
			Send();
		}
	}

	/// <summary>Sends functionName (with this object) to the target, or to this object without one.</summary>
	void Send()
	{
		if (string.IsNullOrEmpty(functionName))
		{
			return;
		}
		GameObject to = (target != null) ? target : gameObject;
		if (includeChildren)
		{
			Transform[] transforms = to.GetComponentsInChildren<Transform>();
			for (int i = 0; i < transforms.Length; ++i)
			{
				transforms[i].gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
			to.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}
