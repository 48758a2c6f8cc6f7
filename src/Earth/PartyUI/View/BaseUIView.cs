/*
 * Base class for a UI view bound to a layout and a transform subtree. It resolves its root from
 * RootPath plus an optional extra path, loads sprites through the layout with one coroutine per
 * sprite name, and remembers which sprites it loaded so Dispose can stop pending loads and unload
 * exactly those. Subclasses override isLoaded and isError and call StartWaitLoading to receive
 * OnLoadSucceeded once loading finishes without error; active forwards changes to OnChangeActive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Earth.PartyUI.View {

	public abstract class BaseUIView : IDisposable {

		private bool m_Active;
		private Dictionary<string, IEnumerator> loadSpriteCoroutineTable;
		private List<string> loadedSpriteNameList;

		//====================================
		#region override method
		//====================================
		abstract protected string RootPath { get; }
		abstract protected void OnDispose();
		abstract protected void OnChangeActive(bool isActive);
		#endregion

		//====================================
		#region ctor
		//====================================
		public BaseUIView(euiLayoutBase layout, Transform root) {
			this.layout = layout;
			if (!String.IsNullOrEmpty(RootPath)) {
				this.root = root.FindChild(RootPath);
			}
			else {
				this.root = root;
			}

			loadSpriteCoroutineTable = new Dictionary<string, IEnumerator>();
			loadedSpriteNameList = new List<string>();
			// The initial state is set directly, so OnChangeActive is not called for it.
			m_Active = InitialActive;
		}

		public BaseUIView(euiLayoutBase layout, Transform root, string extPath) : this(layout, root) {
			if (!String.IsNullOrEmpty(extPath)) {
				this.root = this.root.FindChild(extPath);
			}
		}
		#endregion

		public euiLayoutBase layout { get; private set; }
		public Transform root { get; private set; }

		virtual protected bool InitialActive {
			get { return true; }
		}

		/// <summary>
		/// Order matters: pending sprite coroutines stop before the loaded sprites are unloaded,
		/// then the wait coroutine stops, and OnDispose runs last.
		/// </summary>
		public void Dispose() {
			// コルーチン破棄
			foreach (var pair in loadSpriteCoroutineTable) {
				CoroutineMng.Stop(pair.Value);
			}
			loadSpriteCoroutineTable.Clear();
			loadSpriteCoroutineTable = null;

			// リソース解放
			foreach (string spriteName in loadedSpriteNameList) {
				this.layout.UnloadSprite(spriteName);
			}
			loadedSpriteNameList.Clear();
			loadedSpriteNameList = null;

			StopWaitLoading();
			OnDispose();
		}

		public bool active {
			get { return m_Active; }
			set {
				// 変更時のみ通知する
				if (m_Active == value) {
					return;
				}
				m_Active = value;
				OnChangeActive(value);
			}
		}

		public Transform FindChildFromRoot(string path) {
			return root.FindChild(path);
		}

		public T FindChildFromRoot<T>(string path) where T : Component {
			return FindChildFromRoot(path).FindComponent<T>();
		}

		public virtual bool isLoaded {
			get { return true; }
		}
		public virtual bool isError {
			get { return false; }
		}
		private IEnumerator doWaitLoading_;

		/// <summary>
		/// Starting again while a wait is already running does nothing.
		/// </summary>
		protected void StartWaitLoading() {
			if (doWaitLoading_ != null) {
				return;
			}
			doWaitLoading_ = DoWaitLoading();
			CoroutineMng.Start(doWaitLoading_);
		}

		protected void StopWaitLoading() {
			if (doWaitLoading_ == null) {
				return;
			}
			CoroutineMng.Stop(doWaitLoading_);
			doWaitLoading_ = null;
		}

		/// <summary>
		/// Polls isLoaded once per frame. OnLoadSucceeded runs only if the view is not in error,
		/// and the handle is cleared either way so a later StartWaitLoading can run again.
		/// </summary>
		private IEnumerator DoWaitLoading() {
			while (!isLoaded) {
				yield return 0;
			}
			if (isError) {
				doWaitLoading_ = null;
				yield break;
			}
			OnLoadSucceeded();
			doWaitLoading_ = null;
		}

		virtual protected void OnLoadSucceeded() {
		}

		public void UpdateLoadPriority() {
			OnUpdateLoadPriority(layout.loadPriority);
		}

		virtual protected void OnUpdateLoadPriority(int prio) {
		}

		/// <summary>
		/// Only applies sprites this view has already finished loading; it never starts a load.
		/// </summary>
		protected bool TrySetupSprite(Transform target, string spriteName) {
			if (string.IsNullOrEmpty(spriteName)) {
				return false;
			}
			if (!loadedSpriteNameList.Contains(spriteName)) {
				return false;
			}
			target.SetSprite(spriteName);
			return true;
		}

		/// <summary>
		/// A request for a name that is already loading is ignored even when the target differs, so
		/// only the first target gets that sprite.
		/// </summary>
		protected void StartSetupSprite(Transform target, string spriteName) {
			if (string.IsNullOrEmpty(spriteName)) {
				return;
			}
			IEnumerator enumerator;
			if (!loadSpriteCoroutineTable.ContainsKey(spriteName)) {
				enumerator = DoSetupSprite(target, spriteName);
				CoroutineMng.Start(enumerator);
				loadSpriteCoroutineTable.Add(spriteName, enumerator);
			}
		}

		protected void StopSetupSprite(string spriteName) {
			IEnumerator enumerator;
			if (loadSpriteCoroutineTable.TryGetValue(spriteName, out enumerator)) {
				CoroutineMng.Stop(enumerator);
				loadSpriteCoroutineTable.Remove(spriteName);
			}
		}

		/// <summary>
		/// When the sprite is not yet loaded, the coroutine waits on the layout. Afterwards it
		/// records the name for unloading and removes its own table entry.
		/// </summary>
		private IEnumerator DoSetupSprite(Transform target, string spriteName) {
			layout.LoadSprite(spriteName);
			if (!layout.IsLoadedSprite(spriteName)) {
				yield return layout.WaitLoadSprite(spriteName);
			}
			loadedSpriteNameList.Add(spriteName);
			target.SetSprite(spriteName);
			loadSpriteCoroutineTable.Remove(spriteName);
		}

		/// <summary>
		/// Names this view did not load are left alone.
		/// </summary>
		protected void UnloadSprite(string spriteName) {
			if (!loadedSpriteNameList.Contains(spriteName)) {
				return;
			}
			layout.UnloadSprite(spriteName);
			loadedSpriteNameList.Remove(spriteName);
		}
	}
}
