/*
 * Ensures this object has a BaseRaycast and feeds it BaseMng's touch data every frame, so taps on
 * the object can trigger its Poyon. With setup true, Start wires the raycast to send
 * poyonStartBase to this object.
 */
using UnityEngine;

//PointingMng対応のレイキャストで使われているPointingDataの参照位置を
//タッチごとに変更する必要がある場合のセットアップ

public class BaseSetupRefPointData : MonoBehaviour
{
	//******************************************************************************
	//メンバ変数
	//******************************************************************************
	BaseRaycast					raycast;
	BaseMng						baseMng;
	Poyon						poyon;

	public bool					setup = true;//セットアップを送らずに自動設定したい場合はtrueで


	//******************************************************************************
	//メッセージ
	//******************************************************************************
	void Start()
	{
		if( raycast == null )
		{
			raycast = GetComponent<BaseRaycast>();
			if( raycast == null )
			{
				raycast = gameObject.AddComponent<BaseRaycast>();
			}
		}
		if( baseMng == null )
		{
			// BaseMng is found by the exact object name "BaseMng".
			baseMng = GameObject.Find("BaseMng").GetComponent<BaseMng>();
		}
		if( poyon == null )
		{
			poyon = GetComponent<Poyon>();
		}
		if( setup == true )
		{
			Setup();
		}
	}

	void Setup()
	{
		raycast.Target = gameObject;
		raycast.Message = "poyonStartBase";
		raycast.RefPointingData = baseMng.Touch.PointingData;
	}

	void Update()
	{
		//タッチ情報を更新順との関係でStartじゃなくて毎回入れてる
		raycast.RefPointingData = baseMng.Touch.PointingData;
	}



	//******************************************************************************
	//レイキャスト
	//******************************************************************************
	// 決定ボタン使用なしの場合はpoyon.poyonStartを直接使えば良い（*^‥^*）

	public void poyonStartBase()
	{
		// Without a Poyon the tap does nothing. Otherwise the bounce and the touch sound run only
		// when IsBasePlay(true, false, false) allows.
		if( poyon == null )
		{
			return;
		}

		if( BaseMng.IsBasePlay(true, false, false) == true )
		{
			poyon.poyonStart();
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seHOME_TOUCH");
		}
	}
}
