/*
 * A projectile that moves in 2D through an ordered list of DESC phases and stops when it reaches
 * targetPosition or runs out of phases. Initialize resets the state and must come before Update,
 * which the caller drives each frame. On a phase's first frame the kind's Init applies any flagged
 * start angle and speed, then the kind's Update adjusts speed and moves position, and once the
 * phase's elapsed time reaches its targetTime the index moves on. After moving, Update tests the
 * path just travelled against a circle around targetPosition, and CheckChangeDesc, called after
 * Update, reports the phase that just ended.
 */
#define ACTIVATE_CANVAS

using System;

using UnityEngine;


/// <summary>
/// 弾
/// </summary>
public class Bullet : ObjectBase
{
	/// <summary>
	/// 位置
	/// </summary>
	public Vector2 position = Vector2.zero;

	/// <summary>
	/// Centre of the hit test and the point HOMING steers toward; this class never moves it.
	/// </summary>
	public Vector2 targetPosition = Vector2.zero;

	/// <summary>
	/// 角度（ラジアン）
	/// </summary>
	public float radian = 0.0f;

	/// <summary>
	/// 速度
	/// </summary>
	public float speed = 0.0f;

	/// <summary>
	/// 経過時間
	/// </summary>
	public float elapsedTime = 0.0f;

	/// <summary>
	/// 当たり判定半径
	/// </summary>
	public float hitRadius = 0.0f;


	//!< Update用の一時変数
	private Vector2 tempMoveDir = Vector2.zero;
	private float tempAddRadian = 0.0f;
	/// <summary>
	/// Phase list walked from index 0; descIdx is the current phase and beforeDescIdx the phase
	/// Update last ran, -1 until the first Update.
	/// </summary>
	private Bullet.DESC[] updateDesc = null;
	private int descLength = 0;
	private int descIdx = 0;
	private int beforeDescIdx = -1;

	public bool IsEnable()
	{
		return isEnable;
	}


	private bool isEnable = false;
	/// <summary>
	/// Makes the next Update run the current phase's Init first, so each phase starts from its own
	/// DESC settings.
	/// </summary>
	private bool isFirstUpdate = true;


	/// <summary>
	/// 挙動制御
	/// </summary>
	public enum eKIND
	{
		/// <summary>
		/// 直進
		/// </summary>
		STRAIGHT,

		/// <summary>
		/// ホーミング
		/// </summary>
		HOMING,
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize( Vector2 position, Vector2 targetPosition, float hitRadius, Bullet.DESC[] updateDesc )
	{
		this.position = position;
		this.targetPosition = targetPosition;
		this.hitRadius = hitRadius;
		this.updateDesc = updateDesc;
		// updateDesc must be non-null; an empty array makes the first Update return -1 without
		// moving.
		this.descLength = updateDesc.Length;
		this.beforeDescIdx = -1;
		this.descIdx = 0;
		this.elapsedTime = 0.0f;
		this.isFirstUpdate = true;
		this.isEnable = true;
	}


	/// <summary>
	/// Desc変更チェック
	///  - Updateして、DescのIndexが先送りされたタイミングで、Indexを返す
	/// </summary>
	public bool CheckChangeDesc( ref int outputDescIdx )
	{
		outputDescIdx = -1;

		// Update stores the phase it ran in beforeDescIdx before advancing descIdx, so the two
		// differ only in the frame a phase ended: when phase 0 finishes, beforeDescIdx is 0 and
		// descIdx 1, and this returns true with 0. The next Update copies descIdx across and the
		// report clears.
		if( beforeDescIdx >= 0 && beforeDescIdx != descIdx )
		{
			outputDescIdx = beforeDescIdx;

			return true;
		}
		return false;
	}

	/// <summary>
	/// 更新
	/// </summary>
	/// <param name="deltaTime">デルタタイム</param>
	/// <returns>全ての設定を終えたら1,それ以外は-1</returns>
	public int Update( float deltaTime )
	{
		// Once disabled by a hit or by finishing, further calls return -1 without moving.
		if( !isEnable || descIdx < 0 || descIdx >= descLength )
		{
			return -1;
		}

		bool bFinal = false;


		Vector2 prevPosition = position;

		
		switch( updateDesc[ descIdx ].kind )
		{
			case eKIND.STRAIGHT:
				if( isFirstUpdate )
				{
					Init_STRAIGHT( ref updateDesc[ descIdx ] );
					isFirstUpdate = false;
				}
				Update_STRAIGHT( deltaTime, ref updateDesc[ descIdx ] );
				break;

			case eKIND.HOMING:
				if( isFirstUpdate )
				{
					Init_HOMING( ref updateDesc[ descIdx ] );
					isFirstUpdate = false;
				}
				Update_HOMING( deltaTime, ref updateDesc[ descIdx ] );
				break;

			default:
				break;
		}


		// 経過時間判定
		elapsedTime += deltaTime;

		// elapsedTime is per phase and reset when the phase ends, so targetTime is a duration
		// rather than time since launch.
		bFinal = (elapsedTime >= updateDesc[ descIdx ].targetTime);


		// INFO : Desc切り替わり通知を使いたいので、状態変更をここで保存
		//        （一フレの間だけ、descIdxが旧index、beforeDescIdxが新indexとなる）
		beforeDescIdx = descIdx;

		// 次のオブジェクトに切り替え
		if( bFinal )
		{
			switch( updateDesc[ descIdx ].kind )
			{
				case eKIND.STRAIGHT:
					Final_STRAIGHT( ref updateDesc[ descIdx ] );
					break;

				case eKIND.HOMING:
					Final_HOMING( ref updateDesc[ descIdx ] );
					break;

				default:
					break;
			}

			elapsedTime = 0.0f;

			isFirstUpdate = true;

			descIdx++;
		}



		// INFO : 動いた距離分の当たり判定も兼ねて、標的を中心とした一定の円状に、弾が侵入したか調べる。
		#region HitCheck

		bool hit = false;

		float tempHitRadius = hitRadius;
		if( tempHitRadius != 0.0f )
		{
			Vector2 dir = (position - prevPosition);

			float baseHitR = Mathf.Pow(tempHitRadius, 2);

			float baseMoveR = dir.sqrMagnitude;
			if( baseMoveR > baseHitR )
			{
				// The sample count grows with the squared ratio of move to radius: radius 1 and a
				// 3-unit move give 9 / 1 = 9, plus 3, so 12 points along the path.
				int checkCoountMax = Mathf.CeilToInt((baseMoveR / baseHitR)) + 3;

				for( int i = 0, imax = checkCoountMax; i < imax; i++ )
				{
					// Samples are spread evenly from prevPosition to position, ending at t = 1.
					Vector2 lerpPos = Vector2.Lerp( prevPosition, position, (i + 1) / (float)imax);

					hit = ( (lerpPos - targetPosition).sqrMagnitude < (baseHitR * 2));

					if( hit )
					{
						break;
					}
				}
			}
			else
			{
				// A move no longer than the radius tests only the end position.
				hit = ( (position - targetPosition).sqrMagnitude < Mathf.Pow(tempHitRadius, 2));
			}


		}


		if (hit)
		{
			// A hit disables the bullet, but the return stays -1 unless the last phase also ended
			// this frame.
			isEnable = false;
		}
		#endregion HitCheck


		if( descIdx >= descLength )
		{
			isEnable = false;
			return 1;
		}

		return -1;
	}

	/// <summary>
	/// 角度(Radian)→方向ベクトル
	/// </summary>
	private Vector2 RadianToVector( float rad )
	{
		// Angle 0 gives (1, 0) and π/2 gives (0, 1); the result is always unit length.
		return new Vector2( (float)Mathf.Cos( rad ), (float)Mathf.Sin( rad ) );
	}



	/// <summary>
	/// 設定情報
	/// </summary>
	public struct DESC
	{
		/// <summary>
		/// 種別
		/// </summary>
		public eKIND kind;



		//!< 初期角度
		public float _initRadian;
		/// <summary>
		/// 追加角度
		/// </summary>
		public float _addRadian;
		/// <summary>
		/// 追加角度(角速度)の増加
		/// </summary>
		public float _addAddRadian;
		public float initRadian
		{
			get { return _initRadian; }
			// Assigning through these setters raises the matching isUpdate flag; writing the
			// public underscore fields directly leaves it false, so Init_Common keeps the current
			// radian or speed.
			set { _initRadian = value; isUpdate_initRadian = true; }
		}
		/// <summary>
		/// 角度を更新するか（Bullet.radian）
		/// </summary>
		public bool isUpdate_initRadian { get; private set; }
		public float addRadian
		{
			get { return _addRadian; }
			set { _addRadian = value; }
		}
		public float addAddRadian
		{
			get { return _addAddRadian; }
			set { _addAddRadian = value; }
		}



		//!< 最高速度
		public float _maxSpeed;

		//!< 初期速度
		public float _initSpeed;

		//!< 増加速度
		public float _addSpeed;

		//!< 最大速度変化(倍率)
		public float _multiSpeed;
		public float maxSpeed
		{
			get { return _maxSpeed; }
			set { _maxSpeed = value;  isUpdate_maxSpeed = true; }
		}
		/// <summary>
		/// maxspeedを上書きするか
		/// </summary>
		public bool isUpdate_maxSpeed { get; private set; }
		public float initSpeed
		{
			get { return _initSpeed; }
			set { _initSpeed = value; isUpdate_initSpeed = true; }
		}
		/// <summary>
		/// 速度を更新するか（Bullet.speed）
		/// </summary>
		public bool isUpdate_initSpeed { get; private set; }
		public float addSpeed
		{
			get { return _addSpeed; }
			set { _addSpeed = value; }
		}
		public float multiSpeed
		{
			get { return _multiSpeed; }
			set { _multiSpeed = value; }
		}



		/// <summary>
		/// 追跡強度
		/// </summary>
		public float _homingFactor;

		/// <summary>
		/// 追跡強度
		/// </summary>
		public float homingFactor
		{
			get { return _homingFactor; }
			set { _homingFactor = value; }
		}



		/// <summary>
		/// 切り替え時間
		///  - この配列の一個あたりの、次に切り替える時間
		/// </summary>
		public float targetTime;
	}





	private int Init_Common( ref Bullet.DESC desc )
	{
		// Angle and speed carry over from the previous phase unless this DESC set them through
		// initRadian or initSpeed.
		if( desc.isUpdate_initRadian ){ radian = desc._initRadian; }
		if( desc.isUpdate_initSpeed ){ speed = desc._initSpeed; }


		tempAddRadian = desc.addRadian;


		return 0;
	}


	/// <summary>
	/// 更新
	/// </summary>
	/// <param name="deltaTime">デルタタイム</param>
	private int Update_Common( float deltaTime, ref DESC desc )
	{
		tempAddRadian += desc._addAddRadian * deltaTime;
		// maxSpeed caps speed whether or not isUpdate_maxSpeed is set, so a DESC whose maxSpeed
		// stays 0 keeps speed at no more than 0.
		speed = Mathf.Min( speed + desc._addSpeed * deltaTime, desc.maxSpeed );
		// Moves speed toward speed * multiSpeed at rate deltaTime: speed 10, multiSpeed 2 and
		// deltaTime 0.1 give 10 + (20 - 10) * 0.1 = 11; multiSpeed 1 leaves it unchanged and 0
		// slows it.
		speed = Mathf.Min( speed + (speed * desc.multiSpeed - speed) * deltaTime, desc.maxSpeed );

		return 0;
	}

	private int Init_STRAIGHT( ref DESC desc )
	{
		Init_Common( ref desc );

		// The straight direction is fixed once per phase, so nothing changes it until the next
		// phase starts.
		tempMoveDir = RadianToVector( radian );

		return 0;
	}

	/// <summary>
	/// 更新
	/// </summary>
	/// <param name="deltaTime">デルタタイム</param>
	private int Update_STRAIGHT( float deltaTime, ref DESC desc )
	{
		Update_Common( deltaTime, ref desc );
		position += tempMoveDir * speed * deltaTime;

		return 0;
	}

	private int Final_STRAIGHT( ref DESC desc )
	{
		return 0;
	}

	private int Init_HOMING( ref Bullet.DESC desc )
	{
		Init_Common( ref desc );

		tempMoveDir = RadianToVector( radian );

		return 0;
	}

	/// <summary>
	/// 更新
	/// </summary>
	/// <param name="deltaTime">デルタタイム</param>
	private int Update_HOMING( float deltaTime, ref DESC desc )
	{
		Update_Common( deltaTime, ref desc );

		// This points from the bullet to the target, and radian holds the travel direction.
		Vector2 toTarget = ( (targetPosition - position).normalized );
		Vector2 addHomingForcs = RadianToVector( radian );

		// The weight on the current heading fades from 1 to 0 over the first second of the phase,
		// so the turn toward the target sharpens as the phase runs.
		float homingRatio = 1.0f - Mathf.Clamp01(elapsedTime / 1.0f);

		// The pull toward the target is scaled by (deltaTime / 0.016) / homingFactor, so a larger
		// homingFactor turns more gently: at deltaTime 0.016 and homingFactor 4 the target vector
		// weighs 0.25 against a heading weight of up to 1.
		Vector2 moveDir = (toTarget / ( desc.homingFactor / ( deltaTime / 0.016f)) + addHomingForcs * homingRatio);
		moveDir.Normalize();

		// Storing the new heading in radian carries it into the next frame and into the next
		// phase.
		radian = Mathf.Atan2( moveDir.y, moveDir.x );

		tempMoveDir = RadianToVector( radian );


		position += tempMoveDir * speed * deltaTime;

		return 0;
	}

	private int Final_HOMING(ref DESC desc )
	{
		return 0;
	}
}
