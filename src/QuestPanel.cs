/*
 * Holds one quest's panel: the constructor instantiates the prefab and names the instance after
 * the quest id, and CreateSlideTween then attaches a one-shot half-second slide.
 */
using UnityEngine;

public class QuestPanel
{
	public nguiObject nguiobj;
	public Transform trans;
	public TweenPosition tp = null;

	public entityQuestUser entity;
	public string objImg;

	public QuestPanel(nguiObject _nguiobj, GameObject _obj, entityQuestUser _entity, string _objImg)
	{
		entity = _entity;

		nguiobj = _nguiobj;
		nguiobj.Instantiate(_obj);
		trans = nguiobj.transform;
		trans.gameObject.name = entity.mQuest.id;

		objImg = _objImg;
	}

	/// <summary>
	/// スライド用の TweenPosition を立てる
	/// </summary>
	public void CreateSlideTween()
	{
		// The tween ends at the panel's current local position; only its start is moved to x =
		// 100, keeping the same y.
		tp = TweenPosition.Begin(nguiobj.gameObject, 0.5f, trans.localPosition);
		tp.tweenGroup = 0;
		{
			// 始点をこちらで変更したいので、Transform から直接 localPosition は取らないようにします

			// マイナスになっているオブジェクト(使ったクラスの都合上、見えなくしているのを、再度出すため)を利用する。
			tp.from = new Vector3(100f, trans.localPosition.y, 0f);
			tp.method = UITweener.Method.EaseInOut;
			tp.style = UITweener.Style.Once;
		}
	}
}
