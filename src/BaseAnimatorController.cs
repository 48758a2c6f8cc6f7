/*
 * Creates the workshop's rabbit characters in numbered slots and drives their Animators from a
 * state that callers request through set_state or StartState together with a one-shot flag. Setup
 * must run first, because it fills the animator and behold lists that every per-frame pass walks.
 * Each Update consumes the request flags, maps the requested state onto focus, work, comp and
 * growth flags, and pushes those flags into the Animators and koubouFocus. After that, animation
 * speed and hand props are adjusted every frame. WorkAnimCoroutine runs a timed work cycle by
 * writing set_state and isPlayAnim itself, so it feeds back through the same Update path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class BaseAnimatorController : MonoBehaviour
{
    //うさぎ作成時に使用
    public Object usagi;
    public Object usagiHaveWeapon;

    /// <summary>
    /// Each entry produces one rabbit, and the entry's 1-based position picks the slot name and is
    /// compared against level.
    /// </summary>
    public UsagiAttachData[] usagiData;

    //ウサギ作成で変更を考慮して必要
    BasePlant m_basePlant = null;
    /// <summary>
    /// Filled by Setup in the same order as m_behold. Rabbits disabled by the level check stay in
    /// the list, and most loops skip them by testing animator.enabled.
    /// </summary>
    List<UnityEngine.Animator> m_anim_tbl = new List<UnityEngine.Animator>();

    /// <summary>
    /// Bone path inside an instantiated rabbit where the held prop is parented. UsagiMoveSpeedCtrl
    /// looks it up again every frame to show or hide that prop.
    /// </summary>
    private string hand_path = "b_Hips/b_Spine/b_RightSholder/b_RightArm/b_RightForeArm/b_RightHand/n_wep01_r";

    public BaseKoubouFocus koubouFocus;

    /// <summary>
    /// focus, work and comp are derived from state in Update. growth and new_recipe have *_change
    /// partners that are true only on the played frame where the value flipped, so the matching
    /// triggers fire once per transition.
    /// </summary>
    private bool focus;
    private bool work;
    private bool comp;
    private bool growth;
    private bool growth_change;
    private bool new_recipe;
    private bool new_recipe_change;
    /// <summary>
    /// state is copied from set_state only on played frames. last_state holds the state from the
    /// end of the previous played frame, and ForcusAnim compares the two.
    /// </summary>
    PLAY_STATE state;
    PLAY_STATE last_state;

    //工房の状態--------------------------
    List<BaseUsagiBehold> m_behold = new List<BaseUsagiBehold>();

    [System.NonSerialized]
    public PLAY_STATE set_state;
    /// <summary>
    /// State saved when toggling into WOOD_GROWTH or NEW_RECIPE, and requested again on the toggle
    /// back. Both toggles share this one slot.
    /// </summary>
    private PLAY_STATE befor_state;
    [System.NonSerialized]
    public bool isPlayAnim = false;    //アニメーションを実行するかどうか
    public Object effectWork;
    GameObject effectObject = null;
    [System.NonSerialized]
    public bool isPlayWorkAnim = false;    //制作アニメーションを実行するかどうか
    [System.NonSerialized]
    public bool isMoveLock = false;            //移動ロックするかどうか
    [System.NonSerialized]
    public bool isMoveUnlock = false;        //移動ロック解除するかどうか
    /// <summary>
    /// Stays set between isMoveLock and isMoveUnlock requests. While it is true, UsagiMoveSpeedCtrl
    /// never uses the paused speed of 0.
    /// </summary>
    private bool moveLock = false;
    /// <summary>
    /// A rabbit whose 1-based slot number exceeds this is hidden and has its Animator disabled.
    /// With 3, the fourth and later entries are disabled.
    /// </summary>
    public int level = 3;                        //工房のLv
    [System.NonSerialized]
    public bool isStartSkip = false;            //スタートスキップ
    /// <summary>
    /// Length in seconds of the third wait in WorkAnimCoroutine. That wait ends early once
    /// isWorkSkip is set.
    /// </summary>
    private float workAnimTime = 3.1f;            //作業時間
    [System.NonSerialized]
    public bool isWorkSkip = false;            //作業スキップ
    //------------------------------------
    
    public void SetWorkAnimTime(float time)
    {
        workAnimTime = time;
    }

    // 作業アニメ
    private IEnumerator workEventCoroutine = null;

    public bool IsWorkEvent()
    {
        return workEventCoroutine != null;
    }

    void OnDestroy()
    {
        if (m_anim_tbl != null)
        {
            m_anim_tbl.Clear();
            m_anim_tbl = null;
        }
        if (m_behold != null)
        {
            m_behold.Clear();
            m_behold = null;
        }
        if (m_BaseNpcBuilderList != null)
        {
            m_BaseNpcBuilderList.Clear();
            m_BaseNpcBuilderList = null;
        }
        usagiData = null;
        // Released on destroy so the focus component can drop its own data along with these lists.
        if (koubouFocus != null)
        {
            koubouFocus.DestroyData();
        }
    }

    /// <summary>
    /// Caches the builder found for each Animator, so the parent walk happens once per rabbit.
    /// </summary>
    Dictionary<UnityEngine.Animator, BaseNpcBuilder> m_BaseNpcBuilderList = new Dictionary<UnityEngine.Animator, BaseNpcBuilder>();

    /// <summary>
    /// Returns the BaseNpcBuilder on the transform five parents above the Animator. A null result
    /// is cached as well, because Add stores null and TryGetValue then returns it, so a missing
    /// builder is not searched for again.
    /// </summary>
    private BaseNpcBuilder baseNpcBuilder(UnityEngine.Animator key)
    {
        BaseNpcBuilder builder = null;
        if (m_BaseNpcBuilderList.TryGetValue(key, out builder))
        {
            return builder;
        }
        builder = key.transform.parent.parent.parent.parent.parent.GetComponent<BaseNpcBuilder>();
        m_BaseNpcBuilderList.Add(key, builder);
        return builder;
    }
    
    // 作物の種類
    private BasePlant basePlant
    {
        get
        {
            // Fetched lazily; if the component is absent, every access repeats the GetComponent
            // lookup.
            if (m_basePlant == null)
                m_basePlant = transform.GetComponent<BasePlant>();
            return m_basePlant;
        }
    }
    
    //オブジェクトとその子孫に対してレイヤー指定 
    void MoveToLayer(Transform root, int layer)
    {
        // Recurses depth-first, so the root and every descendant end up on the same layer.
        root.gameObject.layer = layer;
        foreach (Transform child in root)
        {
            MoveToLayer(child, layer);
        }
    }

    //最後の子供を見つける
    Transform LastChild(Transform root)
    {
        // Follows the first child at each level until it reaches a transform with no children. For
        // a chain slot → a → b, the result is b.
        if (root.childCount > 0)
        {
            Transform child = root.GetChild(0);
            if (child != null)
            {
                return LastChild(child);
            }
        }
        return root;
    }

    //GameObject破棄コールバック
    void OnDestory()
    {
        if (workEventCoroutine != null)
        {
            StopCoroutine( workEventCoroutine );
            workEventCoroutine = null;
            isWorkSkip = false;
        }
    }

    // うさぎ作る　
    public void Setup()
    {
        // 1-based slot counter. The "00" format turns 1 into "01", so the first entry goes under
        // offset/char/char_offset01.
        int char_offset = 1;

        //リスト初期化
        m_anim_tbl.Clear();

        //うさぎちゃんを作る
        if (usagi != null)
        {
            foreach (UsagiAttachData data in usagiData)
            {
                string num_str = char_offset.ToString("00");

                //ウサギ生成
                GameObject charobj = Instantiate(usagi) as GameObject;
                charobj.name = usagi.name;

                //位置を変える
                Transform char_tr = transform.FindChild("offset/char/char_offset"+num_str);

                // Keeps the slot transform itself, so the level check hides the whole slot rather
                // than only the leaf the rabbit hangs on.
                Transform last_tr = char_tr;
                char_tr = LastChild(char_tr);
                charobj.transform.parent = char_tr;
                charobj.transform.localPosition = Vector3.zero;
                charobj.transform.localRotation = Quaternion.identity;
                charobj.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                UnityEngine.Animator animator = charobj.GetComponent<UnityEngine.Animator>();

                //モデルデータ変更
                BaseUsagiDesignPattern pattern = charobj.GetComponent<BaseUsagiDesignPattern>();
                if (pattern != null)
                {
                    // The controller is replaced by name before root motion is turned off and
                    // before the Animator is stored.
                    animator.runtimeAnimatorController = pattern.GetRuntimeAnimatorController(data.m_RuntimeAnimatorControllerName);

                    pattern.SetMaterial(data.m_MaterialNo, data.m_MaterialNoBody);

                    pattern.SetEffect();
                }

                //ルートモーションは切っておく
                animator.applyRootMotion = false;

                //手持ちアイテム
                if (usagiHaveWeapon != null)
                {
                    Transform bone = charobj.transform.FindChild(hand_path);
                    if (bone != null)
                    {
                        GameObject weaponobj = Instantiate(usagiHaveWeapon) as GameObject;
                        weaponobj.transform.parent = bone;
                        weaponobj.transform.localPosition = Vector3.zero;
                        weaponobj.transform.localRotation = Quaternion.identity;
                        weaponobj.transform.localScale = Vector3.one;
                        // This later assignment wins, so the prop ends up rotated 90 degrees about
                        // X relative to the hand bone.
                        weaponobj.transform.localRotation = Quaternion.Euler(90.0f, 0, 0);
                    }
                }

                BaseUsagiDesignPattern pattern_body = charobj.GetComponent<BaseUsagiDesignPattern>();
                if (pattern_body != null)
                {
                    pattern_body.SetMaterial(data.m_MaterialNo, data.m_MaterialNoBody);
                }

                GraphicsUtil.ReplaceShaders(charobj, false, null, true, float.NegativeInfinity);
                // Re-layers the whole workshop hierarchy on each iteration, which includes the
                // rabbit and prop just created.
                MoveToLayer(transform, gameObject.layer);

                //generateリスト
                m_anim_tbl.Add(animator);
                m_behold.Add(charobj.GetComponent<BaseUsagiBehold>());

                // 起動レベル判定
                if (level < char_offset)
                {
                    last_tr.gameObject.SetActive(false);
                    animator.enabled = false;
                }
                char_offset++;
            }
        }
        //エフェクトビルド
        BaseEffectBuilder effect_build = null;
        // Each of the four effect slots is optional; a slot is built only if the path resolves to
        // a BaseEffectBuilder.
        if (uiUtil.TryFindComponent<BaseEffectBuilder>(out effect_build, transform, "offset/char/ef_offset01"))
        {
            effect_build.BuildEffect2();
        }
        if (uiUtil.TryFindComponent<BaseEffectBuilder>(out effect_build, transform, "offset/char/ef_offset02"))
        {
            effect_build.BuildEffect2();
        }
        if (uiUtil.TryFindComponent<BaseEffectBuilder>(out effect_build, transform, "offset/char/ef_offset03"))
        {
            effect_build.BuildEffect2();
        }
        if (uiUtil.TryFindComponent<BaseEffectBuilder>(out effect_build, transform, "offset/char/ef_offset04"))
        {
            effect_build.BuildEffect2();
        }

        // koubouFocus must be assigned, because it is used here without a null check.
        koubouFocus.SetIdle(true);

        //---------------------------------
        isPlayAnim = true;
    }

    //UPDATE内部----------------------------
    void Update()
    {
        // Order matters here. The work cycle is started first, then lock is applied before unlock,
        // so when both flags are set in one frame moveLock ends false.
        bool play = false;
        if (isPlayWorkAnim == true)
        {
            isPlayWorkAnim = false;
            workEventCoroutine = WorkAnimCoroutine();
            StartCoroutine( workEventCoroutine );
        }

        if (isMoveLock)
        {
            UsagiWorkInitAnimMoveLock();
            isMoveLock = false;
            moveLock = true;
        }
        if (isMoveUnlock)
        {
            UsagiMoveUnlock();
            isMoveUnlock = false;
            moveLock = false;
        }

        if (isPlayAnim == true && this.gameObject.activeInHierarchy == true)
        {
            play = true;
        }

        if (play == true)
        {
            state = set_state;

            // 状態毎の判定
            switch (state)
            {
                case PLAY_STATE.IDLE:
                    work = false;
                    comp = false;
                    focus = false;
                    koubouFocus.SetIdle(true);
                    break;
                case PLAY_STATE.FOCUS:
                    work = false;
                    comp = false;
                    focus = true;
                    koubouFocus.SetFocus(true);
                    break;
                case PLAY_STATE.WORK:
                    work = true;
                    comp = false;
                    focus = false;
                    koubouFocus.SetWork(true);
                    break;
                case PLAY_STATE.COMP:
                    work = true;
                    comp = true;
                    focus = false;
                    koubouFocus.SetWork(true);
                    break;
                case PLAY_STATE.COMP_END:
                    work = false;
                    comp = true;
                    focus = false;
                    koubouFocus.SetFocus(true);
                    break;
                case PLAY_STATE.COMP_END_FOCUS:
                    work = false;
                    comp = true;
                    focus = true;
                    koubouFocus.SetFocus(true);
                    break;
            }

            // 苗木成長の判定
            bool before_growth = growth;
            // Example: a played frame with WOOD_GROWTH sets growth and growth_change to true. A
            // later played frame with FOCUS sets growth to false with growth_change true, which
            // fires "first_growth".
            growth = (state == PLAY_STATE.WOOD_GROWTH);
            growth_change = (growth != before_growth);

            // 新しい調合の判定
            bool before_new_recipe = new_recipe;
            new_recipe = (state == PLAY_STATE.NEW_RECIPE);
            new_recipe_change = (new_recipe != before_new_recipe);

            // Forces the end-of-growth branch in UsagiWorkAnim even if growth was already false.
            if (state == PLAY_STATE.COMP_EMD_SKIP)
            {
                growth_change = true;
                growth = false;
            }

            UsagiWorkAnim();
        }

        // These run on every frame, not only on played frames, using the flags derived by the last
        // played frame.
        ForcusAnim();
        UsagiMoveSpeedCtrl();

        // last_state is updated only here, so on the played frame itself ForcusAnim still sees the
        // previous state.
        if (play)
        {
            if (isPlayAnim)
            {
                last_state = state;
            }
            isPlayAnim = false;
        }
    }

    // 状態に合わせて制作アニメ再生
    private void UsagiWorkAnim()
    {
        // Makes sure at most one joy voice is played per call, however many rabbits react.
        bool voice_flg = false;

        foreach (UnityEngine.Animator animator in m_anim_tbl)
        {
            if (animator.enabled == false)
            {
                continue;
            }

            // 苗木の成長
            if (growth_change == true)
            {
                animator.SetBool("growth", growth);
                if (growth == false)
                {
                    // 苗木が成長した
                    animator.SetTrigger("first_growth");
                    if (voice_flg == false)
                    {
                        if (GlowSeEnable)
                        {
                            // The growth voice plays only after ChangeGrowthMotion was called with
                            // SeEnable set to true.
                            PlayJoyVoice(0.3f);
                        }
                        voice_flg = true;
                    }
                }
                else
                {
                    // うさぎが喜ぶ
                    animator.SetTrigger("growth_change");
                }
            }

            // 新しい調合手に入れた
            if (new_recipe_change == true)
            {
                // Only the switch into NEW_RECIPE reacts here; leaving that state sets no trigger.
                if (new_recipe == true)
                {
                    animator.SetTrigger("first_growth");
                    if (voice_flg == false)
                    {
                        PlayJoyVoice(0.1f);
                        voice_flg = true;
                    }
                }
            }

            animator.SetBool("work", work);
            animator.SetBool("start_skip", isStartSkip);

            BaseNpcBuilder npcBuilder = baseNpcBuilder(animator);
            // While comp is set, the builder's effects are cleared and "comp" is triggered.
            // Otherwise the trigger is reset so that a stale trigger cannot fire later.
            if (comp == true)
            {
                if (npcBuilder != null)
                {
                    npcBuilder.DispEffectYasai(false);
                    npcBuilder.DispEffectAse(false);
                    npcBuilder.ResetEffect();
                }

                animator.SetTrigger("comp");
                if (voice_flg == false)
                {
                    PlayJoyVoice(0);
                    voice_flg = true;
                }
            }
            else
            {
                animator.ResetTrigger("comp");
            }

            if (npcBuilder != null)
            {
                // Speed is 0 while focusing, growing or in one of the listed poses; otherwise it
                // is 2 when working and 1 when not. UsagiMoveSpeedCtrl recomputes this later in
                // the same Update, so its value is the one that remains.
                AnimatorStateInfo animinfo = animator.GetCurrentAnimatorStateInfo(0);
                if (focus == true || growth == true ||
                        animinfo.IsName("End Wait")    ||
                        animinfo.IsName("End Jump 1")    ||
                        animinfo.IsName("End Jump 2")    ||
                        animinfo.IsName("End Jump 3")    ||
                        animinfo.IsName("Start")
                    )
                {
                    npcBuilder.SetAnimStateSpeed(0);
                }
                else
                {
                    npcBuilder.SetAnimStateSpeed((work == true) ? 2 : 1);
                }
            }
        }
        // comp is cleared after every pass, so "comp" is triggered once per applied request.
        comp = false;
    }

    //ウサギの見る動き
    private void ForcusAnim()
    {
        bool decr_power = false;
        bool idle_pose = false;

        foreach (BaseUsagiBehold behold in m_behold)
        {
            // Counts as idle when the rabbit is in one of four rest states. Only in those states
            // can a behold start or a COMP_END reduce power.
            idle_pose = behold.IsState("Idle") || behold.IsState("Idle 2") || behold.IsState("Idle 3") || behold.IsState("End Wait");
            if (state == PLAY_STATE.COMP_END && idle_pose)
            {
                // 見ているアニメーションを終了した場合、パワーを減らす処理を行う
                decr_power = true;
            }

            // Acts only on rabbits whose behold state differs from focus. A rabbit that is not
            // idle keeps the mismatch and is retried on the next frame.
            if (behold.IsBehold() != focus)
            {
                if (focus)
                {
                    // 見た
                    // うさぎちゃん見る動作開始
                    if (idle_pose)
                    {
                        behold.StartBehold();
                        decr_power = true;
                    }
                }
                else
                {
                    // 以前のメソッド EndBehold　を使用するとアニメ強制的にストップがあるかもしれないです
                    // 注意必要
                    behold.EndBehold();
                    if (work == false)
                    {
                        // うさぎがアイドル状態に戻らない場合意味ないかも、
                        // 途中経過でうさぎがアイドルになる時が分かれば良い
                        decr_power = true;
                    }
                }
            }
        }

        // Once a rabbit returns to rest after completion, the focus component goes back to idle.
        if (state == PLAY_STATE.COMP_END && decr_power)
        {
            koubouFocus.SetIdle(true);
        }

        // Example: a change from WORK to FOCUS on a played frame gives state_end true and
        // last_state != state, so power decrease is started or ended.
        bool state_end = (state != PLAY_STATE.WORK && state != PLAY_STATE.COMP &&
                state != PLAY_STATE.COMP_END && state != PLAY_STATE.COMP_END_FOCUS);
        if (last_state != state && state_end == true)
        {
            decr_power = true;
        }

        if (decr_power)
        {
            // focus decides the direction: while focused the power decrease starts, otherwise it
            // ends.
            if (focus)
            {
                koubouFocus.StartFocusDecrPower();
            }
            else
            {
                koubouFocus.EndFocusDecrPower();
            }
        }
        // Called every frame, whether or not anything above changed.
        koubouFocus.UpdateFocusDecrPower();

    }

    // 移動中のうさぎの調整を行う
    private void UsagiMoveSpeedCtrl()
    {
        // Unlike UsagiWorkAnim, this loop includes disabled Animators; the GetBool call below is
        // guarded for them.
        foreach (UnityEngine.Animator animator in m_anim_tbl)
        {
            BaseNpcBuilder npcBuilder = baseNpcBuilder(animator);
            if (npcBuilder != null)
            {
                AnimatorStateInfo animinfo = animator.GetCurrentAnimatorStateInfo(0);
                // These two checks use full layer-qualified state names, while the pose checks
                // below use short names.
                if (animinfo.IsName("Base Layer.End Jump 3") ||
                    animinfo.IsName("Work.Run"))
                {
                    npcBuilder.ResetEffectEnd();
                }

                bool is_pose = (focus == true || growth == true ||
                        animinfo.IsName("End Wait")    ||
                        animinfo.IsName("End Jump 1")    ||
                        animinfo.IsName("End Jump 2")    ||
                        animinfo.IsName("End Jump 3")    ||
                        animinfo.IsName("Start")        ||
                        (animator.enabled ? animator.GetBool("comp") : false));
                // A move lock always forces normal speed, overriding any pose.
                if (moveLock)
                {
                    is_pose = false;
                }
                if (is_pose)
                {
                    npcBuilder.SetAnimStateSpeed(0);
                }
                else
                {
                    npcBuilder.SetAnimStateSpeed((work == true) ? 2 : 1);
                }

                Transform hand = animator.transform.FindChild(hand_path);
                if (hand.childCount > 0)
                {
                    bool isActive = false;
                    // The prop under the hand bone is visible only while the rabbit is in Action0
                    // and hidden in every other state.
                    if (animinfo.IsName("Action0"))
                    {
                        // 作業開始時にうさぎの手に小物持たせる
                        isActive = true;
                    }
                    hand.GetChild(0).gameObject.SetActive(isActive);
                }
            }
        }
    }

    // 移動中はアニメを止める
    private void UsagiWorkInitAnimMoveLock()
    {
        foreach (UnityEngine.Animator animator in m_anim_tbl)
        {
            if (animator.enabled == false)
            {
                continue;
            }

            BaseNpcBuilder npcBuilder = baseNpcBuilder(animator);
            // Resets each enabled rabbit's animation, marks it locked and reapplies its current
            // work type.
            npcBuilder.InitAnim();
            npcBuilder.moveLock = true;
            npcBuilder.SetWorkType(npcBuilder.workType);
        }
    }

    // 作業再開
    private void UsagiMoveUnlock()
    {
        foreach (UnityEngine.Animator animator in m_anim_tbl)
        {
            if (animator.enabled == false)
            {
                continue;
            }

            BaseNpcBuilder npcBuilder = baseNpcBuilder(animator);
            npcBuilder.moveLock = false;
        }
    }

	// 作業アニメコルーチン
    public IEnumerator WorkAnimCoroutine()
    {
        // Timeline at default values: WORK after about 0.2 s, the effect after about 0.7 s,
        // COMP_END_FOCUS after about 3.8 s, and FOCUS after about 5.8 s. The exact times vary with
        // frame time.
        isWorkSkip = false;
        effectObject = null;

        yield return StartCoroutine( WaitTime( 0.2f ) );
        if (isWorkSkip == false)
        {
            set_state = PLAY_STATE.WORK;
            isPlayAnim = true;
        }

        yield return StartCoroutine( WaitTime( 0.5f ) );
        if (isWorkSkip == false)
        {
            // The effect is placed 300 units up, or 550 units when the plant's ID is PLT_SKILL.
            float effect_y = 300.0f;
            BasePlant plant = basePlant;
            if (plant != null && plant.PlantID == "PLT_SKILL")
            {
                effect_y = 550f;
            }

            effectObject = Instantiate(effectWork) as GameObject;
            if (effectObject != null)
            {
                effectObject.transform.parent = transform;
                MoveToLayer(effectObject.transform, gameObject.layer);
                GraphicsUtil.ReplaceShaders(effectObject, false, null, false, float.NegativeInfinity);
                // Offsets the effect's render queue by 500 so it draws relative to the workshop's
                // own materials.
                GraphicsUtil.SetRenderQueueOffset(effectObject, 500);
                effectObject.transform.localPosition = new Vector3(0.0f, effect_y, 0.0f);
                effectObject.transform.localRotation = Quaternion.identity;
                effectObject.transform.localScale = new Vector3(333, 333, 333);
                effectObject.SetActive(true);
            }
        }

        yield return StartCoroutine( WaitTime( workAnimTime ) );

        set_state = PLAY_STATE.COMP_END_FOCUS;
        isPlayAnim = true;

        // Unlike WaitTime, this wait ignores isWorkSkip, so the final two seconds always elapse.
        yield return new WaitForSeconds(2.0f);

        set_state = PLAY_STATE.FOCUS;
        isPlayAnim = true;

        if (effectObject != null)
        {
            Destroy(effectObject);
        }
        // Clearing this makes IsWorkEvent report false and lets a new cycle be tracked.
        workEventCoroutine = null;
        isWorkSkip = false;
    }

    private IEnumerator WaitTime( float wait )
    {
        // Counts down by frame time and yields until the end of each frame. A wait of zero or less
        // returns at once, and isWorkSkip ends the wait at the next check.
        while ( 0.0f < wait )
        {
            if (isWorkSkip == true)
            {
                break;
            }
            wait -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// The request takes effect on the next Update in which the object is active.
    /// </summary>
    public void StartState( PLAY_STATE state )
    {
        isPlayAnim = true;
        set_state = state;
    }

    public bool IsFocus()
    {
        return focus;
    }
    public bool IsWork()
    {
        return work;
    }
    public bool IsStateComp()
    {
        // Compares the last state copied in Update, not a pending set_state.
        return state == PLAY_STATE.COMP;
    }

    public enum PLAY_STATE
    {
        IDLE = 0,                    // 通常
        FOCUS,                        // じーっと見る
        WORK,                        // 作業
        COMP,                        // 作業終わったよ
        COMP_END,                    // 作業報告終わり！
        COMP_END_FOCUS,                // 作業報告終わり！→（じーっと見る）
        WOOD_GROWTH,                // 苗木成長
        NEW_RECIPE,                 // 新しい調合
        COMP_EMD_SKIP,                // 作業報告スキップ
    };

    //苗木成長時に声を鳴らすか
    bool GlowSeEnable = false;

    // 苗木成長のアニメーションを切り替える
    public void ChangeGrowthMotion(bool SeEnable)
    {
        // Toggles the growth motion. The first call saves the current state and requests
        // WOOD_GROWTH; a call made while in WOOD_GROWTH requests the saved state. Because
        // this.state changes only in a played Update, a second call before then takes the same
        // branch again.
        GlowSeEnable = SeEnable;

        if (this.state == PLAY_STATE.WOOD_GROWTH)
        {
            StartState(this.befor_state);
        }
        else
        {
            this.befor_state = this.state;
            StartState(PLAY_STATE.WOOD_GROWTH);
        }
    }

    // 新しい調合手に入れたアニメーションを切り替える
    public void ChangeNewRecipeMotion()
    {
        // Same toggle as ChangeGrowthMotion for NEW_RECIPE, and it shares befor_state with it.
        if (this.state == PLAY_STATE.NEW_RECIPE)
        {
            StartState(this.befor_state);
        }
        else
        {
            this.befor_state = this.state;
            StartState(PLAY_STATE.NEW_RECIPE);
        }
    }

    /// <summary>
    /// お手伝い陽気な声再生.
    /// </summary>
    public void PlayJoyVoice(float delay = 0)
    {
        // The random value is truncated to int. 1 and 2 each select their own clip, and any other
        // value falls through to the third.
        float ratio = SingletonMonoBehaviour<RandomMaker>.instance.MakeRandom(1, 3);
        switch ((int)ratio)
        {
            case 1:
                SingletonMonoBehaviour<SoundMng>.instance.PlaySE("STAMP_002", delay);
                break;

            case 2:
                SingletonMonoBehaviour<SoundMng>.instance.PlaySE("STAMP_027", delay);
                break;

            default:
                SingletonMonoBehaviour<SoundMng>.instance.PlaySE("STAMP_028", delay);
                break;
        }
    }
}
