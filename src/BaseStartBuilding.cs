/*
 * Runs the staged show for a building slot. It finds the renderers for the background, building,
 * curtain frame, curtain and rabbit, then plays fades, a rabbit work loop, a curtain reveal and a
 * curtain-opening sequence as coroutines. Start reads the slot's plant record to choose the
 * construction state or the finished-curtain state. Later stages start when a public start flag is
 * set, and Update acts on a flag only while the matching coroutine field is null. The coroutines
 * animate values by writing the shared color array and curtain_uv_x, and Update copies those into
 * the materials each frame while updateAlpha or updateGate is set.
 */
using UnityEngine;
using System.Collections;

public class BaseStartBuilding : MonoBehaviour
{
    // アルファ変更オブジェクト
    private enum ALPHA_OBJ
    {
        BG,
        BG_BUILD,
        FRAME_CURTAIN,
        CURTAIN,
        USAGI,

        /// <summary>
        /// Count of the entries above; it sizes renderer_list and color and bounds every loop over
        /// them.
        /// </summary>
        MAX,
    }
    // フェードがかかっているオブジェクト
    private Renderer[] renderer_list = new Renderer[(int)ALPHA_OBJ.MAX];
    /// <summary>
    /// Working colours per object. The coroutines change only the alpha here, and Update pushes the
    /// whole colour into each material's _SubColor while updateAlpha is true.
    /// </summary>
    private Color[] color = new Color[(int)ALPHA_OBJ.MAX];
    // ウサギが配置される位置
    private System.Collections.Generic.List<Transform> transUsagiPosition = new System.Collections.Generic.List<Transform>();

    // 開始時の演出
    private enum CONFIEMED
    {
        GROWTH,     // 栽培演出
        BUILDING,   // 建設中演出
        BUILDE_COMP,// 建設完了演出
    }
    /// <summary>
    /// Read once, by InitFade during Start, to decide whether BG starts hidden, so it must be set
    /// before Start runs.
    /// </summary>
    public bool confirmedGrowth;        // 栽培演出
    /// <summary>
    /// Public trigger: Update clears it and starts UpdateAlpha unless that coroutine is already
    /// running.
    /// </summary>
    public bool startAlpha;
    /// <summary>
    /// While true, Update copies color into the materials every frame.
    /// </summary>
    private bool updateAlpha;
    /// <summary>
    /// Private trigger set by InitWorkDisp and UpdateAlpha; Update consumes it to start the rabbit
    /// work loop.
    /// </summary>
    private bool startWork;             // 建設中演出
    public bool startBuildComp = false; // 建設完了演出
    public bool startOpenCurtain = false;

    /// <summary>
    /// While true, Update applies curtain_uv_x as the curtain's main texture X offset.
    /// </summary>
    private bool updateGate;
    /// <summary>
    /// Stop condition for the work loop alongside its local move flag; the loop resets it to false
    /// on entry.
    /// </summary>
    private bool endWork;

    // コルーチン事前生成
    private IEnumerator coroutine_alpha;
    /// <summary>
    /// Like coroutine_alpha, each field holds its running coroutine and is set back to null when
    /// that coroutine finishes, which is what lets Update start it again.
    /// </summary>
    private IEnumerator coroutine_work;
    private IEnumerator coroutine_buildcomp;
    private IEnumerator coroutine_opencurtain;

    // カーテン情報
    private float curtain_uv_x;
    // ウサギ情報
    private GameObject go_usagi;
    /// <summary>
    /// Always equals the number of entries in transUsagiPosition and sets the upper bound of the
    /// random point choice.
    /// </summary>
    private int usagi_movePointNum;
    //-----------------------------------------------.
    // 開始処理
    //-----------------------------------------------.
    private void Start()
    {
        // InitFade must run first because InitWorkDisp and InitCurtainDisp index renderer_list.
        InitFade();
        InitUsagiPosition();
        BasePlant basePlant = GetComponent<BasePlant>();
        if (basePlant != null)
        {
            // Only a slot with a BasePlant and a stored record gets an initial state. Construction
            // is checked before unconfirmed completion, and any other state keeps the setup from
            // InitFade.
            entityPlantUser plantData = SingletonMonoBehaviour<dbPlantUser>.instance.Get(basePlant.SlotNo);
            if (plantData != null)
            {
                if (plantData.InStateConstruction())
                {
                    InitWorkDisp();
                }
                else if (plantData.IsUnconfirmedCompletion())
                {
                    InitCurtainDisp();
                }
            }
        }
    }

    //-----------------------------------------------.
    // 廃棄処理
    //-----------------------------------------------.
    private void OnDestroy()
    {
        renderer_list = null;
        color = null;
        if (transUsagiPosition != null)
        {
            transUsagiPosition.Clear();
            transUsagiPosition = null;
        }
        // コルーチン廃棄
        if (coroutine_alpha != null)
        {
            StopCoroutine(coroutine_alpha);
        }
        if (coroutine_work != null)
        {
            StopCoroutine(coroutine_work);
        }
        if (coroutine_buildcomp != null)
        {
            StopCoroutine(coroutine_buildcomp);
        }
        if (coroutine_opencurtain != null)
        {
            StopCoroutine(coroutine_opencurtain);
        }
    }

    //-----------------------------------------------.
    // 更新処理
    //-----------------------------------------------.
	private void Update ()
    {
        // キーとなるフラグチェック
        if(startAlpha && coroutine_alpha == null)
        {
            // Clearing the trigger and checking that the field is null keep a second request from
            // starting a duplicate while the first one runs.
            startAlpha = false;
            updateAlpha = true;
            // 自販機フェードIN開始
            coroutine_alpha = UpdateAlpha();
            StartCoroutine(coroutine_alpha);
        }
        if(startWork && coroutine_work == null)
        {
            startWork = false;
            // ウサギ作業風景開始
            coroutine_work = UpdateUsagiWork();
            StartCoroutine(coroutine_work);
        }
        if(startBuildComp && coroutine_buildcomp == null)
        {
            // The completion reveal needs updateAlpha on so that the curtain's fade reaches its
            // material.
            updateAlpha = true;
            startBuildComp = false;
            // ウサギ作業終了演出開始
            coroutine_buildcomp = UpdateBuildComplete();
            StartCoroutine(coroutine_buildcomp);
        }
        if (startOpenCurtain && coroutine_opencurtain == null)
        {
            startOpenCurtain = false;
            // updateGate must be on for the curtain's UV animation to show; UpdateGateOpen clears
            // it at the end.
            updateGate = true;
            // オブジェクト消去開始
            coroutine_opencurtain = UpdateGateOpen();
            StartCoroutine(coroutine_opencurtain);
        }

        // コルーチン内で作る予定のものはマルチシーン調整のためにここで
        if (updateGate)
        {
            // Only the main texture's X offset moves; Y stays at 0.
            renderer_list[(int)ALPHA_OBJ.CURTAIN].material.SetTextureOffset("_MainTex", new Vector2(curtain_uv_x, 0.0f));
        }

        // フェード処理
        if (updateAlpha)
        {
            // Every material on each renderer gets the same colour, so objects with several
            // materials fade as one.
            for(int i=0;i<(int)ALPHA_OBJ.MAX;i++)
            {
                foreach (Material mat in renderer_list[i].materials)
                {
                    mat.SetColor("_SubColor",color[i]);
                }
            }
        }
    }

    //-----------------------------------------------.
    // フェードに必要な情報初期化
    //-----------------------------------------------.
    private void InitFade()
    {
        // fadeObjの名前は必ずどこかが是とは(ALPHA_OBJ)のenum順にすること
        string[] fadeObj = new string[]
        {
            "offset/offset_bg/base_k_01",
            "offset/offset_bg/base_k_99",
            "offset/offset_bg/base_k_99b",
            "offset/offset_bg/base_k_99c",
            "offset/char/char_offset01/char_offset01_rot/mon0000a/mo_model01",
        };
        Transform trans;
        for (int i = 0; i < (int)ALPHA_OBJ.MAX; i++)
        {
            // If a path is missing, that slot stays null and its render queue setup is skipped.
            trans = this.transform.FindChild(fadeObj[i]);
            if (trans != null)
            {
                renderer_list[i] = trans.GetComponent<Renderer>();
                if (renderer_list[i] != null)
                {
                    // Captures the material's current _SubColor so that fades keep its RGB and
                    // change only the alpha.
                    color[i] = renderer_list[i].material.GetColor("_SubColor");
                }
                // レンダリング順制御
                int queue = 0;
                // Render queues set the draw order: BG 2451, BG_BUILD 2452, USAGI 2453,
                // FRAME_CURTAIN 2454, CURTAIN 2455 and the product 2456. Higher queues draw later,
                // so the frame draws over the rabbit and the curtain covers both.
                switch ((ALPHA_OBJ)i)
                {
                    case ALPHA_OBJ.BG:
                        queue = 2451;
                        // オブジェクト配置中は見えちゃダメ
                        if (!confirmedGrowth)
                        {
                            color[i].a = 0.0f;
                        }
                        else
                        {
                            color[i].a = 1.0f;
                        }
                        renderer_list[i].material.SetColor("_SubColor", color[i]);
                        break;
                    case ALPHA_OBJ.BG_BUILD:
                        queue = 2452;   break;
                    case ALPHA_OBJ.FRAME_CURTAIN:
                        queue = 2454;   break;
                    case ALPHA_OBJ.CURTAIN:
                        queue = 2455;   break;
                    case ALPHA_OBJ.USAGI:
                        // The rabbit starts fully transparent on all its materials until
                        // UpdateAlpha or InitWorkDisp raises its alpha.
                        queue = 2453;
                        // アルファ変更
                        color[i].a = 0.0f;
                        foreach (Material mat in renderer_list[i].materials)
                        {
                            mat.SetColor("_SubColor", color[i]);
                        }
                        break;
                }
                // 自販機本体レンダリング調整
                GraphicsUtil.SetRenderQueue(trans.gameObject, queue);
            }
        }
        // 生産物レンダリング調整
        trans = this.transform.FindChild("../offset_miki/base_k_00");
        if (trans != null)
        {
            // The product is reached by a parent-relative path and draws above the curtain.
            GraphicsUtil.SetRenderQueue(trans.gameObject, 2456);
        }
    }

    //-----------------------------------------------.
    // ウサギの移動範囲初期化
    //-----------------------------------------------.
    private void InitUsagiPosition()
    {
        // Only the points that are found are added, so index 0 is the first point found
        // (char_offset99 when all four exist). UpdateGateOpen parks the rabbit there, while the
        // work loop picks only later indices.
        string[] posObj = new string[]
        {
            "offset/char/char_offset99/char_offset99_rot/",
            "offset/char/char_offset01/char_offset01_rot/",
            "offset/char/char_offset02/char_offset02_rot/",
            "offset/char/char_offset03/char_offset03_rot/",
        };
        Transform trans;
        for(int i=0; i< posObj.Length; i++)
        {
            trans = this.transform.FindChild(posObj[i]);
            if(trans != null)
            {
                transUsagiPosition.Add(trans);
                usagi_movePointNum++;
            }
        }

        // ウサギ対象取得（対象は１体のみ）
        trans = this.transform.FindChild("offset/char/char_offset01/char_offset01_rot/mon0000a");
        // Only the rabbit under point 01 is moved around; the copies under 02 and 03 are hidden so
        // that a single rabbit shows during the show.
        if (trans != null)
        {
            go_usagi = trans.gameObject;
        }
        // 演出中は表示なしへ
        trans = this.transform.FindChild("offset/char/char_offset02/char_offset02_rot/mon0000a");
        if (trans != null)
        {
            trans.gameObject.SetActive(false);
        }
        trans = this.transform.FindChild("offset/char/char_offset03/char_offset03_rot/mon0000a");
        if (trans != null)
        {
            trans.gameObject.SetActive(false);
        }
    }

    //-----------------------------------------------.
    // イージング：アルファ
    //-----------------------------------------------.
    private IEnumerator EasingAlpha( int type, int obj, float b, float c, float d)
    {
        // Samples the curve at t = 0 first, then once per frame after the frame ends, advancing by
        // Time.deltaTime. The sample where t reaches d is clamped to d and ends the loop, so the
        // last value is the curve's exact end; with d = 1 at 60 fps that is about 61 samples.
        float t = 0.0f;
        bool exec = true;
        while (exec)
        {
            exec = SetEasingAlpha(type, obj, t, b, c, d);
            yield return new WaitForEndOfFrame();
            t += Time.deltaTime;
        }
    }
    /// <summary>
    /// Returns false once t has reached d, which stops the caller's loop. Type 0 uses the
    /// ease-in-out curve and type 1 the ease-in curve; any other type leaves the alpha unchanged
    /// but still reports progress. A direct call with t equal to d sets the alpha to the curve's
    /// end in one step.
    /// </summary>
    private bool SetEasingAlpha(int type, int obj, float t,float b, float c, float d)
    {
        bool ret = true;
        if (t >= d)
        {
            t = d;
            ret = false;
        }
        switch (type)
        {
            case 0:
                color[obj].a = Easing.CalcEaseInOut(t, b, c, d);
                break;
            case 1:
                color[obj].a = Easing.CalcEaseIn(t, b, c, d);
                break;
        }
        return ret;
    }

    //-----------------------------------------------.
    // イージング：UVオフセット
    //-----------------------------------------------.
    private IEnumerator EasingUVOffsetX(int type, float b, float c, float d)
    {
        // Same timing as EasingAlpha, but it animates curtain_uv_x through SetEasingUVOffsetX.
        float t = 0.0f;
        bool exec = true;
        while (exec)
        {
            exec = SetEasingUVOffsetX(type, t, b, c, d);
            yield return new WaitForEndOfFrame();
            t += Time.deltaTime;
        }
    }
    private bool SetEasingUVOffsetX(int type, float t, float b, float c, float d)
    {
        bool ret = true;
        if (t >= d)
        {
            t = d;
            ret = false;
        }
        switch (type)
        {
            case 0:
                curtain_uv_x = Easing.CalcEaseInOut(t, b, c, d);
                break;
            case 1:
                curtain_uv_x = Easing.CalcEaseIn(t, b, c, d);
                break;
        }
        return ret;
    }

    //-----------------------------------------------.
    // ウサギ位置切り替え
    //-----------------------------------------------.
    private bool SetUsagiPos(int no)
    {
        // Returns true when the point or the rabbit is missing, which the work loop treats as a
        // stop signal, and false after a successful move.
        Transform trans = transUsagiPosition[no];
        if (trans == null || go_usagi == null)
        {
            return true;
        }
        // Reparenting and then zeroing the local position and rotation snaps the rabbit onto the
        // point; the local scale is forced to 1.3 on every move.
        go_usagi.transform.parent = trans;
        go_usagi.transform.localPosition = Vector3.zero;
        go_usagi.transform.localRotation = Quaternion.identity;
        go_usagi.transform.localScale = new Vector3(1.3f,1.3f,1.3f);
        return false;
    }

    //-----------------------------------------------.
    // シェーダー変更
    //-----------------------------------------------.
    private void ChangeShader(GameObject obj, string shader)
    {
        // Does nothing for an object without a Renderer; otherwise every material gets the shader
        // at Custom/Toon/BgObj/ followed by the given name.
        Renderer r = obj.GetComponent<Renderer>();
        if (r == null || r.materials == null)
        {
            return;
        }
        // マテリアル内のすべてのシェーダーを変更
        foreach (Material mat in r.materials)
        {
            mat.shader = Shader.Find("Custom/Toon/BgObj/" + shader);
        }
    }

    //-----------------------------------------------.
    // 建設中演出用初期表示
    //-----------------------------------------------.
    public void InitWorkDisp()
    {
        // Shows the building, the frame and the rabbit's parent, then sets their alphas and BG's
        // straight to the end of a 0-to-1 curve (t = d = 1) instead of fading them in.
        renderer_list[(int)ALPHA_OBJ.BG_BUILD].gameObject.SetActive(true);
        renderer_list[(int)ALPHA_OBJ.FRAME_CURTAIN].gameObject.SetActive(true);
        renderer_list[(int)ALPHA_OBJ.USAGI].transform.parent.gameObject.SetActive(true);
        // アルファ変更
        SetEasingAlpha(0,(int)ALPHA_OBJ.BG, 1.0f, 0.0f, 1.0f, 1.0f);
        SetEasingAlpha(0, (int)ALPHA_OBJ.BG_BUILD, 1.0f, 0.0f, 1.0f, 1.0f);
        SetEasingAlpha(0, (int)ALPHA_OBJ.FRAME_CURTAIN, 1.0f, 0.0f, 1.0f, 1.0f);
        SetEasingAlpha(0, (int)ALPHA_OBJ.USAGI, 1.0f, 0.0f, 1.0f, 1.0f);
        // Update applies these alphas, and startWork begins the rabbit loop on the next Update.
        updateAlpha = true;

        // ウサギ動き開始
        startWork = true;
    }
    //-----------------------------------------------.
    // 建設完了演出用初期表示
    //-----------------------------------------------.
    public void InitCurtainDisp()
    {
        // Leaves only the curtain over the finished building: the building, frame and rabbit are
        // hidden, and the curtain alpha jumps to the end of its 0-to-1 curve.
        renderer_list[(int)ALPHA_OBJ.CURTAIN].gameObject.SetActive(true);

        // アルファ変更
        renderer_list[(int)ALPHA_OBJ.BG_BUILD].gameObject.SetActive(false);
        renderer_list[(int)ALPHA_OBJ.FRAME_CURTAIN].gameObject.SetActive(false);
        renderer_list[(int)ALPHA_OBJ.USAGI].transform.parent.gameObject.SetActive(false);
        SetEasingAlpha(0, (int)ALPHA_OBJ.CURTAIN, 1.0f, 0.0f, 1.0f, 1.0f);
    }

    //-----------------------------------------------.
    // カメラズーム対象にセットする
    //-----------------------------------------------.
    private BaseCameraZoomEvent StartCamZoom(Camera camera)
    {
        // Returns null when there is no camera; otherwise it reuses the camera's zoom component or
        // adds one, and sets startZoom on it.
        if(camera == null)
        {
            return null;
        }
        BaseCameraZoomEvent cameraZoom = camera.gameObject.GetComponent<BaseCameraZoomEvent>();
        if (cameraZoom == null)
        {
            cameraZoom = camera.gameObject.AddComponent<BaseCameraZoomEvent>();
        }
        cameraZoom.startZoom = true;
        return cameraZoom;
    }

    //-----------------------------------------------.
    // アルファ更新
    //-----------------------------------------------.
    private IEnumerator UpdateAlpha()
    {
        // すべて見えない状態からスタート
        renderer_list[(int)ALPHA_OBJ.FRAME_CURTAIN].gameObject.SetActive(false);
        renderer_list[(int)ALPHA_OBJ.USAGI].transform.parent.gameObject.SetActive(false);
        ChangeShader(renderer_list[(int)ALPHA_OBJ.BG_BUILD].gameObject,"Basic");
        // BG is set to the end of a 0-to-1 curve, while BG_BUILD, the frame and the rabbit are set
        // to the end of a curve that starts at 1 with change -1.
        SetEasingAlpha(0, (int)ALPHA_OBJ.BG,1.0f,0.0f,1.0f,1.0f);
        SetEasingAlpha(0, (int)ALPHA_OBJ.BG_BUILD,1.0f,1.0f,-1.0f,1.0f);
        SetEasingAlpha(0, (int)ALPHA_OBJ.FRAME_CURTAIN,1.0f, 1.0f, -1.0f,1.0f);
        SetEasingAlpha(0, (int)ALPHA_OBJ.USAGI,1.0f,1.0f,-1.0f,1.0f);

        // 小屋が見える -> ウサギが現れて動き出す
        renderer_list[(int)ALPHA_OBJ.BG_BUILD].gameObject.SetActive(true);
        // Started without waiting, so the building fades in over 1 second while the frame's fade
        // starts 0.5 seconds later and overlaps it.
        StartCoroutine(EasingAlpha(0, (int)ALPHA_OBJ.BG_BUILD, 0.0f, 1.0f, 1.0f));
        //-------------------------------------------------
        yield return new WaitForSeconds(0.5f);

        // カーテン部分が見える
        renderer_list[(int)ALPHA_OBJ.FRAME_CURTAIN].gameObject.SetActive(true);
        // Waited on, so the steps below begin about 1.5 seconds after the sequence starts.
        yield return StartCoroutine(EasingAlpha(0, (int)ALPHA_OBJ.FRAME_CURTAIN, 0.0f, 1.0f, 1.0f));

        // 小屋のトゥーンシェーダー解除
        ChangeShader(renderer_list[(int)ALPHA_OBJ.BG_BUILD].gameObject,"Basic");

        // The work loop starts before the rabbit is visible, so the rabbit is already moving while
        // its 1-second fade-in runs.
        startWork = true;
        //-------------------------------------------------
        // ウサギフェードイン
        renderer_list[(int)ALPHA_OBJ.USAGI].transform.parent.gameObject.SetActive(true);
        yield return StartCoroutine(EasingAlpha(0,(int)ALPHA_OBJ.USAGI, 0.0f, 1.0f, 1.0f));

        updateAlpha = false;
        // Clearing the field lets a later startAlpha run the sequence again.
        coroutine_alpha = null;
    }
    //-----------------------------------------------.
    // ウサギ作業
    //-----------------------------------------------.
    public IEnumerator UpdateUsagiWork()
    {
        // 移動開始
        bool move = true;
        // Reset on entry so that an earlier stop request does not end a new loop at once.
        endWork = false;
        if (go_usagi == null)
        {
            yield break;
        }

        // Switches to the construction controller and clears its end flag; UpdateGateOpen later
        // sets end to true.
        BaseUsagiDesignPattern design = go_usagi.GetComponent<BaseUsagiDesignPattern>();
        Animator animator = go_usagi.GetComponent<Animator>();

        if (design != null && animator != null)
        {
            RuntimeAnimatorController anim = design.GetRuntimeAnimatorController("mon0000_k_99");
            if (anim != null)
            {
                animator.runtimeAnimatorController = anim;
                animator.SetBool("end", false);
            }
        }

        // Needs at least two points, because the random range starts at 1 and its upper bound is
        // exclusive. With 4 points it picks 1, 2 or 3 and never the parking point at index 0.
        if (usagi_movePointNum > 1)
        {
            while (move && !endWork)
            {
                // 次の移動先がランダムに決まる
                int no = Random.Range(1, usagi_movePointNum);
                // 移動先が決まらなければ終了
                if (SetUsagiPos(no))
                {
                    break;
                }

                // 作業風景アニメーション再生
                if (animator != null)
                {
                    animator.Play("WOK001");
                }
                // Each stop lasts 1.5 seconds. The loop runs until SetUsagiPos fails, endWork is
                // set or the coroutine is stopped.
                yield return new WaitForSeconds(1.5f);
            }
        }
        coroutine_work = null;
    }
    //-----------------------------------------------.
    // 栽培完了演出
    //-----------------------------------------------.
    public IEnumerator UpdateBuildComplete()
    {
        updateGate = true;
        // Presets curtain_uv_x and the curtain alpha to the end of a curve from 1 with change -1
        // before the curtain is shown; EasingAlpha then fades the curtain in from 0 over 1 second.
        SetEasingUVOffsetX(0, 1.0f, -1.0f, 1.0f, 1.0f);
        SetEasingAlpha(0,(int)ALPHA_OBJ.CURTAIN, 1.0f, -1.0f, 1.0f, 1.0f);

        renderer_list[(int)ALPHA_OBJ.CURTAIN].gameObject.SetActive(true);
        yield return StartCoroutine(EasingAlpha(0,(int)ALPHA_OBJ.CURTAIN, 0.0f, 1.0f, 1.0f));

        yield return new WaitForSeconds(0.5f);

        // Ends 0.5 seconds after the fade. Clearing updateAlpha and updateGate leaves the
        // materials at their last values.
        coroutine_buildcomp = null;
        updateAlpha = false;
        updateGate = false;
    }
    //-----------------------------------------------.
    // カーテン開ける演出
    //-----------------------------------------------.
    private IEnumerator UpdateGateOpen()
    {
        // ウサギ動作消去
        if (coroutine_work != null)
        {
            // The work loop is stopped before the parking move so that it cannot move the rabbit
            // away from index 0 again.
            StopCoroutine(coroutine_work);
            // The rabbit is parked at index 0 only when the work loop was still referenced.
            coroutine_work = null;

            // 顔だけ残す
            SetUsagiPos(0);
        }
        if (go_usagi != null)
        {
            Animator animator = go_usagi.GetComponent<Animator>();
            if (animator != null)
            {
                // 顔だけで演技
                animator.SetBool("end", true);
            }
        }

        // 自販機BG消去
        renderer_list[(int)ALPHA_OBJ.BG_BUILD].gameObject.SetActive(false);
        renderer_list[(int)ALPHA_OBJ.FRAME_CURTAIN].gameObject.SetActive(false);

        // 他項目配置のためにこんなことしてます orz
        KoubouActiveFalse();

        // カメラズーム
        BaseMng mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
        if (mng != null)
        {
            // The dolly starts at once, and the zoom component is switched on 1.5 seconds later.
            mng.StartDollyCamera(transform, 0f, 30f, 0.5f, 0f);
        }
        yield return new WaitForSeconds(1.5f);
        
        StartCamZoom(Camera.main);

        // カーテン上がる
        yield return StartCoroutine(EasingUVOffsetX(0, 0.0f,-0.1f, 0.25f));
        yield return new WaitForSeconds(1.0f);
        // The second lift starts at -0.1, where the first one (start 0, change -0.1, over 0.25
        // seconds) ended. It follows a 1-second pause and runs for 2 seconds with change -0.4.
        yield return StartCoroutine(EasingUVOffsetX(0, -0.1f, -0.4f, 2.0f));

        yield return new WaitForSeconds(1.0f);

        // After the lift this whole object is deactivated, and KoubouActiveTrue then shows the
        // siblings' characters again.
        updateGate = false;
        coroutine_opencurtain = null;

        // 演出終了ならば消去
        this.gameObject.SetActive(false);

        // 他項目配置のためにこんなことしてます orz
        KoubouActiveTrue();
    }

    //-----------------------------------------------.
    // 栽培、建設中以外アクティブオフ
    //-----------------------------------------------.
    private void KoubouActiveFalse()
    {
        // Loops over this object's siblings, inactive ones included, making each active while
        // hiding its offset/char child.
        foreach(Transform trans in this.transform.parent)
        {
            if (trans != this.transform)
            {
                // 栽培中及びそれ以外も見えなくする
                trans.gameObject.SetActive(true);
                Transform work = trans.FindChild("offset/char");
                if (work != null)
                {
                    work.gameObject.SetActive(false);
                }
            }
        }
    }

    //-----------------------------------------------.
    // 栽培、建設中以外アクティブオン
    //-----------------------------------------------.
    private void KoubouActiveTrue()
    {
        // Re-enables offset/char under each sibling; the siblings themselves stay active.
        foreach (Transform trans in this.transform.parent)
        {
            if (trans != this.transform)
            {
                Transform work = trans.FindChild("offset/char");
                if (work != null)
                {
                    work.gameObject.SetActive(true);
                }
            }
        }
    }
}
