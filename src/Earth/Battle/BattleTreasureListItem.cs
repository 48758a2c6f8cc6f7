/*
 * Builds one reward entry for a battle reward list. The entry is either a plain item icon or, for
 * treasure-box rewards or when forced, a dummy icon holder into which the box model is
 * instantiated once its resource loads. The constructor creates the entry hidden. Disp shows it
 * and runs a coroutine that waits for the box to load and then plays its idle animation. isLoaded
 * and isError combine the icon's and the box's load states. Dispose stops the coroutines and
 * unloads both.
 */
using System;

using UnityEngine;
using Earth.Util.Extentions;

namespace Earth.Battle
{
	public class BattleTreasureListItem : IDisposable
	{
		private Earth.Util.CoroutineRunner runner = new Earth.Util.CoroutineRunner();
		/// <summary>
		/// Handles of coroutines started on runner; -1 means none has been started.
		/// doWaitLoadIconIndex stays set after starting, so the icon-load wait runs only once.
		/// </summary>
		private int doDispIndex = -1;
		private int doWaitLoadIconIndex = -1;

		private ItemIconSet iconItemSet;
		private euiIconItem iconItem;
		private nguiObject treasureBoxUI;
		private infoItem2 info;
		private euiScene scene;

		private BattleTreasureListItem() {}

		public BattleTreasureListItem(euiScene scene, infoItem2 info): this(scene, info, false){}
		public BattleTreasureListItem(euiScene scene, infoItem2 info, bool forceTreasureBox)
		{
			this.scene = scene;
			this.info = info;

			if (forceTreasureBox || TreasureRewards.IsBox(info))
			{
				createTreasureBox();
			}
			else
			{
				createIconItem();
			}

			DispOff();
		}

		public GameObject treasureItem {get; private set;}
		public Bounds bounds
		{
			get
			{
				if (iconItemSet != null) return iconItemSet.bounds;
				// Box entries also have a dummy set, so bounds come from it. Default (zero) bounds
				// are returned only when info was null and nothing was created.
				return default(Bounds);
			}
		}

		public void Disp()
		{
			uiUtil.SetActive(treasureItem, true);

			// Stops any earlier display coroutine, so repeated Disp calls never leave two running
			// at once.
			runner.DoRequestStop(doDispIndex);
			runner.DoExec(DoDisp(), out doDispIndex);
		}

		private System.Collections.IEnumerator DoDisp()
		{
			uiUtil.SetActive(treasureItem, true);
			// Polls once per frame until the box resource loads or fails. For plain icons
			// treasureBoxUI is null, so the loop body never runs.
			while (treasureBoxUI != null)
			{
				if (treasureBoxUI.isError)
				{
					// エラーの場合は何もしない
					break;
				}

				if (treasureBoxUI.isLoaded && treasureBoxUI.gameObject != null)
				{
					uiUtil.PlayAnim(treasureBoxUI.transform, "Treasure_Offset", "idle");
					break;
				}

				yield return null;
			}
		}

		public void DispOff()
		{
			uiUtil.SetActive(treasureItem, false);
		}

		private void createIconItem()
		{
			if (info == null)
			{
				return;
			}

			iconItemSet = ItemIcon.Create(scene, info, true, (set) =>
			{
				set.icon.UpdateIconPanel(false);
			});
			iconItem = iconItemSet.icon;
			iconItem.Disp();
			treasureItem = iconItemSet.gameObject;

			this.StartWaitLoadIcon();
		}

		private void StartWaitLoadIcon()
		{
			if (doWaitLoadIconIndex >= 0) return;

			runner.DoExec(iconItemSet.WaitLoadIcon(), out doWaitLoadIconIndex);
		}

		private void createTreasureBox()
		{
			if (info == null)
			{
				return;
			}

			string resName = "Result_" + TreasureRewards.GetBoxId(info);

			iconItemSet = ItemIcon.CreateDummy(scene);
			treasureItem = iconItemSet.gameObject;
			treasureBoxUI = scene.LoadObject(resName);
			treasureBoxUI.callback = this.OnLoadTreasureBoxUI;
		}

		private void OnLoadTreasureBoxUI(nguiObject loadedObj)
		{
			// Called when the box resource finishes loading. It instantiates the box with
			// treasureItem, prepares the open/idle/open2 animations on Treasure_Offset, and
			// activates the instance.
			Transform iconItemOSet = loadedObj.Instantiate(treasureItem).transform;
			Transform offset = uiUtil.FindTransform(iconItemOSet, "Treasure_Offset");
			uiUtil.InitAnim(offset, null, "open", "idle", "open2");
			uiUtil.SetActive(iconItemOSet, true);
		}

		/** 読み込みが完了しているかどうか */
		public bool isLoaded
		{
			get
			{
				if (iconItem != null && !iconItem.isLoaded)
				{
					return false;
				}

				if (treasureBoxUI != null && !treasureBoxUI.isLoaded)
				{
					return false;
				}

				return true;
			}
		}

		/** 読み込みが失敗しているかどうか */
		public bool isError
		{
			get
			{
				if (iconItem != null && iconItem.isError)
				{
					return true;
				}

				if (treasureBoxUI != null && treasureBoxUI.isError)
				{
					return true;
				}

				return false;
			}
		}

		public void SetEnableIconTouch(bool isEnable)
		{
			if (iconItem == null) return;

			if (isEnable)
			{
				iconItem.ResetEnabledColliders();
			}
			else
			{
				iconItem.UnsetEnabledColliders();
			}
		}

		public void Dispose()
		{
			// runner is null after this, so Dispose must be the last call made on the object.
			runner.DoFinalize();
			runner = null;

			if (treasureBoxUI != null)
			{
				scene.UnloadObject(ref treasureBoxUI);
			}

			if (iconItem != null)
			{
				iconItem.Unload();
				iconItem = null;
			}

			iconItemSet = null;
		}
	}
}
