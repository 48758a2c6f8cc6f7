/*
 * Turns a drag into a coasting flick path. Update buffers Push and Press samples in a sliding
 * window. On Pull it averages them into a starting velocity and precomputes the decaying path into
 * pointList. Simulate maps a time in 0..1 onto that path by interpolation, and keeps its last
 * result so each offset is the step since the previous call.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NInput
{
	/// <summary>
	/// フリック関連処理.
	/// </summary>
	public class FlickComponent
	{
		private float _stopThreshold = 10f;

		/// <summary>
		/// Last finger returned by Simulate; its pos becomes the next result's beforePos, and Reset
		/// clears it so the next call starts from pointList[0].
		/// </summary>
		private PointingMng.InputFinger beforeSimFinger;

		private List<PointingMng.InputFinger> pointList = new List<PointingMng.InputFinger>();

		/// <summary>
		/// フリックが有効かどうか.
		/// </summary>
		public bool isEnable;

		/// <summary>
		/// シミュレーション回数.
		/// </summary>
		public int capacity = 15;

		/// <summary>
		/// 衰退率(急激な入力変化を抑える)
		/// </summary>
		public float attenuation = 0.998f;

		/// <summary>
		/// シミュレート内ポイントリスト.
		/// </summary>
		private List<PointingMng.InputFinger> list;

		/// <summary>
		/// 初速度.
		/// </summary>
		private Vector2 initVelocity;

		/// <summary>
		/// 停止判定閾値.
		/// </summary>
		public float stopThreshold
		{
			get
			{
				return _stopThreshold;
			}
			set
			{
				// Compared against a squared speed, so the default 10 stops the path once a step
				// is shorter than about 3.16 units.
				_stopThreshold = Mathf.Max(1f, value);
			}
		}

		/// <summary>
		/// ポイント数.
		/// </summary>
		public int pointCount
		{
			get
			{
				return pointList.Count;
			}
		}

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="capacity">バッファ数</param>
		/// <param name="attenaution">衰退率</param>
		public FlickComponent(int capacity, float attenaution)
		{
			this.capacity = capacity;
			attenuation = attenaution;
			list = new List<PointingMng.InputFinger>();
		}

		/// <summary>
		/// フリック情報のリセット.
		/// </summary>
		public void Reset()
		{
			isEnable = false;
			beforeSimFinger = null;
			list.Clear();
		}

		/// <summary>
		/// フリック情報の更新.
		/// </summary>
		/// <param name="finger"></param>
		public void Update(PointingMng.InputFinger finger)
		{
			switch (finger.state)
			{
			case PointingMng.Status.Push:
			case PointingMng.Status.Press:
				// Drops the oldest sample, so the average covers only the last capacity frames of
				// the drag.
				if (list.Count >= capacity)
				{
					list.RemoveAt(0);
				}
				
				list.Add(finger);
				
				break;

			case PointingMng.Status.Pull:
				{
					Vector2 velocity = Vector2.zero;
					
					int sampleCount = list.Count;
					
					for (int i = 0; i < sampleCount; i++)
					{
						// offsetPos is stored as beforePos minus pos, so subtracting it adds the
						// real movement; the sum over n samples divided by n gives the mean
						// per-frame move.
						velocity -= list[i].offsetPos;
					}
					
					// If no samples were stored, sampleCount is 0 and this divides by zero.
					initVelocity = velocity / (float)sampleCount;
					
					PointingMng.InputFinger tempFinger = finger.Duplicate();
					
					tempFinger.isDown = true;
					tempFinger.state = PointingMng.Status.Press;
					
					pointList.Clear();

					Vector2 currentVelo = initVelocity;

					// Each pass scales speed by attenuation and appends one point. With
					// attenuation 0.998, threshold 10 and a start velocity of (20,0), squared
					// speed 400 drops below 10 after 922 points, because 0.998^(2k) must fall
					// under 0.025.
					while (currentVelo.sqrMagnitude >= stopThreshold)
					{
						tempFinger = tempFinger.Duplicate();

						currentVelo *= attenuation;

						tempFinger.beforePos = tempFinger.pos;
						tempFinger.pos += currentVelo;
						tempFinger.offsetPos = currentVelo;

						pointList.Add(tempFinger);
					}

					string str = "list count : " + pointList.Count + "\nvelo : " + currentVelo + ", dis : " + (currentVelo.sqrMagnitude) + "\n";

					foreach (PointingMng.InputFinger item in pointList)
					{
						str += "pos : " + item.pos + "\n";
					}

					isEnable = true;
				}
				break;
			}
		}

		/// <summary>
		/// 指定時間経過後の指情報を取得.
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public PointingMng.InputFinger Simulate(float time)
		{
			if (!isEnable)
			{
				return null;
			}

			int maxIndex = pointCount - 1;

			// Two points or fewer return null, so interpolation always has a following point.
			if (maxIndex <= 1)
			{
				return null;
			}

			time = Mathf.Clamp01(time);

			if (time >= 1)
			{
				return pointList[maxIndex];
			}

			// Example: 11 points give maxIndex 10, and time 0.35 gives seekPoint 3.5, so the
			// result lies halfway between points 3 and 4. Because time is below 1 here,
			// intSeekPoint + 1 never passes maxIndex.
			float seekPoint = (maxIndex) * time;
			int intSeekPoint = Mathf.FloorToInt(seekPoint);
			float floatSeekPoint = Mathf.Repeat(seekPoint, 1f);

			PointingMng.InputFinger finger = null;

			if (beforeSimFinger != null)
			{
				finger = beforeSimFinger.Duplicate();
			}
			else
			{
				finger = pointList[0].Duplicate();
			}

			finger.beforePos = finger.pos;
			finger.pos = pointList[intSeekPoint].pos + (pointList[intSeekPoint + 1].pos - pointList[intSeekPoint].pos) * floatSeekPoint;
			finger.offsetPos = finger.pos - finger.beforePos;
			finger.offsetDistance = finger.offsetPos.magnitude;

			beforeSimFinger = finger;

			return finger;
		}

		/// <summary>
		/// デバック用出力.
		/// </summary>
		/// <returns></returns>
		public string DebugOutput()
		{
			string str = string.Empty;

			str += "FlickComponent.\n";
			str += "capacity : " + capacity + "\n";
			str += "threshold : " + stopThreshold + "\n";

			return str;
		}
	}
}
