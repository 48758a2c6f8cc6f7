/*
 * Setting output also sets isFinish, so a caller can poll for a result; nothing resets it.
 */
using UnityEngine;
/// <summary>処理結果が可変値のばあいに使用するクラス</summary>
public class ReturnValue<T>
{
	private T _output;

	public T output
	{
		get { return _output; }
		set
		{
			_output = value; isFinish = true;
		}
	}
	public bool isFinish { get; private set; }
}
