/*
 * Drives one item dropped on the map from its appearance to pickup. Initialize starts
 * CoroutineUpdate, which copies the icon material, attaches a glow effect to the unit's LOD
 * objects and then runs a per-frame state machine on m_eFind. In that machine, NONE plays the
 * spawn toss, ALIVE waits for a touch or auto-pickup, and DIE spawns the scatter effect, adds most
 * item categories to the user, removes the map entry and hides the object. touchReaction and
 * Callback_Spawn feed that loop through m_touch and m_waitDelete. The coroutine ends by freeing
 * the copied material and unloading the sprite before calling Dead().
 */
using UnityEngine;
using System.Collections;

public class objUnit_ITM : objUnitExtension
{
	/// <summary>
	/// Public static tunables shared by every item: GRAVITY is the downward acceleration and
	/// INIT_SPEED the upward speed of the spawn toss.
	/// </summary>
	public static float GRAVITY = 300;
	public static float INIT_SPEED = 100;
	public static int RANDOM_WAIT_MAX = 10;
	public static float BOUND_GRAVITY_FACTOR = 0.01f;
	public static float BOUND_INIT_POWER = 1;

	/// <summary>
	/// Local state of the pickup machine, separate from m_map.eFind, which only has to stay
	/// non-NONE for the loop to keep running.
	/// </summary>
	public eMAP_FIND m_eFind;

	public override void Initialize (objUnit p_unit, objKind p_kind, objMap p_map)
	{
		base.Initialize (p_unit, p_kind, p_map);
		StartCoroutine (CoroutineUpdate ());
	}

	/// <summary>
	/// Set by touchReaction and read in the ALIVE state.
	/// </summary>
	private bool m_touch = false;

	/// <summary>
	/// True while a scatter effect's Callback_Spawn is pending; DIE waits on it before deleting.
	/// </summary>
	private bool m_waitDelete = false;
	
	/// <summary>
	/// Per-item copy of the loaded icon material, owned here and destroyed when the coroutine ends.
	/// </summary>
	private Material iconMat;

	/// <summary>
	/// Returns false until CoroutineUpdate has set iconMat. After that it assigns the material to
	/// every renderer under disp0/item_icon, inactive ones included, and forces the unit's
	/// animation events to refresh.
	/// </summary>
	public override bool PreCache ()
	{
		if (iconMat != null) {
			var icon = transform.FindChild ("disp0/item_icon");
			var renderers = icon.GetComponentsInChildren<Renderer> (true);
			foreach (var i in renderers) {
				i.material = iconMat;
			}


			var obj = objMng.instance.GetUnit (m_map.id);
			if (obj != null) {
				obj.ForceUpdateAnimEvent ();
			}

			return true;
		} else {
			return false;
		}
	}

	public override void touchReaction ()
	{
		m_touch = true;
	}

	public IEnumerator CoroutineUpdate ()
	{
		// Fetched once for the effect setup; DIE fetches the unit again.
		var unit = objMng.instance.GetUnit (m_map.id);

		var itemCategoryGSub = dbItem.instance.GetItemCategorySub (m_map.param_str1);
		var returnMat = new ReturnValue<Material> ();

		// The loader writes into returnMat, so output is read only after that coroutine finishes.
		yield return StartCoroutine (uiUtil.LoadSpriteMaterial (returnMat, m_map.param_str1, 10, EarthUIWidget.eRenderType.Add));
		iconMat = returnMat.output;

		// アイコン画像自体もアドバンス画像なので
		iconMat = (Material)Instantiate (iconMat);
		// The copy lets the render queue change without touching the shared material; its queue
		// starts at the shader's own.
		iconMat.renderQueue = iconMat.shader.renderQueue;


		// キラキラエフェクトの作成

		ExternalRequest effectFile = null;
		string filename = "ef_item_glow";
		var filepath = "object_system/effect/" + filename + ".unity3d";
		effectFile = ExternalMng.instance.LoadAsset (filepath, filename, typeof(GameObject), 10);
		
		if (effectFile != null) {
			while (effectFile.IsLoaded () == false) {
				yield return null;
			}

			bool created = false;
			// Polls each frame until the unit has at least one non-null LOD object; every non-null
			// one gets its own effect instance.
			while (!created) {
				var goArr=unit.GetLodObjArr();
				if(goArr!=null){
					int maxCount = goArr.Length;
					for(int count=0;count<maxCount;++count){
						var parentObj = goArr[count];
						if (parentObj != null) {
							var ctrl = ParticleController.Create ((GameObject)effectFile.asset, parentObj.transform, 0f, ParticleController.Type.Normal);
							ctrl.Play (2500);
							created = true;

							//----------
							// ・昇竜エフェクトは上のキラキラエフェクトの中にくっついてくる
							// ・キラキラエフェクトのマテリアルを使うと消える
							// ・ので、個別指定
							var particle = ctrl.transform.FindChild(filename+"/hikari_jyuji");
							if(particle!=null){
								var ps = particle.GetComponent<ParticleSystem>();
								if(ps!=null){
									// A higher queue than the icon's makes this sub-particle
									// render after it.
									ps.renderer.material.renderQueue = iconMat.renderQueue+10;
								}
							}
						}
					}
				}

				if (!created) {
					yield return 0;
				}
			}

			// The bundle is released once the effect objects exist.
			ExternalMng.instance.ReleaseAssetBundle (effectFile);
		}

		// Billboard
		gameObject.AddComponent<BillboardParts> ();

		var isDelete = false;
		
		// getWaitTime starts at 0 and no branch below raises it, so the first ALIVE frame already
		// sets isAutoGet; MEDAL and RANDOM set that flag here directly.
		float getWaitTime = 0.0f;
		var isAutoGet = false;
		// mapdata
		switch (itemCategoryGSub)
		{
		case eITEMCATEGORY_SUB.ITEM_MEDAL:
		case eITEMCATEGORY_SUB.ITEM_RANDOM:
			isAutoGet = true;
			break;
		case eITEMCATEGORY_SUB.ITEM_SPECIAL:
			break;
		case eITEMCATEGORY_SUB.ITEM_MATERIAL:
			getWaitTime = 0.0f;
			break;
		}


		// Each pass handles one state and then yields a frame; the loop also ends when the unit is
		// disabled or m_map.eFind becomes NONE.
		while (isEnable() && m_map.eFind!=eMAP_FIND.NONE){

			switch(m_eFind){

			case eMAP_FIND.NONE:

				Transform disp0 = null;
				// Waits until the icon child exists, yielding at least one frame.
				while (disp0 == null) {
					disp0 = transform.FindChild("disp0/item_icon");

					yield return null;
				}
				disp0.localEulerAngles = Vector3.zero;


				// 出現待ち
				int idx = m_map.param_i2;

				// param_i2 is a spawn delay counted in frames; for example, 3 waits three frames.
				while(idx > 0){
					idx--;
					yield return null;
				}

				SoundMng.instance.PlaySE("seSPAWN_ITEM");

				// 出現
				m_map.readygo = true;
				
				// 出現後、初の描画までの待ち
				for (var i = 0; i < 5; ++i){
					yield return null;
				}
				
				Vector3 spd;
				spd = Vector3.zero;
				float g=GRAVITY;
				float initSpdZ = INIT_SPEED;
				
				// Horizontal landing offset in polar form: param_f2 is the distance and param_f1
				// the angle in radians, so 10 at angle 0 lands 10 units along x.
				spd.x = m_map.param_f2 * Mathf.Cos(m_map.param_f1);
				spd.y = m_map.param_f2 * Mathf.Sin(m_map.param_f1);
				spd.z = 0;
				
				NRaycastHit nhit;
				// spd.z is reused as the landing height, taken as the terrain point's distance
				// from the planet centre minus the planet radius; if the raycast misses, it stays
				// 0.
				if(AppTerrainUtil.RaycastTerrain( m_map.posInitial.x + spd.x, m_map.posInitial.y + spd.y, out nhit)) {
					spd.z = nhit.point.magnitude - Scene.instance.m_planetEntity.radius + 1.0f;	// 1.0f だけ地面から浮かせることがキモ
				}
				
				// 初期Z軸速度から地表に接するまでにかかる秒数を計算
				// ( 初期速度 - 地面との高さ ) = 1/2 * 重力 * 時間²
				// 2(重力 * 時間) = ( 初期速度 - 地面との高さ )²
				// 2(重力 * 時間) = 地面への到達速度² - 初期速度²
				// 重力 * 時間 = 1/2 * ( 地面への到達速度² - 初期速度² )
				// 時間 = 1/重力 * 1/2 * ( 地面への到達速度² - 初期速度² )
				float rt = 0;
				// Solves posInitial.z + v0·t − g·t²/2 = landing height for the later root, t = (v0
				// + sqrt(v0² + 2g(z0 − zland))) / g. With the defaults and equal heights, vfz =
				// 100 and rt = 200/300 ≈ 0.67 s.
				float vfz = initSpdZ * initSpdZ + 2 * ( g * (m_map.posInitial.z-spd.z) );
				// A landing too high to reach clamps the root to 0, so rt becomes the apex time
				// v0/g ≈ 0.33 s.
				if(vfz < 0) vfz = 0;
				else vfz = Mathf.Sqrt (vfz);
				rt = ( initSpdZ + vfz ) / g;
				
				float y=0;
				float v0=initSpdZ;
				float t=0;
				float my=0;
				
				// x and y move linearly over rt, while z adds each frame's change in the ballistic
				// height y, so z builds on the current pos.z.
				while(t < rt){
					// 経過時間
					t += Time.deltaTime;
					// The clamp makes the last frame land exactly at rt.
					t = Mathf.Min(t, rt);
					float tempTime = t / rt;
					
					// 位置
					my = y;
					y = (v0*t) - (g*t*t/2);
					
					m_map.update = true;
					m_map.pos.x = m_map.posInitial.x + (spd.x * tempTime);
					m_map.pos.y = m_map.posInitial.y + (spd.y * tempTime);
					m_map.pos.z = m_map.pos.z + (y-my);
					
					// A BaseMng scene cuts the toss short.
					if(nguiMng.instance.GetScene<BaseMng>() != null) break;
					yield return null;
				}
				
				my = BOUND_INIT_POWER;
				for (int count=-1; count >= 0; ) {
					my -= g * BOUND_GRAVITY_FACTOR * Time.deltaTime;
					
					// 位置
					m_map.pos.z = m_map.pos.z + my;
					
					if(spd.z >= m_map.pos.z){
						m_map.pos.z = spd.z;
						my = -my * 0.5f;
						--count;
					}
					
					if(nguiMng.instance.GetScene<BaseMng>() != null) break;
					yield return null;
				}
				
				m_map.update = true;
				
				m_eFind = eMAP_FIND.ALIVE;
				
				break;

			case eMAP_FIND.ALIVE:
				getWaitTime -= Time.deltaTime;

				// A BaseMng scene also forces auto-pickup.
				if( getWaitTime <= 0.0f || nguiMng.instance.GetScene<BaseMng>() != null )
				{
					isAutoGet = true;
				}

				if( m_touch || isAutoGet)
				{
					m_eFind = eMAP_FIND.DIE;
				}

				break;
			case eMAP_FIND.DIE:

				m_map.absolute = true;
				bool addItemToUser = true;
				
				// Re-fetched so the effect starts from the unit's current position.
				unit = objMng.instance.GetUnit(m_map.id);
				var scatterEffect = nguiMng.instance.GetScene<euiScatterEffect>();

				var topMenu = nguiMng.instance.GetScene<euiTopMenu>();

				switch (itemCategoryGSub){
				// SPECIAL and MEDAL only spawn the scatter effect, and RANDOM does the same with
				// the RANK type; none of these paths sets m_waitDelete, adds the item or plays the
				// get sound.
				case eITEMCATEGORY_SUB.ITEM_SPECIAL:
				case eITEMCATEGORY_SUB.ITEM_MEDAL:
					if( scatterEffect != null ){
						var desc = euiScatterEffect.GenerateDesc.Item.Generate(
							euiScatterEffect.GetItemType(m_map.param_str1),
							unit.transform.position,
							null,
							m_map.param_str1,
							m_map.param_i1,
							Callback_Spawn,
							null,
							null,
							null,
							null
							);
						
						scatterEffect.CreateFrom3D( desc );
					}				
					
					break;

				case eITEMCATEGORY_SUB.ITEM_RANDOM:
					if( scatterEffect != null ){
						var desc = euiScatterEffect.GenerateDesc.Item.Generate(
							 euiScatterEffect.eTYPE.RANK,
							unit.transform.position,
							null,
							m_map.param_str1, // param_i1では駄目で、param_str1から出さなきゃいけない。
							m_map.param_i1,
							Callback_Spawn,
							null,
							null,
							null,
							null
							);
						
						scatterEffect.CreateFrom3D( desc );
					}
					break;
				default:

					// The effect plays only when the top menu is initialised, and DIE then waits
					// for Callback_Spawn; the inventory step below runs either way.
					if(topMenu !=null && topMenu.isInit ==true){

						m_waitDelete = true;
						
						switch (itemCategoryGSub) {
							
							
						default:
							if( scatterEffect != null ){
								var desc = euiScatterEffect.GenerateDesc.Item.Generate(
									euiScatterEffect.GetItemType(m_map.param_str1),
									unit.transform.position,
									null,
									m_map.param_str1,
									m_map.param_i1,
									Callback_Spawn,
									null,
									null,
									euiScatterEffect.GenerateDesc.Item.Callback_EMPTY,
									null
									);
								
								scatterEffect.CreateFrom3D( desc );
							}			
							break;
							
						case eITEMCATEGORY_SUB.ITEM_QUEST_MARK:
							if( scatterEffect != null ){
								var desc = euiScatterEffect.GenerateDesc.Item.Generate(
									euiScatterEffect.eTYPE.QUEST,
									unit.transform.position,
									null,
									m_map.param_str1, // param_i1では駄目で、param_str1から出さなきゃいけない。
									m_map.param_i1,
									Callback_Spawn,
									null,
									null,
									euiScatterEffect.GenerateDesc.Item.Callback_EMPTY,
									null
									);
								
								scatterEffect.CreateFrom3D( desc );
							}
							break;
						}
					} 
					
					if (addItemToUser) {
						switch (itemCategoryGSub) {
						// Quest marks are not added to the inventory but still play the get sound.
						case eITEMCATEGORY_SUB.ITEM_QUEST_MARK:
							break;
							
						default:
							dbUser.instance.AddItem(m_map.param_str1, m_map.param_i1);
							break;
						}
						SoundMng.instance.PlayItemGetSound(m_map.param_str1);
					}
					
					break;
				}

				// 1つの魔法陣の中から出たアイテムだった場合、そいつらはitemがすべて取得されるまで、床からもっと上の位置から開始する
				// 情報は、出現元であるtouchParentトコに記録されてた
				if( m_map.touchParent != null ){
					// かの魔法陣を取得
					objMap parentArea = dbObjMap.instance.Get( m_map.touchParent );
					if( parentArea != null ){
						// かの魔法陣から自分の存在を削除する
						parentArea.touchChilds.Remove( m_map.id );
					}
				}
				
				// コールバックでAPIの結果受信を待つ
				while(m_waitDelete){
					yield return new WaitForEndOfFrame();
				}
				
				yield return new WaitForEndOfFrame();
				m_map.absolute = false;
				m_map.isAlive = false;
				m_map.generateTime = 0;
				
				// Clearing m_map.eFind also fails the loop condition, though isDelete breaks out
				// first.
				m_map.eFind = eMAP_FIND.NONE;
				m_eFind = eMAP_FIND.NONE;

				// Mapのデータ削除
				dbObjMap.instance.Del(m_map.id);
				
				// 描画をOFF
				{
					// Hides every renderer, inactive children included, instead of destroying the
					// GameObject here.
					var cs = gameObject.GetComponentsInChildren<Renderer>(true);
					foreach (var c in cs) {
						if(c != null){
							c.enabled = false;
						}
					}
				}

				{
					var cs = gameObject.GetComponentsInChildren<objAnimEvent>(true);
					foreach (var c in cs) {
						if(c != null){
							c.enabled = false;
						}
					}
				}

				isDelete = true;

				break;
			}
			
			if(isDelete){
				break;
			}

			yield return null;
		}

		// Reached after DIE or when the loop condition fails; the copied material is freed and the
		// sprite for param_str1 is unloaded.
		Object.Destroy (iconMat);
		iconMat = null;

		nguiSpriteMng.instance.Unload (m_map.param_str1);

		Dead ();
	}

	/// <summary>
	/// Completion callback given to each scatter effect; it releases the DIE wait.
	/// </summary>
	private void Callback_Spawn (euiScatterEffect.Desc desc)
	{
		m_waitDelete = false;
	}

	/// <summary>
	/// Returns true once isEnable() reports false.
	/// </summary>
	public override bool IsPin ()
	{
		if (isEnable() == false) {
			return true;
		}
		
		return false;
	}

}
