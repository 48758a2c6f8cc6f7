/*
 * Confines a camera to a viewport sub-rectangle while cropping, not squeezing, the picture it
 * would draw full-screen. OnPreRender reapplies this every frame from the public rect and offset.
 */
using UnityEngine;

public class Scissor : MonoBehaviour
{
    public Rect rect;

    public Vector2 offset;

    private Camera _camera;

    private void Start()
    {
        this._camera = base.GetComponent<Camera>();
    }

    public static void SetScissorRect(Camera cam, Rect r, Vector2 offset)
    {
        // Zero width or height leaves the camera untouched. Negative x or y shrinks the rect and
        // clamps it to 0, and the size is clipped at the right and top edges.
        bool isEmpty = r.width == 0f || r.height == 0f;
        if (!isEmpty)
        {
            if (r.x < 0f)
            {
                r.width += r.x;
                r.x = 0f;
            }
            if (r.y < 0f)
            {
                r.height += r.y;
                r.y = 0f;
            }
            r.width = Mathf.Min(1f - r.x, r.width);
            r.height = Mathf.Min(1f - r.y, r.height);
            cam.rect = new Rect(0f, 0f, 1f, 1f);
            cam.ResetProjectionMatrix();
            Matrix4x4 projectionMatrix = cam.projectionMatrix;
            // Example: r = (0.25, 0, 0.5, 1) scales x by 2, shifts +1 then -1, so full-screen x
            // from -0.5 to 0.5 maps to -1 to 1.
            Matrix4x4 rhs = Matrix4x4.TRS(new Vector3(1f / r.width - 1f, 1f / r.height - 1f, 0f), Quaternion.identity, new Vector3(1f / r.width, 1f / r.height, 1f));
            Matrix4x4 lhs = Matrix4x4.TRS(new Vector3(-r.x * 2f / r.width, -r.y * 2f / r.height, 0f), Quaternion.identity, Vector3.one);
            cam.projectionMatrix = lhs * rhs * projectionMatrix;
            // The offset moves only the viewport, not the cropped region.
            r.x += offset.x;
            r.y += offset.y;
            cam.rect = r;
        }
    }

    private void OnPreRender()
    {
        Scissor.SetScissorRect(this._camera, this.rect, this.offset);
    }
}
