/*
 * Opens the item-found scene through the nguiMng singleton, skipping the call when that scene
 * already exists, and passes it a Property before starting and displaying it. FadeOut separately
 * fades at one render queue below that scene. Property pairs an item info with a rarity flag, and
 * can be built from an info object, a session record, or an id and count. Its derived getters
 * return null, 0 or false when no info is set, which is the case IsValid reports.
 */
namespace Earth.KirakiraUI
{

using System;

/// <summary>
/// キラキラUI機能.
/// </summary>
public static class FindItem
{
	
	/// <summary>
	/// キラキラUIを開く.
	/// </summary>
	/// <param name="property">パラメータ.</param>
	public static void Open(Property property)
	{
		//ネットワークエラーで誤って二回開かないように、既に開いていたら何もしない
		if (SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopKirakiraFindItem>() != null) {
			return;
		}

		// The property is assigned before StartScene and Disp are called, so it is already in
		// place when the scene's SceneMain checks IsValid.
		var scene = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiTopKirakiraFindItem>(-1);
		scene.property = property;
		scene.StartScene();
		scene.Disp();
	}
	
	/// <summary>
	/// フェードアウトする.
	/// </summary>
	/// <remarks>
	/// マップビューに居た場合、強制フェードアウトしないとカメラサイズが元に戻らず困る。
	/// 　※マップビューが開こうとして失敗するパターンに該当.
	/// </remarks>
	public static void FadeOut()
	{
		// 通常のUIと異なり、FinalizeScene()の後に行いたいのでEndScene()での処理ではなく、こちらで処理を行う
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, SingletonMonoBehaviour<nguiMng>.instance.GetRenderQueue<euiTopKirakiraFindItem>() - 1, 0.5f, 0.375f);
	}
	
	
	/// <summary>
	/// キラキラUI開始パラメータ.
	/// </summary>
	public struct Property
	{
		private infoItem2 info;
		
		/// <summary>
		/// Calling this() zeroes every field, which a struct constructor needs before it can call
		/// Initialize. It also leaves onCloseUIAction null and scatterOnMap false.
		/// </summary>
		public Property(infoItem2 itemInfo, bool isRare) : this()
		{
			this.Initialize(itemInfo, isRare);
		}
		
		public Property(SessionUtil.commKirakiraItem kiraInfo) : this()
		{
			var info = new infoItem2(kiraInfo.itemId, kiraInfo.itemCnt);
			// Any nonzero rare value counts as rare: 0 gives false, while 1 or 2 give true.
			this.Initialize(info, kiraInfo.rare != 0);
		}
		
		public Property(string itemId, int count, bool isRare) : this()
		{
			var info = new infoItem2(itemId, count);
			this.Initialize(info, isRare);
		}
		
		private void Initialize(infoItem2 info, bool isRare)
		{
			this.info = info;
			this.IsRare = isRare;
		}
		
		/// <summary>ゲーム内アイテムの情報.</summary>
		public infoItem2 Info
		{
			get	{ return this.info; }
		}
		
		/// <summary>レアかどうか.</summary>
		public bool IsRare { get; private set; }
		
		/// <summary>アイテムID.</summary>
		public string ItemId
		{
			get	{ return this.info != null ? this.info.itemId : null; }
		}
		
		/// <summary>数量.</summary>
		public int Num
		{
			get	{ return this.info != null ? this.info.num : 0; }
		}
		
		/// <summary>ジェムフラグ.</summary>
		public bool IsGem
		{
			// Gem status holds only for that exact item id, and is false when there is no info.
			get	{ return this.info != null ? this.info.itemId == "ITMG0002" : false; }
		}
		
		/// <summary>所持通貨アイテムフラグ.</summary>
		public bool IsCurrency
		{
			get	{ return this.info != null ? Item.IsCurrency(this.info.itemId) : false; }
		}
		
		/// <summary>true は有効.</summary>
		public bool IsValid
		{
			// A default(Property) has null info, so it is invalid, and the scene ends itself on
			// it.
			get	{ return this.info != null; }
		}
		
		
		/// <summary>マネージャのコールバック.</summary>
		public Action onCloseUIAction;
		
		/// <summary>マップに飛ばすかどうか</summary>
		public bool scatterOnMap;
	}
	
}
}
