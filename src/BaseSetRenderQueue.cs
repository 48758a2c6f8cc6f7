/*
 * Once at Start, applies the queue value, 2460 unless changed, to this object through
 * GraphicsUtil.
 */
using UnityEngine;




public class BaseSetRenderQueue : MonoBehaviour
{
	public int queue=2460;

	//******************************************************************************
	//メッセージ
	//******************************************************************************
	void Start()
	{
		GraphicsUtil.SetRenderQueue(gameObject, queue);
	}
}
