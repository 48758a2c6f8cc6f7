/*
 * Fades a renderer's _Alpha in or out over a set time driven by battle delta time. Show fades in
 * from 0 at a new position, Hide(time) fades out, and Hide() switches off at once; _step is 0 for
 * fade-in and 1 for fade-out.
 */
using UnityEngine;

public class SpotEffect : MonoBehaviour
{
    private int _alphaID;

    private float _elapsedTime;

    private float _time;

    private Material _material;

    private Renderer _renderer;

    private Transform _transform;

    private int _step;

    private void Awake()
    {
        this._alphaID = Shader.PropertyToID("_Alpha");
        this._renderer = base.GetComponent<Renderer>();
        this._material = this._renderer.material;
        this._transform = base.GetComponent<Transform>();
    }

    private void Update()
    {
        float battleDeltaTime = EarthUtil.GetBattleDeltaTime();
        this._elapsedTime += battleDeltaTime;
        // Example: time 0.5 and 0.2 s elapsed give alpha 0.4 when fading in and 0.6 when fading
        // out.
        if (this._elapsedTime <= this._time)
        {
            float progress = this._elapsedTime / this._time;
            this._material.SetFloat(this._alphaID, (this._step == 0) ? progress : (1f - progress));
        }
        else
        {
            if (this._step == 0)
            {
                this._material.SetFloat(this._alphaID, 1f);
            }
            else
            {
                // Only a finished fade-out disables the component and renderer. A finished fade-in
                // is held at full alpha.
                if (this._step == 1)
                {
                    base.enabled = false;
                    base.renderer.enabled = false;
                }
            }
        }
    }

    public void Show(float time, Vector3 pos)
    {
        base.enabled = true;
        this._renderer.enabled = true;
        this._time = time;
        this._elapsedTime = 0f;
        this._step = 0;
        this._material.SetFloat(this._alphaID, 0f);
        this._transform.localPosition = pos;
    }

    /// <summary>
    /// Alpha is not reset here, so the first Update jumps to 1 - progress from whatever alpha was
    /// shown.
    /// </summary>
    public void Hide(float time)
    {
        base.enabled = true;
        this._renderer.enabled = true;
        this._time = time;
        this._elapsedTime = 0f;
        this._step = 1;
    }

    /// <summary>
    /// Immediate hide: the component and renderer go off without fading.
    /// </summary>
    public void Hide()
    {
        base.enabled = false;
        this._renderer.enabled = false;
        this._time = 0f;
        this._elapsedTime = 0f;
        this._step = 1;
    }
}
