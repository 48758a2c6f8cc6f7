using System.Collections.Generic;
using UnityEngine;

namespace Battle
{
	/// <summary>
	/// ループ
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage(
		"Microsoft.Maintainability",
		"CA1501:AvoidExcessiveInheritance" ,
		Justification = "Do not use Unity base API" )]
	public class SubLoopEffectMng
	{
		/// <summary>
		/// コントロールクラスリスト
		/// </summary>
		private List<ParticleController>	ctrlList = new List<ParticleController>();

		/// <summary>
		/// Initializes a new instance of the <see cref="Battle.SubLoopEffectMng"/> class. 
		/// </summary>
		public SubLoopEffectMng() {}

		public int	Count {
			get {
				return ctrlList.Count;
			}
		}

		public void Add(ParticleController ctrl) {
			this.ctrlList.Add(ctrl);
		}

		/// <summary>
		/// 開始
		/// </summary>
		public void Play() {
			int max = ctrlList.Count;
			for (int i = 0; i < max; i++) {
				var ctrl = ctrlList[i];
				// Entries may already be destroyed, so each is null-checked before use.
				if (ctrl != null) {

					// ループ有効にする
					ctrl.Play(-1);
				}
			}
		}

		/// <summary>
		/// 停止
		/// </summary>
		public void Stop() {
			int max = ctrlList.Count;
			for (int i = 0; i < max; i++) {
				var ctrl = ctrlList[i];

				if (ctrl != null) {
					ctrl.Stop();
				}
			}
		}

		/// <summary>
		/// クリア
		/// 破壊された場合でもここに残っているものは削除(遅延削除対応)
		/// </summary>
		public void Clear() {
			int max = ctrlList.Count;
			for (int i = 0; i < max; i++) {
				var ctrl = ctrlList[i];
				if (ctrl != null) {
					ctrl.MyDestroy();
				}
			}
			this.ctrlList.Clear();
		}

		/// <summary>
		/// サイズを差し替え
		/// </summary>
		public void SetSize(float size)
		{
			int max = ctrlList.Count;
			for (int i = 0; i < max; i++) {
				// Unlike the other loops there is no null check here, so a destroyed entry left in
				// the list will throw.
				ctrlList[i].size = size;
			}
		}
	}
}
