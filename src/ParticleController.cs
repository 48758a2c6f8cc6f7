/*
 * Wraps a particle prefab in a root object and drives its lifetime. Create builds a "-ROOT"
 * GameObject under the given parent, adds this component and runs Initialize, which records the
 * template, decides whether it is one-shot and deactivates it. Play instantiates a copy under the
 * root on first use and snapshots its particle systems into ParticleSystemEx entries. Stop cuts
 * emission so live particles fade out, Pause freezes them, and ForceStop destroys the copies. Each
 * LateUpdate applies size changes to the systems, live particles and transform, then checks
 * liveness to switch between Afterglow and Stop and, for the Auto destroy type, destroys the whole
 * root.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


//------------------------------------------------------------------------------
// ParticleController
//   パーティクル管理クラス
//   パフォーマンス重視
//------------------------------------------------------------------------------
public class ParticleController : MonoBehaviour {
    //--------------------------------------------------------------------------
    // 定義

    public enum Type{
        Normal = 0,
        WorldScaleY,
    };

    /// <summary>
    /// Initialize turns Default into Auto. None leaves the object in place after playback ends.
    /// </summary>
    public enum DestroyType{
        Default = 0,
        None,
        Auto,
    };

    /// <summary>
    /// Playing lasts only until the next LateUpdate, which changes it to Afterglow while anything
    /// is alive and to Stop otherwise. isPlay covers both Playing and Afterglow.
    /// </summary>
    public enum PlayState{
        Initialize = 0,
        Stop,
        Afterglow,
        Playing,
        Pause,
    }

    /// <summary>
    /// Per-system snapshot. It holds the authored loop flag so emission can restore it, the
    /// renderer materials for GetMaterials, and the last seen play time used to tell whether the
    /// system is still advancing.
    /// </summary>
    private struct ParticleSystemEx{
        public ParticleSystem ps;
        public Material[] cachedMaterials;
        public bool loop;
        public float time;
        public float elapsedTime;    // delay考慮

        public ParticleSystemEx(ParticleSystem ps){
            if(ps == null){
                this.ps = null;
                loop = false;
                cachedMaterials = null;
                time = 0.0f;
                elapsedTime = 0.0f;
                return;
            }

            this.ps = ps;
            loop = ps.loop;
            cachedMaterials = null;
            time = ps.time;
            elapsedTime = 0.0f;

            // Materials are cached only when the system has a renderer; otherwise cachedMaterials
            // stays null.
            Renderer r = ps.renderer;
            if(r != null){
                cachedMaterials = ps.renderer.sharedMaterials;
            }
        }

        /// <summary>
        /// Alive means the system reports alive and also one of these holds: it is paused, time is
        /// frozen, its time moved since the last snapshot, or its accumulated elapsed time is still
        /// below the start delay. A system waiting out its delay therefore still counts.
        /// </summary>
        public bool IsAlive(){
            // 再生中もしくはDelay中
            return (ps != null && ps.IsAlive() && (ps.isPaused || Time.timeScale == 0.0f || time != ps.time || elapsedTime < ps.startDelay));
        }

        /// <summary>
        /// Advances the snapshot. elapsedTime adds delta time scaled by playback speed so it can be
        /// compared with the start delay.
        /// </summary>
        public void UpdateTime(){
            if(ps != null){
                time = ps.time;
                elapsedTime += Time.deltaTime * ps.playbackSpeed;
            }
        }
    }


    //--------------------------------------------------------------------------
    // 変数

    Transform _transform;

    ParticleSystemEx[] ptclSystems;
    GameObject baseObject;
    List<GameObject> generatedList = new List<GameObject>();

    /// <summary>
    /// Shared buffer for ScaleParticle. GetParticles copies at most the buffer's length, so at most
    /// 1000 particles per system are rescaled.
    /// </summary>
    ParticleSystem.Particle[] particles = new ParticleSystem.Particle[1000];


    float _size = 1.0f;
    /// <summary>
    /// Public so it can be edited live. UpdateParam copies it into size every frame, and the size
    /// setter writes back here so the two stay equal.
    /// </summary>
    public float testSize = 1.0f;
    /// <summary>
    /// Size already applied. UpdateParam scales by size / prevSize, so changes are applied step by
    /// step.
    /// </summary>
    float prevSize = 1.0f;


    //--------------------------------------------------------------------------
    // プロパティ

    // 初期化されているかどうか
    public  bool isInitialized{ get; private set;}

    // 更新するかどうか
    public  bool isUpdate{ get; set;}

    // Zオフセット量
    public  float zOffset{ get; set;}

    // 配置するゲーム内の環境の更新方法
    public  Type updateType{ get; private set;}

    // パーティクルの破壊方法
    public  DestroyType destroyType{ get; private set;}

    // 再生中かどうか
    public  bool isPlay{ get{ return (state == PlayState.Playing || state == PlayState.Afterglow);}}

    // 再生状態
    public  PlayState state{ get; private set;}

    // パーティクルがワンショットかどうか
    public  bool isOneShot{ get; private set;}

    // ShurikenMagicを使ってるかどうか
    private bool useShurikenMagic{get; set;}

    // パーティクルのサイズ
    public  float size{
        get{return _size;}
        set{
            // Size is clamped to at least 0.001 so the ratio in UpdateParam never divides by zero.
            // Only a real change marks isUpdate.
            value = Mathf.Max(value, 0.001f);
            if(_size != value){
            testSize = _size = value;
            isUpdate = true;
        }}
    }

    // 作成
    public static ParticleController Create(GameObject obj, Transform parent, float zOffset, Type _updateType){
        return Create(obj, parent, zOffset, _updateType, DestroyType.Default, Vector3.zero, Quaternion.identity) ;
    }
    public static ParticleController Create(GameObject obj, Transform parent, float zOffset, Type _updateType, DestroyType _destroyType){
        return Create(obj, parent, zOffset, _updateType, _destroyType, Vector3.zero, Quaternion.identity) ;
    }
    public static ParticleController Create(GameObject obj, Transform parent, float zOffset, Type _updateType, DestroyType _destroyType, Vector3 localPos){
        return Create(obj, parent, zOffset, _updateType, _destroyType, localPos, Quaternion.identity) ;
    }
    /// <summary>
    /// Returns null when no template is given. The root takes the given local position and
    /// rotation; the particle copy is created later by Play.
    /// </summary>
    public static ParticleController Create(GameObject obj, Transform parent, float zOffset, Type _updateType, DestroyType _destroyType, Vector3 localPos, Quaternion localRot){
        if(obj != null){
            GameObject go = new GameObject(obj.name + "-ROOT");
            go.transform.parent = parent;
            go.transform.localPosition = localPos;
            go.transform.localRotation = localRot;
            ParticleController psCtrl = go.AddComponent<ParticleController>();
            psCtrl.Initialize(obj, zOffset, _updateType, _destroyType);
            return psCtrl;
        }
        return null;
    }

    //--------------------------------------------------------------------------
    public void Init(int objectLayer = -1)
    {
        // Negative values keep the current layer. Generate copies this object's layer onto the
        // whole copy, so set the layer before the first Play.
        if(objectLayer >= 0)
        {
            this.gameObject.layer = objectLayer;
        }
    }

    public void Awake(){
        // Caches the transform used by Play, Generate and UpdateParam.
        _transform = transform;
    }

    // 初期化
    void Initialize(GameObject obj, float zOfs, Type _updateType, DestroyType _destroyType){
        if(obj == null)return;

        _transform = transform;
        baseObject = obj;
        zOffset = zOfs;
        updateType = _updateType;
        destroyType = _destroyType;
        isInitialized = true;

        // パーティクル
        // まずShurikenMagicチェック
        useShurikenMagic = obj.GetComponentInChildren<SM_Base>() != null;

        if(destroyType == DestroyType.Default){
            destroyType = DestroyType.Auto;
        }

        // OneShotかどうか
        isOneShot = true;   // とりあえずここを通り過ぎるまではtrueにしておく
        // The template counts as one-shot unless some particle system found in it loops. The
        // search runs before the template is deactivated and skips inactive children.
        ParticleSystem[] psyss = obj.GetComponentsInChildren<ParticleSystem>();
        for(int i = 0, max = psyss.Length; i < max; i++){
            ParticleSystem psys = psyss[i];
            if(psys != null && psys.loop){
                isOneShot = false;
                break;
            }
        }

        // 元オブジェクトは非アクティブにしておく
        obj.SetActive(false);
    }

    // パーティクルキャッシュ
    public void CacheComponents(GameObject go)
    {
        // Includes inactive systems and replaces any earlier cache, so the cache holds the systems
        // of the copy passed in.
        ParticleSystem[] pss = go.GetComponentsInChildren<ParticleSystem>(true);
        ptclSystems = new ParticleSystemEx[pss.Length];
        for(int i = 0, max = pss.Length; i < max; i++){
            ParticleSystem ps = pss[i];
            ptclSystems[i] = new ParticleSystemEx(ps);
        }
    }
    
    //--------------------------------------------------------------------------
    public void MyDestroy(){
        // Cuts emission first, then releases assets and destroys the root along with everything
        // under it.
        Stop();
        
        if(this != null && this.gameObject != null){
            SystemUtil.ReleaseGameObjectAsset(this.gameObject, true);
            Destroy(this.gameObject);
        }
    }
    
    //--------------------------------------------------------------------------
    void OnDestroy(){
        MyDestroy();
    }

    // マテリアル取得
    public Material[] GetMaterials(){
        // Returns null when nothing has been generated yet or no systems were found.
        if(ptclSystems == null)return null;
        if(ptclSystems.Length <= 0)return null;

        List<Material> mats = new List<Material>();
        for(int i = 0, max = ptclSystems.Length; i < max; i++){
            ParticleSystemEx pse = ptclSystems[i];
            if(pse.cachedMaterials != null){
                mats.AddRange(pse.cachedMaterials);
            }
        }
        return mats.ToArray();
    }

    //--------------------------------------------------------------------------
	
    // 再生
    [ContextMenu("Play")]
    public void Play(int renderQueue = -1){
        // One-shot effects restart from scratch. ForceStop destroys the current copy and empties
        // generatedList, so the branch below generates a new one.
        if(isOneShot){
            // ワンショットのエフェクトなので、再度呼び出されたら再生中のは止めたい
            ForceStop();
        }

        // 生成されてなければはじめて
        if(generatedList.Count <= 0){
            // First generation resets the root scale and prevSize to 1 and requests an update. The
            // next UpdateParam then applies the whole current size as a ratio: size 2 gives ratio
            // 2.
            Generate(renderQueue);
            _transform.localScale = Vector3.one;
            prevSize = 1.0f;
            isUpdate = true;
        }
        // 再生
        else{
            // Turning emission back on also restores each system's authored loop flag; paused
            // systems then resume.
            SetParticleEmission(true);
            SetEnable(true);
            // 終了済みのシステムは再始動する
            if(state == PlayState.Stop && ptclSystems != null){
                for(int i = 0, max = ptclSystems.Length; i < max; i++){
                    ParticleSystem ps = ptclSystems[i].ps;
                    if(ps != null && !ps.isPlaying){
                        ps.Play(false);
                        ptclSystems[i] = new ParticleSystemEx(ps);
                    }
                }
            }
        }

        state = PlayState.Playing;
    }

    // 再生停止(パーティクルが止まるだけで、オブジェクトは残ってるので気をつけてね)
    [ContextMenu("Stop")]
    public void Stop(){

        // Emission is cut and looping turned off, but existing particles live on; LateUpdate
        // switches to Stop once nothing is alive.
        SetParticleEmission(false);
        state = PlayState.Afterglow;

    }
	
	// 即再生停止
    public void ForceStop(){
        // Destroys every generated copy and empties the list, so the next Play generates again.
        for(int i = 0, max = generatedList.Count; i < max; i++){
            SystemUtil.ReleaseGameObjectAsset(generatedList[i], true);
            Destroy(generatedList[i]);
        }
        generatedList.Clear();

        SetEnable(false);

        state = PlayState.Stop;
    }

    // 一時停止
    [ContextMenu("Pause")]
    public void Pause(){

        // Pauses the systems without clearing their particles; Play resumes them through
        // SetEnable(true).
        SetEnable(false);
        state = PlayState.Pause;

    }
    //--------------------------------------------------------------------------
	
	// 生成
    void Generate(int renderQueue){
        // The template was deactivated in Initialize, so the copy starts inactive. It is activated
        // only after its shaders, layer, parent and component cache are set up.
        GameObject generated = GameObject.Instantiate(baseObject);
        generated.name = baseObject.name;
        GraphicsUtil.ReplaceShaders(generated, renderQueue, zOffset);
        GraphicsUtil.SetLayerRecursive(generated, this.gameObject.layer);
        
        EarthUtil.SetGameObjectParent(generated.transform, _transform);
        
        CacheComponents(generated);
        generated.SetActive(true);

        // ShurikenMagicは再生風味な条件分けをしていないっぽい。。強制的に再生しないといけないみたい
        // PlayOnAwakeがないときは再生しないといけない
        if(ptclSystems != null && ptclSystems.Length > 0){
            // Only the first cached system is checked. If it does not play on awake it is started
            // here, and Play with default arguments also starts its child systems.
            ParticleSystem ps = ptclSystems[0].ps;
            if(!ps.playOnAwake){
                ps.Play();
            }
        }
        
        generatedList.Add(generated);
    }
    
    //--------------------------------------------------------------------------
	// emit許可を管理
	
    // SM含めたパーティクル状態の変更
    void SetEnable(bool isEnable){
        if(useShurikenMagic){
            // BroadcastMessage reaches this object and all its children, including the generated
            // copy.
            BroadcastMessage("SetSMEnable", isEnable);
        }
        SetParticleEnable(isEnable);
    }
	
    //--------------------------------------------------------------------------
	
    void LateUpdate(){
        // Controllers not set up through Create do nothing here.
        if(!isInitialized)return;

        // パラメーター更新
        UpdateParam();

        if(isPlay){

            // 生存チェック
            // lastTimeが現在のtimeよりも大きければ再生中、そうでなければ再生してない(だろう)と思われる
            bool isAlive = false;
            // With ShurikenMagic the effect counts as alive while any generated object still
            // exists.
            if(useShurikenMagic){
                for(int i = 0, max = generatedList.Count; i < max ; i++){
                    if(generatedList[i] != null){
                        isAlive = true;
                        break;
                    }
                }
            }else{
                bool isP = false;
                // The effect is alive if any system is. The loop stops at the first alive one, so
                // only that system's snapshot is advanced this frame.
                for(int i = 0, max = ptclSystems.Length; i < max; i++){
                    if(ptclSystems[i].IsAlive()){
                        ptclSystems[i].UpdateTime();
                        isP = true;
                        break;
                    }
                }
                isAlive = isP;
            }

            // 状態更新
            if(!isAlive){
                // 再生終了
                state = PlayState.Stop;
            }else{
                // 再生中
                state = PlayState.Afterglow;
            }

            // 再生終了
            switch(destroyType){
            // Auto destroys the root as soon as the liveness check sets the state to Stop; None
            // keeps it so Play can reuse it.
            case DestroyType.Auto:
                if(!isPlay){
                    MyDestroy();
                }
                break;
            }
        }
    }

    // パラメーター更新
    public void UpdateParam(){

        // TestSize設定
        size = testSize;

        if(_transform == null)return;

        // サイズ設定
        switch(updateType){
        case Type.Normal:break;
        // Size follows the root's world Y scale, so changing a parent's scale rescales the
        // particles.
        case Type.WorldScaleY:
            // スケールは親に影響を受けてないことはわかってるので、もろに
            size = _transform.lossyScale.y;
            break;
        }

        if(isUpdate){
            // Ratio of the new size to the applied one. Going from 1 to 1.5 scales by 1.5, and
            // going back to 1 scales by 1 / 1.5.
            float sizeRatio = size / prevSize;

            // パーティクル更新
            if(ptclSystems != null && ptclSystems.Length > 0){
                for(int i = 0, max = ptclSystems.Length; i < max; i++){
                    ParticleSystemEx pse = ptclSystems[i];
                    // A ratio of exactly 1 skips the per-system work.
                    if(pse.ps != null && sizeRatio != 1.0f){
                        ScaleParticleSystem(pse.ps, sizeRatio);
                        ScaleParticle(pse.ps, sizeRatio);
                    }
                }
            }

            // 親から影響を受けてるともろに
            if(updateType != Type.WorldScaleY && !float.IsInfinity(sizeRatio)){
                // For Normal the root itself is rescaled as well; WorldScaleY skips this because
                // the scale is its input. Infinite ratios are ignored.
                _transform.localScale *= sizeRatio;
            }

            switch(updateType){
            case Type.Normal:
                prevSize = size;
                break;
            case Type.WorldScaleY:
                // For WorldScaleY, prevSize comes from the current world scale, clamped the same
                // way as size.
                prevSize = Mathf.Max(_transform.lossyScale.y, 0.001f);
                break;
            }

            isUpdate = false;
        }
    }
        

    //--------------------------------------------------------------------------
	
	// パーティクル内パーティクルの更新
    void ScaleParticle(ParticleSystem ptcl, float factor){
        int count = 0;
        // 一度パーティクルが出てると、止まっててもその時点でのパーティクル数を返す
        count = ptcl.GetParticles(particles);

        // World-space particles are scaled about the system's world position, so they move toward
        // or away from it.
        Vector3 center = ptcl.transform.position;
        if(ptcl.simulationSpace == ParticleSystemSimulationSpace.World){
            // 一度出たパーティクルを動かしてるっぽい
            for(int i = 0; i < count; i++){
                particles[i].size *= factor;
                particles[i].velocity *= factor;

                particles[i].position = center + (particles[i].position - center) * factor;
            }
        }else if(ptcl.simulationSpace == ParticleSystemSimulationSpace.Local){
            // 局所座標的には考慮されてないみたいなので、修正を加える
            for(int i = 0; i < count; i++){
                particles[i].size *= factor;
                particles[i].velocity *= factor;

                // Local-space positions are relative to the system, so scaling them directly
                // scales about its origin.
                particles[i].position *= factor;
            }
        }

        ptcl.SetParticles(particles, count);
    }

    //--------------------------------------------------------------------------

    // 有効化・無効化
    void SetParticleEnable(bool isEnable){
        if(ptclSystems != null){
            int max = ptclSystems.Length;

            // Enabling resumes only paused systems. Disabling pauses each system without its
            // children, since every child system is in the array too.
            if(isEnable){
                for(int i = 0; i < max; i++) {
                    ParticleSystemEx pse = ptclSystems[i];
                    if(pse.ps != null && pse.ps.isPaused){
                        pse.ps.Play();
                    }
                }
            }else{
                for(int i = 0; i < max; i++) {
                    ParticleSystemEx pse = ptclSystems[i];
                    if(pse.ps != null){
                        pse.ps.Pause(false);
                    }
                }
            }
        }
    }
	
    // パーティクルの出現許可(emitterのenable)
    void SetParticleEmission(bool isEnable){
        if(ptclSystems != null){
            int max = ptclSystems.Length;

            for(int i = 0; i < max; i++) {
                ParticleSystemEx pse = ptclSystems[i];
                if(pse.ps != null){
                    pse.ps.enableEmission = isEnable;
					// Turning emission off also turns loop off so looping systems finish their
					// cycle; turning it on restores the loop flag from the snapshot.
					if( isEnable )
					{
						pse.ps.loop = pse.loop;
					}
					else
					{
						pse.ps.loop = false;
					}
                }
            }
        }
    }

    //--------------------------------------------------------------------------

    // パーティクル情報スケール
    public static void ScaleParticleSystem(ParticleSystem ptcl, float factor){
        // Scales new-particle size, speed and gravity by the factor. Ratios compound across calls:
        // 2 followed by 0.5 returns to the original values.
        ptcl.startSize *= factor;
        ptcl.startSpeed *= factor;
        ptcl.gravityModifier *= factor;
    }
}
