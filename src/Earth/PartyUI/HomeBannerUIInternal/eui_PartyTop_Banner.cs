/*
 * Shows a rotating banner carousel with a page-dot indicator, left and right arrows, flick paging
 * and a five-second auto-advance. euiPartyTopBanner loads the prefab. Setup instantiates it on its
 * first call, then builds a BannerView for the image and tap callback and a PageContentView for
 * the dots. Each paging input (arrow, flick or timer) calls Next or Prev on both views together so
 * their indexes stay in step, then restarts the timer. Visibility changes run as a coroutine that
 * waits for loading and for the root made by Setup, then plays the open or close animation.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Earth;
using Earth.PartyUI;
using Earth.PartyUI.View;
using Earth.PartyUI.HomeBannerUIInternal;

[RequireComponent(typeof(PointingFlick))]
public class euiPartyTopBanner : euiLayout
{
	public enum BannerFunction {
		Jump_News,
		Jump_NewsDetail,
		Open_Gacha,
		Open_EventQuest,
	}

	/// <summary>
	/// Invoked when the shown banner is tapped, with that banner's id and function.
	/// </summary>
	public delegate void TouchBannerAction(int id, BannerFunction function);
	public class BannerData
	{
		public int id;
		public string imagePath;
		public BannerFunction func;

		public BannerData(int id, string imagePath, BannerFunction func)
		{
			this.id = id;
			this.imagePath = imagePath;
			this.func = func;
		}

		public BannerData(entityNoticeBanner ent)
		{
			this.id = ent.id;
			this.imagePath = ent.imagePath;
			// ※とりあえず遷移はNewsDetailで固定
			this.func = BannerFunction.Jump_NewsDetail;
		}
	}

	// 自動スライドまでのタイミング.
	private const float AutoUpdateTiming = 5.0f;

	/// <summary>
	/// Stays null until Load; the other members test it before use, so calling them before Load
	/// does nothing harmful.
	/// </summary>
	private nguiObject         bannerUI      = null;
	private Transform          bannerUITrans = null;
	private PageContentView    pageView      = null;
	private BannerView         bannerView    = null;
	/// <summary>
	/// Set by Setup; it decides whether the arrows, the dots and the auto-advance are used and
	/// whether flicks are registered.
	/// </summary>
	private bool               isMultiple    = false;
	private PointingFlick      pointingFlick = null;
	
	public void Load()		{
		// Repeated Load calls reuse the first request.
		if (bannerUI != null) return;
		
		bannerUI = LoadObject("Home_Banner_UI2");
		pointingFlick = this.GetComponent<PointingFlick>();
	}

	public void Setup(List<BannerData> bannerDataList, TouchBannerAction onTouchBanner)
	{
		bannerUITrans = null;
		// For example, a list of one banner gives false, so the arrows are hidden and Update never
		// advances.
		isMultiple = bannerDataList.Count > 1;

		if (bannerUI != null)
		{
			// The prefab is instantiated only on the first Setup; later calls reuse its transform
			// and keep the existing pageView and button handlers.
			if (bannerUI.gameObject == null)
			{
				// スプライトをInstantiate
				bannerUITrans = bannerUI.Instantiate(m_transform).transform;
				bannerUITrans.localScale = Vector3.one * euiLayoutBase.screenScale;
				uiUtil.InitAnim(bannerUITrans, null, new[] { "idle_out", "open", "close" });
				uiUtil.RegisterAnimCallBack(bannerUITrans, OnUIAnimationEnd);

				// ボタン登録
				euiButton.AddTouchEvent(bannerUITrans.FindChild("Offset/Arrow_L"), OnTouchArrowLeft);
				euiButton.AddTouchEvent(bannerUITrans.FindChild("Offset/Arrow_R"), OnTouchArrowRight);

				// Flick処理登録
				if (pointingFlick != null && isMultiple)
				{
					pointingFlick.OnFlickAction = new PointingFlick.FlickAction(OnBannerFlick);
				}

				// ページング
				pageView = new PageContentView(this, bannerUITrans);
			}
			else
			{
				bannerUITrans = bannerUI.transform;
			}
		}
		
		if (bannerView != null)
		{
			// The old view is disposed first so its running fade coroutine stops before a new view
			// takes over the same sprite.
			bannerView.Dispose();
			bannerView = null;
		}

		if (bannerUITrans != null)
		{
			uiUtil.SetActive(bannerUITrans.FindChild("Offset/Arrow_L"), isMultiple);
			uiUtil.SetActive(bannerUITrans.FindChild("Offset/Arrow_R"), isMultiple);

			// The new view immediately starts fading in the first banner.
			bannerView = new BannerView(this, bannerUITrans, bannerDataList, onTouchBanner, pointingFlick);
			// Kept inactive until DoSetVisible shows the banner.
			bannerView.active = false;

			if (pageView != null)
			{
				pageView.SetCount(bannerDataList.Count);
				pageView.active = false;
			}
		}

		// Resetting m_visible lets the next SetVisible(true) pass the equality check in
		// DoSetVisible and play the open animation.
		m_visible = false;
		uiUtil.SetActive(bannerUITrans, false);
	}

	#region	Layout
	protected override void SetVisible(bool visible)
	{
		// Stopping first cancels any pending request, so the newest one wins; otherwise
		// StartSetVisible's guard would drop it while the field is still set.
		StopSetVisible();
		StartSetVisible(visible);
	}

	#region setVisible Coroutine
	private IEnumerator doSetVisible_ = null;
	private void StartSetVisible(bool visible)
	{
		if (doSetVisible_ != null) return;

		doSetVisible_ = DoSetVisible(visible);
		CoroutineMng.Start(doSetVisible_);
	}
	
	private void StopSetVisible()
	{
		if (doSetVisible_ == null) return;
		
		CoroutineMng.Stop(doSetVisible_);
		doSetVisible_ = null;
	}
	
	private IEnumerator DoSetVisible(bool visible)
	{
		if (bannerUI == null) yield break;

		// Waits frame by frame for the prefab, then for the transform that Setup assigns.
		while (!isLoaded)
			yield return 0;

		while(bannerUITrans == null)
			yield return 0;

		if (m_visible == visible) yield break;
		// Showing is refused until the tutorial flag is on, and every change is refused in
		// promotion mode.
		if (visible && !User.FlagIsOn(eFLAGID.TUTORIAL)) yield break;
		if (Home.IsPromotionMode) yield break;

		m_visible = visible;
		
		uiUtil.PlayAnim(bannerUITrans, visible ? "open" : "close");
		
		if (bannerView != null)
			bannerView.active = visible;

		if (pageView != null)
			pageView.active = visible && isMultiple;

		if (pointingFlick != null)
			pointingFlick.enabled = visible;

		// A freshly shown carousel waits the full interval before its first auto-advance.
		ResetBannerAutoUpdateTimer();
		
		// Cleared so StartSetVisible accepts the next request.
		doSetVisible_ = null;
	}
	#endregion
	
	public override void Unload()
	{
		// The coroutine is stopped before the views it touches are disposed.
		StopSetVisible();
		
		if (bannerView != null)
		{
			bannerView.Dispose();
			bannerView = null;
		}
		
		if (pageView != null)
		{
			pageView.Dispose();
			pageView = null;
		}
		
		UnloadObject(ref bannerUI);
		base.Unload();
	}
	
	public override void ChangeLoadPriority(int pri)
	{
		if (bannerUI != null)	bannerUI.ChangeLoadPriority(pri);
	}

	/// <summary>
	/// Counts as loaded when Load was never called.
	/// </summary>
	public override bool isLoaded {
		get {
			if (bannerUI != null && !bannerUI.isLoaded)
			{
				return false;
			}
			
			return true;
		}
	}
	
	public override bool isError {
		get {
			if (bannerUI != null && bannerUI.isError)
			{
				return true;
			}
			
			return false;
		}
	}
	#endregion

	private void ResetBannerAutoUpdateTimer()
	{
		autoUpdateTimer = 0.0f;
	}
	
	// 自動スライドタイマー
	private float autoUpdateTimer = 0.0f;

	// 更新
	private void Update()
	{
		if (!m_visible) return;
		if (bannerView == null) return;
		if (pageView == null)	return;
		
		// 1つしかない時は何もしない.
		if(!isMultiple) return;

		// At 60 frames per second deltaTime is about 0.0167, so roughly 300 frames pass before the
		// banner turns.
		autoUpdateTimer += Time.deltaTime;

		// ５秒たったら画像をめくる
		if (autoUpdateTimer >= AutoUpdateTiming)
		{
			bannerView.Next();
			pageView.Next();

			ResetBannerAutoUpdateTimer();
		}
	}

	#region Events
	private void OnUIAnimationEnd(GameObject sender, string tag)
	{
		// The root is deactivated only after the close animation finishes, so the animation stays
		// visible.
		if (tag == "close")
		{
			uiUtil.SetActive(bannerUITrans, false);
		}
	}

	private void OnTouchArrowLeft(GameObject sender)
	{
		if (bannerView != null)
		{
			bannerView.Prev();
		}

		if (pageView != null)
		{
			pageView.Prev();
		}

		// 時間をリセット
		ResetBannerAutoUpdateTimer();
	}

	private void OnTouchArrowRight(GameObject sender)
	{
		if (bannerView != null)
		{
			bannerView.Next();
		}

		if (pageView != null)
		{
			pageView.Next();
		}

		// 時間をリセット
		ResetBannerAutoUpdateTimer();
	}

	private void OnBannerFlick(int dir)
	{
		// A left flick moves to the previous banner, any other direction to the next.
		bool isLeftFlick = PointingFlick.IsLeftFlick(dir);
		
		if (bannerView != null)
		{
			if (isLeftFlick) {
				bannerView.Prev();
			} else {
				bannerView.Next();
			}
		}

		if (pageView != null)
		{
			if (isLeftFlick) {
				pageView.Prev();
			} else {
				pageView.Next();
			}
		}

		// 時間をリセット
		ResetBannerAutoUpdateTimer();
	}
	#endregion
}

namespace Earth.PartyUI.HomeBannerUIInternal
{
	/// <summary>
	/// Shows the current banner on Offset/Banner, cross-fades when the index changes, reports taps
	/// through the callback and passes press and release to the flick detector.
	/// </summary>
	public sealed class BannerView : BaseUIView
	{
		private const int MoveForward = 0;
		private const int MoveBackward = 1;
		private EarthUISprite bannerSprite = null;
		private List<euiPartyTopBanner.BannerData> bannerDataList = null;
		private int dataCount = 0;
		/// <summary>
		/// -1 means nothing is shown yet; the constructor's Next moves it to 0.
		/// </summary>
		private int currentIndex = -1;
		private IEnumerator doUpdateBanner_ = null;
		private euiPartyTopBanner.TouchBannerAction onTouchBanner = null;
		private PointingFlick pointingFlick = null;
		
		public BannerView(euiLayoutBase layout, Transform uiRoot, List<euiPartyTopBanner.BannerData> bannerDataList, euiPartyTopBanner.TouchBannerAction onTouchBanner, PointingFlick pointingFlick)
			: base(layout, uiRoot)
		{
			// データ
			this.bannerDataList = bannerDataList;
			this.onTouchBanner = onTouchBanner;
			this.dataCount = bannerDataList.Count;
			
			// 表示コンポーネント
			bannerSprite = root.GetComponent<EarthUISprite>();
			
			// カウンタ設定
			currentIndex = -1;
			doUpdateBanner_ = null;

			this.pointingFlick = pointingFlick;
			
			// タッチイベント登録
			euiButton.AddTouchEvent(root, OnTouchBanner);
			euiButton.AddTouchEvent(root, EarthUIButton.Trigger.OnPress, OnBannerPress);
			euiButton.AddTouchEvent(root, EarthUIButton.Trigger.OnRelease, OnBannerRelease);
			
			// 最初のバナーを表示
			Next();
		}
		
		protected override string RootPath {
			get {
				return "Offset/Banner";
			}
		}
		
		/// 表示データ更新[進む]
		public void Next()
		{
			// With one banner, index 0 wraps back to 0 and matches previousIndex, so no needless
			// re-fade starts; from -1 it becomes 0 and the first image is shown.
			int previousIndex = currentIndex;
			
			++currentIndex;
			if (currentIndex >= dataCount)
				currentIndex = 0;

			if (currentIndex == previousIndex)
				return;

			// With an empty list, -1 wraps to 0, and this bounds check then returns without
			// showing anything.
			if (currentIndex < 0 || bannerDataList.Count <= currentIndex)
				return;
				
			var data = bannerDataList[currentIndex];
			if (data != null)
				StartUpdateBanner(MoveForward, data);
		}

		/// 表示データ更新[戻る]
		public void Prev()
		{
			// With three banners, index 0 wraps to 2.
			--currentIndex;
			if (currentIndex < 0)
				currentIndex = dataCount-1;
				
			var data = bannerDataList[currentIndex];
			if (data != null)
				StartUpdateBanner(MoveBackward, data);
		}

		#region UpdateBanner Coroutine
		/// バナー画像更新開始
		private void StartUpdateBanner(int dir, euiPartyTopBanner.BannerData data)
		{
			// Stops a fade in progress so quick repeated paging always ends on the latest data.
			StopUpdateBanner();
			
			// フェード更新開始
			doUpdateBanner_ = DoUpdateBanner(dir, data);
			// Runs on the layout's own coroutine host, while visibility coroutines run through
			// CoroutineMng.
			layout.StartCoroutine(doUpdateBanner_);
		}
		
		/// バナー画像更新終了
		private void StopUpdateBanner()
		{
			if (doUpdateBanner_ != null)
			{
				layout.StopCoroutine(doUpdateBanner_);
				doUpdateBanner_ = null;
			}
		}
		
		/// バナー画像更新コルーチン
		private IEnumerator DoUpdateBanner(int dir, euiPartyTopBanner.BannerData data)
		{
			float time = 0.3f;
			float current = 0.0f;
			
			// The fade-out is skipped while the sprite still holds the dummy icon, since no real
			// banner has been shown yet.
			if (bannerSprite.sprite2D != nguiSpriteMng.instance.dummyIcon)
			{
				do
				{
					// Yields before each step, so the first frame keeps full alpha.
					yield return 0;
					
					bannerSprite.alpha = Mathf.Lerp(1.0f, 0.0f, current / time);
					current += Time.deltaTime;
					
				} while (time >= current);
			}

			// Forced to 0 because the last lerp is computed before the final increment and may not
			// reach 0.
			bannerSprite.alpha = 0.0f;
			SetupBanner(data);

			time = 0.5f;
			current = 0.0f;
			
			do
			{
				yield return 0;
				
				bannerSprite.alpha = Mathf.Lerp(0.0f, 1.0f, current / time);
				current += Time.deltaTime;
				
			} while (time >= current);
			
			// Likewise forced to full opacity after the 0.5 second fade-in.
			bannerSprite.alpha = 1.0f;
			
			doUpdateBanner_ = null;
		}
		
		/// バナー画像設定
		private void SetupBanner(euiPartyTopBanner.BannerData data)
		{
			// Falls back to StartSetupSprite when TrySetupSprite reports false.
			if (!TrySetupSprite (bannerSprite.transform, data.imagePath))
				StartSetupSprite (bannerSprite.transform, data.imagePath);
		}
		#endregion
		
		protected override void OnChangeActive(bool isActive)
		{
			uiUtil.SetActive(root, isActive);
		}
		
		protected override void OnDispose()
		{
			StopUpdateBanner();
		}
		
		#region Event
		private void OnTouchBanner(GameObject sender)
		{
			// Ignores taps before any banner index is set.
			if (currentIndex < 0) return;
			if (currentIndex >= dataCount) return;

			var bannerData = bannerDataList[currentIndex];
			if (bannerData == null) return;
			if (onTouchBanner != null)
				onTouchBanner(bannerData.id, bannerData.func);
		}
		
		private void OnBannerPress(GameObject sender)
		{
			// The banner's button receives the touch, so press and release are forwarded for flick
			// detection.
			pointingFlick.OnPress ();
		}
		
		private void OnBannerRelease(GameObject sender)
		{
			pointingFlick.OnRelease ();
		}
		#endregion
	}
	
	/// <summary>
	/// Draws the page dots as a label string and keeps its own page index, which the banner class
	/// moves together with BannerView's.
	/// </summary>
	public sealed class PageContentView : BaseUIView
	{
		// 表示できるページ数
		private const int MaxPageNum = 5;
		/// ページ総数です
		private int pageCount;
		public int nowPage { get; private set; }
		
		public PageContentView(euiLayoutBase layout, Transform uiRoot) : base(layout, uiRoot)
		{
			SetCount(1);
		}
		
		protected override string RootPath {
			get {
				return "Offset/Dot_Label";
			}
		}
		
		public void SetCount(int pageCount)
		{
			// Counts below 1 are raised to 1, which hides the dots.
			pageCount = pageCount < 1 ? 1 : pageCount;
			
			this.pageCount = pageCount;
			nowPage = 0;
			
			UpdatePageContent();
		}
		
		public void Next()
		{
			++nowPage;
			if (nowPage >= pageCount)
				nowPage = 0;

			UpdatePageContent();
		}
		
		public void Prev()
		{
			--nowPage;
			if (nowPage < 0)
				nowPage = pageCount - 1;
				
			UpdatePageContent();
		}

		/// ページ表示更新
		void UpdatePageContent()
		{
			// The label shows only when the view is active and there is more than one page.
			var disp = active && pageCount > 1;
			if (disp)
			{
				// The capacity is only a starting size; more pages still append.
				var builder = new System.Text.StringBuilder(MaxPageNum + 1);
				for (int i = 0; i < pageCount; ++i)
				{
					// For example, three pages with page 1 current give "101".
					if (i == nowPage)
						builder.Append("0");
					else
						builder.Append("1");
				}
				uiUtil.SetLabelText(root, builder.ToString());
			}
			
			uiUtil.SetActive(root, disp);
		}
		
		protected override void OnChangeActive(bool isActive)
		{
			// Refreshes because the label's visibility depends on active.
			UpdatePageContent();
		}
		
		protected override void OnDispose()
		{
		}
	}
}
