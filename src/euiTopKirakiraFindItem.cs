/*
 * Shows a found item: SceneMain loads an info panel and one or two effect prefabs, instantiates
 * them hidden, and sets isInit. SetVisible starts DoDisp or DoDispOff through one shared
 * CoroutineRunner. DoDisp waits for isInit, then runs DoStartFindItemFlow, which plays the open
 * animations and waits for the "open" animation event (OnAnimEvent clears waitAnimEvent). It then
 * waits for the OK tap (OnTapOk clears waitTap), closes, may play a scatter effect and wait for
 * it, and ends the scene. FinalizeScene calls the close callback, fades, and releases the runner,
 * sprite and loaded objects.
 */
using System.Collections;
using UnityEngine;
using Earth.BattleUI.ResultInternal;
using Earth.KirakiraUI;
using Earth.Util.Extentions;


/// <summary>
/// キラキラUIを表示するシーン.
/// </summary>
public class euiTopKirakiraFindItem : euiScene
{
	//======================================================================
	// const variables.
	//======================================================================
	/// <summary>エフェクト用のレンダーキューオフセット.</summary>
	private const int EffectRenderQueueOffset = 100;
	
	
	//======================================================================
	// objects ref.
	//======================================================================
	private nguiObject kirakiraFindEffect;  // curr.    KiraKira_Found_Info1.
	private nguiObject kirakiraRareEffect;  // curr.    ef_Alchemy_Success_N
	private nguiObject infoUI;              // nextGen. Kirakira_Info_UI
	
	private Earth.SpriteUtil.SpriteUseHelper currencyIconSprite;

	//======================================================================
	// objects ref instance.
	//======================================================================
	private Transform infoUIRootTrans;      // next gen.
	private Transform findEffectTrans;      // curr.
	private Transform rareEffectTrans;      // curr.
	
	//======================================================================
	// member variables.
	//======================================================================
	/// <summary>タップ待ちフラグ.</summary>
	private bool waitTap;
	
	/// <summary>アニメーションイベント待ちフラグ.</summary>
	private bool waitAnimEvent;

	/// <summary>パラメータ.</summary>
	public FindItem.Property property = default(FindItem.Property);
	
	
	//======================================================================
	// coroutine.
	//======================================================================
	/// <summary>汎用メインコルーチン.</summary>
	private Earth.Util.CoroutineRunner coroutineRunner = new Earth.Util.CoroutineRunner();


	/// <summary>
	/// シーンのメインメソッド.
	/// 『中』の初期化処理、中の状態に関わらず値を更新する物はここに。
	/// 『下』の初期化処理、『中』の初期化処理を待ち、『下』の初期化が終了したら実行される.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		// A repeated run returns at once, so nothing is loaded or instantiated twice.
		if (this.isInit)
			yield break;

		if (!this.property.IsValid)
		{
			// 不正なパラメータは初期化出来ない.
			EndScene();
			yield break;
		}
		
		m_transform.localScale = Vector3.one * uiUtil.screenScale;
		// The fade uses the scene's render queue minus one, the same value FindItem.FadeOut
		// computes from the scene type.
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, this.renderQueue - 1, 0.5f,  0.375f);
		
		this.infoUI = LoadObject("Kirakira_Info_UI");
		// The rare flag picks the Info2 effect and also loads the extra rare effect; a non-rare
		// item leaves kirakiraRareEffect null.
		this.kirakiraFindEffect = LoadObject(this.property.IsRare ? "KiraKira_Found_Info2" : "KiraKira_Found_Info1");
		if (this.property.IsRare)
			this.kirakiraRareEffect = LoadObject("ef_Alchemy_Success_N");

		if (!this.infoUI.isLoaded)
			yield return WaitLoadObject(this.infoUI);
		if (!this.kirakiraFindEffect.isLoaded)
			yield return WaitLoadObject(this.kirakiraFindEffect);
		if (this.kirakiraRareEffect != null && !this.kirakiraRareEffect.isLoaded)
			yield return WaitLoadObject(this.kirakiraRareEffect);

		// Effects that fail to load are dropped and the scene goes on without them. Only a failed
		// info panel ends the scene.
		if (this.kirakiraFindEffect.isError)
			this.UnloadObject(ref this.kirakiraFindEffect);
		if (this.kirakiraRareEffect != null && this.kirakiraRareEffect.isError)
			this.UnloadObject(ref this.kirakiraRareEffect);
		
		if (this.infoUI.isError)
		{
			EndScene();
			yield break;
		}

		this.infoUIRootTrans = this.infoUI.Instantiate(m_transform).transform;
		if (this.property.IsCurrency)
		{
			var isGem = this.property.IsGem;
		
			uiUtil.SetLabelMsg(this.infoUIRootTrans, "Offset/Info_Obj/ItemName_Label", this.property.ItemId);
			uiUtil.SetLabelCurrencyNum(this.infoUIRootTrans, "Offset/Info_Obj/Have_Info/Num_Label", this.property.Num);
			// The unit key ends in 2 for a gem and 1 otherwise, e.g. "SYS_Tool_UNIT_2".
			uiUtil.SetLabelMsg(this.infoUIRootTrans, "Offset/Info_Obj/Have_Info/Unit_Label", string.Format("SYS_Tool_UNIT_{0}", isGem ? 2 : 1));
			this.currencyIconSprite = new Earth.SpriteUtil.SpriteUseHelper(this.infoUIRootTrans, "Offset/Info_Obj/Icon", this.property.ItemId, this.loadPriority);
			if (isGem)
				uiUtil.SetSpriteSize(this.infoUIRootTrans, "Offset/Info_Obj/Icon", 94, 94);
		}
		else
		{
			// Non-currency items hide the currency block; their details come from the DetailUI
			// opened in DoStartFindItemFlow.
			uiUtil.SetActive(this.infoUIRootTrans, "Offset/Info_Obj", false);
		}

		uiUtil.InitAnim(this.infoUIRootTrans, null, new string[] { "open", "idle", "close", "idle_out" });
		// This callback is what ends the waitAnimEvent loop in DoStartFindItemFlow.
		uiUtil.RegisterAnimCallBack(this.infoUIRootTrans, this.OnAnimEvent);
		euiButton.AddTouchEventOnce(this.infoUIRootTrans, "Offset/Btn_Ok", this.OnTapOk);
		
		// Everything stays hidden until the display flow plays the open animations.
		uiUtil.SetActive(this.infoUIRootTrans, false);

		if (this.kirakiraFindEffect != null)
		{
			this.findEffectTrans = this.kirakiraFindEffect.Instantiate(m_transform).transform;
			uiUtil.InitAnim(this.findEffectTrans, null, new string[] { "open", "idle", "close", "idle_out" });
			uiUtil.SetActive(this.findEffectTrans, false);
		}

		if (this.kirakiraRareEffect != null)
		{
			this.rareEffectTrans = this.kirakiraRareEffect.Instantiate(m_transform).transform;
			// The rare effect's queue is raised by 100 over the scene, e.g. a scene queue of 3000
			// gives 3100.
			EffectUtil.SetRenderQueue(this.rareEffectTrans, this.renderQueue + EffectRenderQueueOffset);
			uiUtil.SetActive(this.rareEffectTrans, false);
		}

		// Setting isInit last is what releases the wait loop in DoDisp.
		this.isInit = true;
	}
	
	protected override void FinalizeScene()
	{
		// The owner's callback runs first, before the fade and the unloading.
		if (this.property.onCloseUIAction != null)
			this.property.onCloseUIAction();
		
		// Same render queue as the SceneMain fade, but with 0 in place of 0.5f.
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, this.renderQueue - 1, 0,  0.375f);
		
		coroutineRunner.DoFinalize();
		coroutineRunner = null;
		
		if (this.currencyIconSprite != null)
		{
			this.currencyIconSprite.Dispose();
			this.currencyIconSprite = null;
		}
		
		this.UnloadObject(ref this.kirakiraFindEffect);
		this.UnloadObject(ref this.kirakiraRareEffect);
		this.UnloadObject(ref this.infoUI);
	}


	protected override void SetVisible(bool visible)
	{
		// Repeated calls with the same visibility are ignored, so the display coroutines are not
		// started twice.
		if (m_visible == visible) return;
		
		m_visible = visible;
		
		if (visible)
			coroutineRunner.DoExec(this.DoDisp());
		else
			coroutineRunner.DoExec(this.DoDispOff());
	}

	private IEnumerator DoDisp()
	{
		// 初期化完了を待つ.
		while (!this.isInit)
			yield return 0;
		
		coroutineRunner.DoExec(this.DoStartFindItemFlow());
	}
	
	private IEnumerator DoDispOff()
	{
		// 初期化途中終了
		if (!isInit)
		{
			// Hiding before initialization finishes ends the scene instead of playing a close
			// animation.
			EndScene();
			yield break;
		}
		
		uiUtil.PlayAnim(this.findEffectTrans, "close");
	}
	
	private IEnumerator DoStartFindItemFlow()
	{
		// The flag is set before the open animations start, so an "open" event raised during them
		// is not missed.
		this.waitAnimEvent = true;
	
		// The collider stays off so the OK button cannot be tapped until the open event arrives.
		uiUtil.SetColliderEnabled(this.infoUIRootTrans, false);
		uiUtil.PlayAnim(this.infoUIRootTrans, "open");
		uiUtil.PlayAnim(this.findEffectTrans, "open");
		EffectUtil.Play(this.rareEffectTrans);

		euiLayoutBase detailUI = null;
		// A DetailUI is opened only for non-currency items, and it is closed once the tap arrives.
		if (!this.property.IsCurrency)
			detailUI = Earth.DetailUI.Open(new Earth.DetailUI.Property(this.property.Info));
		
		while (this.waitAnimEvent)
			yield return 0;

		uiUtil.SetColliderEnabled(this.infoUIRootTrans, true);
		
		this.waitTap = true;
		while (this.waitTap)
			yield return 0;
		
		uiUtil.SetColliderEnabled(this.infoUIRootTrans, false);
		if (detailUI != null)
			detailUI.DispOff();
		
		uiUtil.PlayAnim(this.infoUIRootTrans, "close");
		
		// When scatterOnMap is false, the item is scattered here from the UI at the origin, and
		// the scene waits for that to finish.
		if (!this.property.scatterOnMap)
		{
			var item = new ScatterItem.Builder(Vector3.zero)
				.info(this.property.Info)
				.Build();
			
			var scatterUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiScatterEffect>();
			var desc = euiScatterEffect.GenerateDesc.Item.Generate(
				item.itemType, item.from, null, // コレクションポイント演出用は常に無し.
				item.itemId, item.itemNum, null, null, null, null, null);
			desc.behaviourType = BulletGenerator.BehaviourType.ItemHispeed;
			scatterUI.CreateFromUI(desc);
			
			// The scene first waits until no scatter effect is playing, then until the item-get
			// animation is over.
			while (scatterUI.playingCount != 0)
				yield return 0;
			
			//演出が終わってからアイテムが表示されるように、ここで待つ
			while (Earth.ScatterEffectItem.IsPlayAnimGet())
				yield return 0;
		}
		
		// The scene ends only after the close, and any scatter, has been started or finished.
		EndScene();
	}
	
	
	
	/// <summary>タップイベント.</summary>
	private void OnTapOk(GameObject sender)
	{
		// Registered through AddTouchEventOnce in SceneMain; clearing the flag releases the tap
		// wait.
		this.waitTap = false;
	}
	
	/// <summary>アニメーションイベント.</summary>
	private void OnAnimEvent(GameObject sender, string tag)
	{
		// Only the "open" tag matters, and other animation events are ignored.
		if (tag == "open")
			this.waitAnimEvent = false;
	}
}
