/*
 * On Awake, binds the two inspector-assigned cubemaps to the global shader properties _GblRamp and
 * _GblSkinRamp.
 */
using UnityEngine;

public class ShaderSettings : MonoBehaviour {
	public Cubemap globalRampTexture;
	public Cubemap globalSkinRampTexture;
	
	void Awake () {
		Shader.SetGlobalTexture ("_GblRamp" , globalRampTexture);
		Shader.SetGlobalTexture ("_GblSkinRamp" , globalSkinRampTexture);
	}

	void Update () {

	}
}
