/*
 * Turns the hover, press, select, click and double-click callbacks on this object into
 * EarthUIButton.Trigger values and passes them to the linked button. Every handler does nothing
 * while this component is disabled, and Send drops the trigger unless a button is linked and
 * enabled.
 */
using System.Reflection;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class EarthUIEventListener : MonoBehaviour
{
    public EarthUIButton button;

    public EarthUIEventListener()
    {
    }

    [Obfuscation(Exclude = true)]
    private void OnHover(bool isOver)
    {
        if (base.enabled)
        {
            this.Send((!isOver ? EarthUIButton.Trigger.OnMouseOut : EarthUIButton.Trigger.OnMouseOver));
        }
    }

    [Obfuscation(Exclude = true)]
    private void OnPress(bool isPressed)
    {
        if (base.enabled)
        {
            this.Send((!isPressed ? EarthUIButton.Trigger.OnRelease : EarthUIButton.Trigger.OnPress));
        }
    }

    [Obfuscation(Exclude = true)]
    private void OnSelect(bool isSelected)
    {
        // Selecting counts as hovering only under the Controller scheme. Deselecting always sends
        // OnMouseOut, whatever the scheme.
        if (base.enabled && (!isSelected || UICamera.currentScheme == UICamera.ControlScheme.Controller))
        {
            this.OnHover(isSelected);
        }
    }

    [Obfuscation(Exclude = true)]
    private void OnClick()
    {
        if (base.enabled)
        {
            this.Send(EarthUIButton.Trigger.OnClick);
        }
    }

    [Obfuscation(Exclude = true)]
    private void OnDoubleClick()
    {
        if (base.enabled)
        {
            this.Send(EarthUIButton.Trigger.OnDoubleClick);
        }
    }

    private void Send(EarthUIButton.Trigger trigger)
    {
        // A missing or disabled button drops the trigger quietly.
        if (this.button != null && this.button.enabled)
        {
            this.button.Send(trigger);
        }
    }
}
