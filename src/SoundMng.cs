using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//============================================================
/**
 * ＳＯＵＮＤマネージャ
 */
//============================================================
public class SoundMng : SingletonMonoBehaviour<SoundMng>
{
    //==================================定数
    //■外部から利用するためにpublic

    // 音声フェードイン秒数の目安
    public const int SOUND_FADE_IN_MS = SOUND_UNMUTE_MS;

    // 音声フェードアウト秒数の目安
    public const int SOUND_FADE_OUT_MS = SOUND_MUTE_MS;

    // 音声フェードイン秒数の最小
    public const int SOUND_FAST_FADE_IN_MS = 10;

    // 音声フェードアウト秒数の最小
    public const int SOUND_FAST_FADE_OUT_MS = 10;

    //==================================定数
    private const int SOUND_UNMUTE_MS = 500;
    private const int SOUND_MUTE_MS = 1100;
    private const int SOUND_FADE_IN_BLANK_MS = 500;
    private const int SOUND_FADE_OUT_BLANK_MS = 200;
    private const int JINGLE_FADE_IN_MS = 10;
    private const int JINGLE_FADE_OUT_MS = 10;
    private const int JINGLE_BGM_FADE_OUT_MS = 600;



    //==================================変数
    private bool m_isInitialized = false;

	// Next/Prevで曲のプレビューが再生しなくなったので、スムーズに再生していく処理を削る
	public bool noGC = false;

    private bool ignorePlay = false;
    private eBGMFadeState fadeState = eBGMFadeState.None;
    private eBGMPlayState playState = eBGMPlayState.Play;

    private bool isTitleBGM;
    private bool parameterNowLoading = false;

    private bool nowPlayingJingle = false; // untiyEditorがJinglePlay中にunloadしないように
    private int JingleRefCnt = 0;
    public bool bgmFade;

    public LabelQueue debugQueueBGM = new LabelQueue(30);
    public LabelQueue debugQueueME = new LabelQueue(30);
    public LabelQueue debugQueueSE = new LabelQueue(30);

    private float muteVolumeFactor = 1.0f;
    private Dictionary<eSOUNDKIND, float> kindMuteFactors = new Dictionary<eSOUNDKIND, float>();
    private Dictionary<eSOUNDKIND, float> volumes = new Dictionary<eSOUNDKIND, float>();
    private Dictionary<eSOUNDSCENE, string> names = new Dictionary<eSOUNDSCENE, string>();
    private Dictionary<string, AudioClipInfo> audioClips = new Dictionary<string, AudioClipInfo>();
    private Dictionary<int, Unit> dictUnit = new Dictionary<int, Unit>();
    private ExtendStack<StackInfo> stackBGM = new ExtendStack<StackInfo>(new StackInfo());
    private LimitedStack<string> stackBGMLabel = new LimitedStack<string>(5);
    private LimitedStack<SoundHistoryInstance> stackHistorySE = new LimitedStack<SoundHistoryInstance>(1);
    private int playingBGMSoundId = -1;
    private Dictionary<eSOUND_PRELOAD_KIND, SceneUnitContainer> dictPreloadContainer = new Dictionary<eSOUND_PRELOAD_KIND, SceneUnitContainer>();

    public bool playTypingSE = true;
    public string playTypingSEId = "seKAIWA_HIGH";

    private string parameterDirectorypath = "_output/";
    private string parameterFilename = "soundparam";

    private int m_nowBGMFadeoutMS = SOUND_MUTE_MS;
    public bool canPlayJingle = true;

    //==================================プロパティ
    // 現在の主音量
    public float masterVolume { get; private set; }

    //==================================メソッド
    private bool InitializePlugin()
    {
        if( this.m_isInitialized == true ) {
            return true;
        }

        int ret = SoundUtil.SdSoundSystem_Create( string.Empty );
        if( ret < 0 ) {
            return false;
        }

#if UNITY_ANDROID
        {
            // for Android
            using( AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" ) ) {
                AndroidJavaObject activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>( "currentActivity" );
                AndroidJavaObject assetManager = activity.Call<AndroidJavaObject>( "getAssets" );
                SoundUtil.SdSoundSystem_SetAssetManagerFromJava( assetManager.GetRawObject() );
            }
        }
#endif  // UNITY_ANDROID

        msgMng.onPlayTypingSE = OnPlayTypingSE;

        this.m_isInitialized = true;
        return true;
    }

    // サウンドプラグインの後始末
    private void FinalizePlugin()
    {
        if( this.m_isInitialized == false ) {
            return;
        }

        SoundUtil.SdSoundSystem_Release();

        msgMng.onPlayTypingSE = null;
        this.m_isInitialized = false;
    }

    public Dictionary<string, AudioClipInfo> audioDict { get { return audioClips; } }

    // BGMの主音量
    public float BGMVolume
    {
        get
        {
            return this.volumes[eSOUNDKIND.BGM];
        }
        set
        {
            this.volumes[eSOUNDKIND.BGM] = Mathf.Clamp01(value);
            this.SetVolumeAllUnit( SOUND_FAST_FADE_IN_MS );
        }
    }

    // ジングルの主音量
    public float JingleVolume
    {
        get
        {
            return this.volumes[eSOUNDKIND.JINGLE];
        }
        set
        {
            this.volumes[eSOUNDKIND.JINGLE] = Mathf.Clamp01(value);
            this.SetVolumeAllUnit( SOUND_FAST_FADE_IN_MS );
        }
    }

    // SEの主音量
    public float SEVolume
    {
        get
        {
            return this.volumes[eSOUNDKIND.SE];
        }
        set
        {
            this.volumes[eSOUNDKIND.SE] = Mathf.Clamp01(value);
            this.SetVolumeAllUnit( SOUND_FAST_FADE_IN_MS );
        }
    }

    // 最後に再生指定したBGMのタグ
    public string latestPlayBGMTag { get; private set; }

    // サウンドプラグインのスモールテスト
    [ContextMenu( "DebugOutput_Unit" )]
    private void DebugOutput_Unit()
    {
        string output = string.Empty;

        int index = 0;

        foreach (KeyValuePair< int, Unit > xkv in this.dictUnit )
        {
            output = output + "//---------------------------------------------" + "\n";
            output = output + "num : " + index;
            output = output + xkv.Value.audioInfo.ToString() + "\n";

            index++;
        }
    }

    /// <summary>
    /// BGMプレロード処理
    /// シーンから呼び出される
    /// </summary>
    /// <param name="kind"></param>
    public void Preload(eSOUND_PRELOAD_KIND kind)
    {
        Dictionary<eSOUND_PRELOAD_KIND, SceneUnitContainer> dict = dictPreloadContainer;

        if(dict.ContainsKey(kind) == false)
        {
            SceneUnitContainer container = new SceneUnitContainer();
            dict.Add(kind, container);
        }

        SceneUnitContainer target = dict[kind];

        target.AddFromSceneKind(kind);
    }

    /// <summary>
    /// BGMプレロード処理
    /// シーンから呼び出される
    /// labelに指定されたサウンドのみをロードする
    /// </summary>
    /// <param name="kind"></param>
    /// <param name="label"></param>
    public void Preload(eSOUND_PRELOAD_KIND kind, string label)
    {
        Dictionary<eSOUND_PRELOAD_KIND, SceneUnitContainer> dict = dictPreloadContainer;

        if (dict.ContainsKey(kind) == false)
        {
            SceneUnitContainer container = new SceneUnitContainer();
            dict.Add(kind, container);
        }

        SceneUnitContainer target = dict[kind];
        target.Add(label);
    }

    /// <summary>
    /// BGM解放処理
    /// シーンから呼び出される
    /// </summary>
    /// <param name="kind"></param>
    public void PreloadUnload(eSOUND_PRELOAD_KIND kind)
    {
        Dictionary<eSOUND_PRELOAD_KIND, SceneUnitContainer> dict = dictPreloadContainer;

        if(dict.ContainsKey(kind) == false)
        {
            return;
        }

        dict[kind].RemoveAll();
    }

    /// <summary>
    /// サウンド設定の書き出し
    /// soundparam.txt
    /// </summary>
    [ContextMenu("Param")]
    public void OutputParam()
    {
        // アプリの外部、ドキュメントにあった場合
        string external_directory = ExternalUtil.CreateFullpath(this.parameterDirectorypath, eLOAD_PATH.DOCUMENT, false);

        AssetUtil.CreateDirectory(external_directory);

        string paramText = NTerrain.Param.SoundParam.ToText(this);
        AssetUtil.CreateTextFile(external_directory + this.parameterFilename, paramText, false);
    }

    /// <summary>
    /// サウンド設定の再読み込み
    /// </summary>
    /// <returns></returns>
    [ContextMenu("ReloadParam")]
    public Coroutine ReloadParam()
    {
        if(this.parameterNowLoading == true)
        {
            return null;
        }

        string filepath = this.parameterDirectorypath + this.parameterFilename + ".txt";

        if(ExternalUtil.IsExist(filepath, eLOAD_PATH.DOCUMENT) == false)
        {
            return null;
        }

        this.parameterNowLoading = true;
        return CoroutineMng.Start(Cor_ReloadParam(filepath));
    }

    /// <summary>
    /// サウンド設定のロード コルーチン
    /// </summary>
    /// <param name="filepath"></param>
    /// <returns></returns>
    private IEnumerator Cor_ReloadParam(string filepath)
    {
        ExternalRequest req = ExternalMng.instance.LoadAssetWWW(filepath, 30, eLOAD_PATH.DOCUMENT);

        while(req.IsLoaded() == false)
        {
            yield return 0;
        }

        NTerrain.Param.SoundParam soundParam = new NTerrain.Param.SoundParam(req.text);

        this.ReloadFromParam(soundParam);

        // 最後にリクエストを開放
        this.parameterNowLoading = false;
        ExternalMng.instance.Unload(req);
    }

    /// <summary>
    /// パラメータ適用
    /// </summary>
    /// <param name="param"></param>
    private void ReloadFromParam(NTerrain.Param.SoundParam param)
    {
        if(param == null)
        {
            return;
        }

        if(param.list == null)
        {
            return;
        }

        Dictionary<string, AudioClipInfo> dict = this.audioDict;

        // 大きさを更新
        this.masterVolume = param.masterVolume;
        this.BGMVolume = param.bgmVolume;
        this.JingleVolume = param.jingleVolume;
        this.SEVolume = param.seVolume;

        foreach(NTerrain.Param.SoundParam.ListParam xdata in param.list)
        {
            if(xdata.soundTag == null)
            {
                continue;
            }

            // 指定のものが入っているなら更新
            if(dict.ContainsKey(xdata.soundTag) == true)
            {
                AudioClipInfo info = dict[xdata.soundTag];
                if(info != null)
                {
                    info.volume = xdata.volume;
                }
            }
        }
    }

    public List<AudioClipInfo> GetBGMAudioClips(bool sort = false)
    {
        return this.GetAudioClips(eSOUNDKIND.BGM, sort);
    }

    public List<AudioClipInfo> GetJingleAudioClips(bool sort = false)
    {
        return this.GetAudioClips(eSOUNDKIND.JINGLE, sort);
    }

    public List<AudioClipInfo> GetSEAudioClips(bool sort = true)
    {
        return this.GetAudioClips(eSOUNDKIND.SE, sort);
    }

    private List<AudioClipInfo> GetAudioClips(eSOUNDKIND kind, bool sort = true)
    {
        //audioClipsは /Resources/Sound/ から作成されたaudioClip情報
        //sheet_sound,sheet_sound_idは比較対象

        List<AudioClipInfo> list = new List<AudioClipInfo>();

        Dictionary<string, entitySound> soundDic = dbSound.instance.m_dict;

        foreach (KeyValuePair<string, entitySound> item in soundDic)
        {
            if (item.Value.kind == kind)
            {
                foreach (KeyValuePair<string, AudioClipInfo> item2 in audioClips)
                {
                    if (item.Value.filename == item2.Value.resourcePath)
                    {
                        list.Add(item2.Value);
                        break;
                    }
                }
            }
        }

        if (list.Count <= 0)
        {
            return null;
        }

        if (sort)
        {
            list.Sort((x, y) => x.resourcePath.CompareTo(y.resourcePath));
        }

        return list;
    }

    public int GetJingleRefCnt()
    {
        return this.JingleRefCnt;
    }

    public void AddJingleRefCnt()
    {
        this.JingleRefCnt++;
    }

    public void SubJingleRefCnt()
    {
        this.JingleRefCnt--;
    }

    private void ReleaseJingleRef(Unit unit)
    {
        if(unit.IsJingle() == true)
        {
            this.SubJingleRefCnt();

            // ジングル再生が終わったらnowPlayingJingleをリセット
            if(this.IsJingle(true) == false)
            {
                this.nowPlayingJingle = false;
            }
        }
    }

    public bool IsJingle(bool includeFade = true)
    {
        if (includeFade)
        {
            return (this.JingleRefCnt > 0);
        }
        return this.nowPlayingJingle;
    }

    // bgmTagで指定したBGMが再生中かどうか
    public bool CheckPlayingBGMTag(string bgmTag)
    {
        return string.Equals(bgmTag, this.latestPlayBGMTag);
    }

    // BGMをフェードアウト中
    public bool IsBGMFadeout()
    {
        return fadeState == eBGMFadeState.FadeOut;
    }

    // Main
    #region -------------------------- Call From EngineD
    /// <summary>
    ///
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        this.InitializePlugin();

        //主音量(基本,楽曲,SE)
        this.masterVolume = 1.0f;
        this.volumes.Add(eSOUNDKIND.BGM, 0.5f);
        this.volumes.Add(eSOUNDKIND.JINGLE, 0.5f);
        this.volumes.Add(eSOUNDKIND.SE, 0.5f);
        this.names.Add(eSOUNDSCENE.JINGLE, "JINGLE");
        this.names.Add(eSOUNDSCENE.SE, "SE");
        this.names.Add(eSOUNDSCENE.BATTLE, "BATTLE");
        this.names.Add(eSOUNDSCENE.TOWN, "TOWN");
        this.names.Add(eSOUNDSCENE.QUEST, "QUEST");
        this.names.Add(eSOUNDSCENE.MAP, "MAP");

        //SE
        Register("seCOMMAND", true, eSOUNDKIND.SE, eSOUNDLOADTYPE.TOTAL, "sound/se/sy_kettei.akb.bytes", true);
    }

    /// <summary>
    ///
    /// </summary>
    public IEnumerator Start()
    {
        yield return CoroutineMng.Start(this.LoadFromDB());
		Preload(eSOUND_PRELOAD_KIND.OPENING);
		yield return 0;
    }

    /// <summary>
    /// DBからのコールバック
    /// </summary>
    private IEnumerator LoadFromDB()
    {
        while(dbSound.instance.isInitialized == false)
        {
            yield return 0;
        }
        while(dbSoundId.instance.isInitialized == false)
        {
            yield return 0;
        }
        while (dbSoundRegist.instance.isInitialized == false)
        {
            yield return 0;
        }

        Dictionary<string, entitySoundId> dict = dbSoundId.instance.m_dict;
        if( dict != null )
        {
            foreach(KeyValuePair<string, entitySoundId> pair in dict)
            {
                entitySound soundBaseData = dbSound.instance.Get(pair.Value.filename);
                // m_strRedirectIdがnullや空文字で返ってくるのでロードとの命名に対する統一性が確認できない -> sheet_sound.filenameと結び付ける
                if (soundBaseData == null)
                {
                    // 登録は可能だがいつのボイスなんだか把握するのめんどいので.
                    continue;
                }

                this.Register(pair.Key, pair.Value.play, soundBaseData.kind, soundBaseData.loadType, pair.Value.filename, soundBaseData.IsIncludeApp());
            }
        }

        //sheet_sound.filenameにしかないものを登録
        //ex.cv_0023_07.akb,mblbgm0022.akb,se_out_bgm.akb
        Dictionary<string, entitySound> soundDict = dbSound.instance.m_dict;
        Dictionary<string, entitySoundId> soundIdDict = dbSoundId.instance.m_dict;
        if (soundDict != null && soundIdDict != null)
        {
            foreach (KeyValuePair<string, entitySound> item in soundDict)
            {
                bool isExist = false;
                foreach (KeyValuePair<string, entitySoundId> item2 in soundIdDict)
                {
                    if (item.Value.filename == item2.Value.filename)
                    {
                        isExist = true;
                        break;
                    }
                }

                if (!isExist)
                {
                    this.Register(item.Key, true, item.Value.kind, item.Value.loadType, item.Value.filename, item.Value.IsIncludeApp());
                }
            }
        }

        this.ReloadParam();

        yield return 0;
    }

    #endregion

    #region -------------------------- Call From Other System

    /// <summary>
    /// アプリ停止
    /// </summary>
    /// <param name="pause"></param>
    public void OnApplicationPause(bool pause)
    {
        if(pause)
        {
            SoundUtil.SdSoundSystem_Suspend();
        }
        else
        {
            SoundUtil.SdSoundSystem_Resume();
        }
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="clipKey"></param>
    /// <param name="play"></param>
    /// <param name="kind"></param>
    /// <param name="loadType"></param>
    /// <param name="resourcePath"></param>
    public void Register(string clipKey, bool play, eSOUNDKIND kind, eSOUNDLOADTYPE loadType, string resourcePath, bool isIncludeApp)
    {
        if (clipKey == null)
        {
            return;
        }
        
        if(this.audioClips.ContainsKey(clipKey) == true)
        {
            this.audioClips.Remove(clipKey);
        }

        this.audioClips.Add(clipKey, new AudioClipInfo(clipKey, play, kind, loadType, resourcePath, isIncludeApp));
    }

    //============================================================
    /**
     *
     */
    //============================================================
    private int EntrySound( AudioClipInfo audioInfo, bool resume = true )
    {
        int soundID = -1;

        if( this.ignorePlay == true ) {
            return soundID;
        }

        bool soundPlay = audioInfo.IsBGM();

        if( resume == false && audioInfo.IsBGM() && audioInfo.IsPlay() ) {
            soundPlay = false;
            int lastID = audioInfo.GetLatestSoundID();
            Stop( lastID, SOUND_FAST_FADE_OUT_MS, true );
        }

        if( soundPlay == false ) {
            soundID = audioInfo.PlaySound( false );
        }
        else {
            soundID = audioInfo.PlaySound( true );
        }

        Unit unit = null;

        if( soundID >= 0 ) {
            if( this.dictUnit.ContainsKey( soundID ) == false ) {
                unit = new Unit( audioInfo, soundID );
                this.dictUnit.Add( soundID, unit );
            }
            else {
                unit = this.dictUnit[soundID];
            }
        }

        return soundID;
    }

    private void Update()
    {
        // 消してしまった際のDictionaryのダミーの削除と、pause処理
        this.tempDictUnitRemoveList.Clear();

        Dictionary<int, Unit>.Enumerator it = this.dictUnit.GetEnumerator();

        while(it.MoveNext() == true)
        {
            if(it.Current.Value.IsExist() == false)
            {
                // 削除しないといけないもの
                this.tempDictUnitRemoveList.Add(it.Current.Key);

                // ジングルならリファレンスのカウントをデクリメント
                this.ReleaseJingleRef(it.Current.Value);

                //実質解放処理
                it.Current.Value.Destroy();
            }
        }

        it.Dispose();

        // 削除処理
        if(this.tempDictUnitRemoveList.Count > 0)
        {
            this.tempDictUnitRemoveList.ForEach(
                (x) =>
                {
                    this.dictUnit.Remove(x);
                });
        }
    }

    private Unit GetPeekBGMUnit()
    {
        if( this.dictUnit.ContainsKey( this.stackBGM.peek.soundId ) == true ) {
            return this.dictUnit[this.stackBGM.peek.soundId];
        }

        return null;
    }

    /// <summary>
    /// 全ての再生を停止
    /// </summary>
    public void StopAll()
    {
        Dictionary<int, Unit>.Enumerator it = this.dictUnit.GetEnumerator();

        while(it.MoveNext() == true)
        {
            this.Stop(it.Current.Value.soundID, -1);
        }

        it.Dispose();
    }

    /// <summary>
    /// 停止
    /// </summary>
    /// <param name="soundID"></param>
    /// <param name="fadoutMS"></param>
    /// <param name="immediate"></param>
    public void Stop(int soundID, int fadeoutMS = -1, bool immediate = false)
    {
        this.Stop_Inner(soundID, fadeoutMS, immediate, true);
    }

    private void Stop_Inner(int soundID, int fadeoutMS = -1, bool immediate = false, bool remove = true)
    {
        if(immediate == true)
        {
            if(this.dictUnit.ContainsKey(soundID) == true)
            {
                Unit unit = this.dictUnit[soundID];

                SoundUtil.SdSoundSystem_SoundCtrl_Stop(soundID, 0);
                unit.Destroy();
                this.dictUnit.Remove(soundID);
                this.ReleaseJingleRef(unit);
            }
        }
        else
        {
            StartCoroutine(Cor_Stop(soundID, fadeoutMS, remove));
        }
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="soundID"></param>
    /// <param name="fadeoutMS"></param>
    /// <param name="immediate"></param>
    private IEnumerator Cor_Stop(int soundID, int fadeoutMS, bool remove)
    {
        int fade = fadeoutMS;

        if(this.dictUnit.ContainsKey(soundID))
        {
            Unit unit = this.dictUnit[soundID];
            if(fade < 0)
            {
                fade = (int)(unit.GetFadeOutSec() * 1000);
            }
            unit.Pause(fade);

            yield return new WaitForSeconds(fade * 0.001f);

            unit.Stop(-1);

            if(remove == true)
            {
                if(this.dictUnit.Remove(soundID) == true)
                {
                    this.ReleaseJingleRef(unit);
                }
            }
        }
    }

    /// <summary>
    /// ポーズ
    /// </summary>
    /// <param name="soundID"></param>
    /// <param name="fadeMS">Fade ms.</param>
    public void Pause(int soundID, int fadeMS = -1)
    {
        if(this.dictUnit.ContainsKey(soundID) == true)
        {
            this.dictUnit[soundID].Pause(fadeMS);
        }
    }

    /// <summary>
    /// 再開
    /// </summary>
    /// <param name="soundID"></param>
    public void Resume(int soundID, bool ignoreMute = false, int fadems = -1)
    {
        if(this.dictUnit.ContainsKey(soundID) == true)
        {
            Unit unit = this.dictUnit[soundID];

            if(ignoreMute == true)
            {
                unit.Play(this.masterVolume * this.volumes[unit.kind] * unit.audioInfo.volume, fadems);
            }
            else
            {
                unit.Play(this.masterVolume * this.volumes[unit.kind] * unit.audioInfo.volume * this.muteVolumeFactor * this.GetKindMuteFactor(unit.kind), fadems);
            }
        }
    }

    #region -------------------------- Call From DEBUG

    /// <summary>
    ///
    /// </summary>
    /// <param name="soundID"></param>
    public bool IsPlaying(int soundID)
    {
        if(this.dictUnit.ContainsKey(soundID) == true)
        {
            Unit unit = this.dictUnit[soundID];
            return unit.IsExist();
        }
        else
        {
            return false;
        }
    }
    #endregion

    /// <summary>
    /// ラベルからいま再生中かどうか
    /// </summary>
    /// <param name="soundLabel"></param>
    /// <returns></returns>
    public bool IsPlaying(string soundLabel)
    {
        foreach(KeyValuePair<int, Unit> pair in this.dictUnit)
        {
            if(string.Equals(pair.Value.audioInfo.label, soundLabel) == true)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 再生中のBGMがあるか
    /// </summary>
    /// <returns></returns>
    public bool IsPlayingBGM()
    {
        return this.IsPlaying(this.playingBGMSoundId);
    }

    /// <summary>
    /// 開始したか
    /// </summary>
    /// <param name="soundID"></param>
    /// <returns></returns>
    public bool IsStart(int soundID)
    {
        if(this.dictUnit.ContainsKey(soundID) == true)
        {
            Unit unit = this.dictUnit[soundID];
            return unit.IsStart();
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// BGM push
    /// </summary>
    /// <param name="resume">true で前回の曲の続きを再生</param>
    public void PushBGM(string label, eSOUNDSCENE _THIS_UNNECESSARY_VALIABLES_, bool resume = true, int fadeMS = SOUND_MUTE_MS)
    {
        AudioClipInfo info = null;

        if( label == null || this.audioClips.ContainsKey( label ) == false ) {
            return;
        }

        this.latestPlayBGMTag = label;
        info = this.audioClips[label];

        this.PreEntryUnit(info);

        StartCoroutine(Cor_PlayBGM( info, _THIS_UNNECESSARY_VALIABLES_, true, resume, true, fadeMS ));
    }

    public void PushBGM(string label, bool resume = true, int fadeMS = SOUND_MUTE_MS)
    {
        this.PushBGM(label, eSOUNDSCENE.MAP, resume, fadeMS);
    }

    public void SwapBGM(string label, eSOUNDSCENE _THIS_UNNECESSARY_VALIABLES_, bool resume = true, bool stackUndo = true, int fadeMS = SOUND_MUTE_MS)
    {
        AudioClipInfo info = null;

        if( label == null || this.audioClips.ContainsKey( label ) == false ) {
            return;
        }

        this.latestPlayBGMTag = label;
        info = this.audioClips[label];

        this.PreEntryUnit(info);

        StartCoroutine(Cor_PlayBGM( info, _THIS_UNNECESSARY_VALIABLES_, false, resume, stackUndo, fadeMS ));
    }

	public void SwapBGM(string label, bool resume = true, bool stackUndo = true, int fadeMS = SOUND_MUTE_MS)
    {
        this.SwapBGM(label, eSOUNDSCENE.MAP, resume, stackUndo, fadeMS);
    }

    public void UndoSwapBGM(bool resume = true)
    {
        if( this.stackBGMLabel.IsStacked() == true ) {
            string label = this.stackBGMLabel.Pop();
            this.SwapBGM( label, eSOUNDSCENE.MAP, resume, true, SOUND_MUTE_MS );
        }
    }

    /// <summary>
    ///
    /// </summary>
    private IEnumerator Cor_PlayBGM(AudioClipInfo info, eSOUNDSCENE _THIS_UNNECESSARY_VALIABLES_, bool push, bool resume, bool stackUndo, int fadeMS)
    {
        m_nowBGMFadeoutMS = fadeMS;

        if (info.isLoaded == false)
        {
            Coroutine coroutine = info.Load();
            if (coroutine != null)
            {
                yield return coroutine;
            }
        }

        if( stackUndo == true ) {
            Unit unit = this.GetPeekBGMUnit();
            if( unit != null && unit.audioInfo != null ) {
                this.stackBGMLabel.Push( unit.audioInfo.label );
            }
        }

        int soundID = this.EntrySound(info, resume);

        if (push)
        {
            StackInfo stackInfo = new StackInfo();
            stackInfo.soundLabel = info.label;
            stackInfo.soundId = soundID;
            stackBGM.Push(stackInfo);
        }
        else
        {
            if (stackBGM.Count <= 0)
            {
                //スタックに何もない場合は、pushする
                StackInfo stackInfo = new StackInfo();
                stackInfo.soundLabel = info.label;
                stackInfo.soundId = soundID;
                stackBGM.Push(stackInfo);
            }
            else
            {
                StackInfo stackInfo = new StackInfo();
                stackInfo.soundLabel = info.label;
                stackInfo.soundId = soundID;
                stackBGM.Swap(stackInfo);
            }
        }

        this.ChangeBGM( soundID, push );
    }

    private void ChangeBGM( int soundID, bool push )
    {
        if( fadeState != eBGMFadeState.FadeIn && fadeState != eBGMFadeState.FadeOut )
        {
            fadeState = eBGMFadeState.FadeOut;
            StartCoroutine( Cor_BGMChangeToPeek() );
        }
    }

    private void ResumeBGM()
    {
        if( fadeState != eBGMFadeState.FadeIn && fadeState != eBGMFadeState.FadeOut ) {
            fadeState = eBGMFadeState.FadeOut;
            StartCoroutine( Cor_BGMChangeToPeek() );
        }
    }

    private void ChangePopBGM( bool resume )
    {
        StackInfo cache = this.stackBGM.peek;

        if(this.stackBGM.isEmpty == false)
        {
            this.stackBGM.Pop();
        }

        if( resume == false ) {
            string prevLabel = this.stackBGM.peek.soundLabel;
            SwapBGM( prevLabel, false, true, SOUND_MUTE_MS );
            return;
        }

        if( cache != null && this.stackBGM.peek != null && cache.soundLabel == this.stackBGM.peek.soundLabel ) {
            // 以前と同じBGMなので番号上書き & 演奏中止
            Stop( this.stackBGM.peek.soundId, -1, true );
            this.stackBGM.peek.soundId = cache.soundId;
        }
        else {
            if( fadeState != eBGMFadeState.FadeIn && fadeState != eBGMFadeState.FadeOut ) {
                fadeState = eBGMFadeState.FadeOut;
                StartCoroutine( Cor_BGMChangeToPeek() );
            }
        }
    }

    private YieldInstruction TestBGMPause(int soundId, int fadeMS = SOUND_MUTE_MS)
    {
        this.bgmFade = true;
        this.Pause(soundId, fadeMS);
        return this.StartCoroutine(this.WaitForFade(fadeMS * 0.001f));
    }

    private YieldInstruction TestBGMResume(int soundId)
    {
        this.bgmFade = true;
        this.Resume(soundId, false, -1);
        return this.StartCoroutine(this.WaitForFade(SOUND_UNMUTE_MS * 0.001f));
    }

    private IEnumerator WaitForFade(float fadeSec)
    {
        yield return new WaitForSeconds(fadeSec);

        // BGM鳴動中待ちフラグ解除
        this.bgmFade = false;
    }

    /// <summary>
    ///
    /// </summary>
    private IEnumerator Cor_BGMChangeToPeek()
    {
        eBGMPlayState saveState = this.playState;

        do
        {
            // スタックがある
            if(this.stackBGM.isEmpty == false)
            {
                this.canPlayJingle = false;

                if( this.IsStart( this.playingBGMSoundId ) == true && SoundUtil.SdSoundSystem_SoundCtrl_IsPaused( this.playingBGMSoundId ) == 0 ) {
                    // BGM鳴動中処理
                    yield return this.TestBGMPause(this.playingBGMSoundId, this.m_nowBGMFadeoutMS);
                }

                // GCを行わないならnoGC = trueで呼ぶ.
                // Next/Prevでの曲のプレビュー再生再開時に、演奏中に、再生が止まるように鳴るのでGCが原因かつ、Soundが古いやつを
                // Stopしてないのが原因だと思うので、ちゃんとStopしてGCを呼ぶように仕様を変更した（のでGCはfalseで普通は呼ぶ)
                if (!noGC)
				{
					//GCを回すタイミング見直し
					SystemUtil.GC_SoundOff();
				}


                //ジングル中なら待つ
                while(true)
                {
                    bool waitJingle = false;

                    this.canPlayJingle = true;

                    while(this.IsJingle() == true)
                    {
                        waitJingle = true;
                        yield return 0;
                    }

                    this.canPlayJingle = false;

                    if(waitJingle == true)
                    {
                        yield return new WaitForSeconds(SOUND_MUTE_MS * 0.001f);
                    }

                    if(this.IsJingle() == false)
                    {
                        break;
                    }
                }

                if( this.stackBGM.isEmpty == false
                    && SoundUtil.SdSoundSystem_SoundCtrl_IsExist( this.stackBGM.peek.soundId ) != 0 ) {
                    this.playingBGMSoundId = this.stackBGM.peek.soundId;

                    saveState = this.playState;
                    if( this.playState == eBGMPlayState.Play ) {
                        // ポップアップ等がスタックしてる場合はBGMは一時停止状態で再開
                        yield return this.TestBGMResume( this.stackBGM.peek.soundId );
                        this.canPlayJingle = true;
                    }
                }
            }
            else
            {
                this.canPlayJingle = false;

                // BGM鳴動中処理
                yield return this.TestBGMPause(this.playingBGMSoundId, this.m_nowBGMFadeoutMS);

                this.canPlayJingle = true;

                // 非演奏
                this.playingBGMSoundId = -1;
            }

            if( this.stackBGM.isEmpty == true && playingBGMSoundId < 0 && saveState == this.playState )
            {
                break;
            }

            yield return 0;
        } while( this.playingBGMSoundId != this.stackBGM.peek.soundId || saveState != this.playState );

        this.canPlayJingle = true;

        if( this.stackBGM.isEmpty ) {
            fadeState = eBGMFadeState.None;
        }
        else {
            fadeState = eBGMFadeState.Playing;
        }

        m_nowBGMFadeoutMS = SOUND_MUTE_MS;

        yield break;
    }

    /// <summary>
    ///
    /// </summary>
    [ContextMenu("DebugOutput")]
    private void DebugOutput()
    {
        string output = string.Empty;

        Unit unit = this.dictUnit[this.playingBGMSoundId];

        if(unit == null)
        {
            output = "unit is null";
        }
        else
        {
            output = output + "isPlay : " + unit.audioInfo.IsPlay() + "\n";
            output = output + "label : " + unit.audioInfo.label + "\n";
            output = output + "isExist : " + SoundUtil.SdSoundSystem_SoundCtrl_IsExist(unit.soundID) + "\n";
            output = output + "isPaused : " + SoundUtil.SdSoundSystem_SoundCtrl_IsPaused(unit.soundID) + "\n";
        }
    }

    [ContextMenu("P&P BGM")]
    private void PushAndPlayBGM()
    {
        PushBGM("bgmSHIP", true, SOUND_MUTE_MS);
        PlayBGM();
    }

	[ContextMenu("SetPlay")]
	/// <summary>
	/// BGMの再生を開始する
	/// </summary>
    public void PlayBGM()
    {
        if( this.playState == eBGMPlayState.Play ) {
            return;
        }

        this.playState = eBGMPlayState.Play;

        this.ResumeBGM();
    }

	[ContextMenu("SetStop")]
	/// <summary>
	/// BGMの再生を停止する
	/// </summary>
    public void StopBGM()
    {
        if( this.playState == eBGMPlayState.Stop ) {
            return;
        }

        this.playState = eBGMPlayState.Stop;

        this.ResumeBGM();
    }

    private IEnumerator PopStackBGM(bool resume)
    {
        if( this.stackBGM.isEmpty ) {
            yield break;
        }

        this.ChangePopBGM( resume );
    }

	/// <summary>
	/// BGMスタックを1つbackする。この状態でPlay中なら、前の曲が再生される。
	/// </summary>
	public void PopBGM(bool resume = true)
    {
        this.StartCoroutine( this.PopStackBGM( resume ) );
    }

	/// <summary>
	/// BGMを一時停止する。
	/// StopBGMと異なり、再開する際はPlayBGMのタイミングとなる。
	/// </summary>
    public void PauseBGM(int fadeMS = -1)
    {
        if( this.stackBGM.isEmpty == false ) {
            playState = eBGMPlayState.Stop;
            Pause( this.stackBGM.peek.soundId, fadeMS );
        }
    }

	/// <summary>
	/// タイトルBGMが鳴っていたらポーズする
	/// </summary>
    public void PauseTitleBGM()
    {
        this.isTitleBGM = this.IsPlayingBGM() && (this.latestPlayBGMTag == "bgmTITLE");

        if(this.isTitleBGM == true)
        {
            this.PauseBGM();
        }
    }

	/// <summary>
	/// タイトルBGMが鳴っていたあと、ポーズされていたら再開する
	/// </summary>
    public void ResumeTitleBGM()
    {
        if(this.isTitleBGM == true)
        {
            PlayBGM();
            this.isTitleBGM = false;
        }
    }

    public Coroutine PlayJingle( string label, bool force = false, bool afterBGMPop = false, string afterPlayBGMLabel = null )
    {
        if( force == true || this.IsJingle() == false ) {
            AudioClipInfo info = null;

            if( label == null || this.audioClips.ContainsKey( label ) == false ) {
                return null;
            }

            info = this.audioClips[label];

            this.PreEntryUnit(info);

            this.AddJingleRefCnt();

            return StartCoroutine( Cor_PlayJingle( info, force, afterBGMPop, afterPlayBGMLabel ) );
        }

        return null;
    }

    private IEnumerator Cor_PlayJingle( AudioClipInfo info, bool force, bool afterBGMPop, string afterPlayBGMLabel )
    {
        if (info.isLoaded == false)
        {
            Coroutine coroutine = info.Load();

            if (coroutine != null)
            {
                yield return coroutine;
            }
        }

        int soundID = EntrySound( info );

        if( soundID <= 0 )
        {
            this.SubJingleRefCnt();
            yield break;
        }

        while( bgmFade == true ) {
            yield return 0;
        }

        //フェードアウト前にジングルの準備処理
        yield return 0;

        TestBGMPause( this.playingBGMSoundId, JINGLE_BGM_FADE_OUT_MS ); //BGMフェードアウト開始

        // 強制再生フラグがONの場合はジングル待ちなしで優先再生するように.
        if (force == false)
        {
            while( this.canPlayJingle == false ) {
                yield return 0;
            }
        }

        yield return new WaitForSeconds( .8f );

        if( soundID >= 0 ) {
            this.nowPlayingJingle = true;   // ジングル再生中はunloadされないように
            Resume( soundID, true, -1 );
        }

        if( afterPlayBGMLabel != null ) {
            this.PushBGM( afterPlayBGMLabel, true, 1100 );
        }
        else
        if( afterBGMPop ) {
            this.ChangePopBGM( false );
        }
        else {
            this.ResumeBGM();
        }
    }

    public void StopJingle( int fadeoutMS = -1 , bool immediate = false )
    {
        foreach( KeyValuePair<int, Unit> kv in new List<KeyValuePair<int, Unit>>( this.dictUnit ) ) {
            if( kv.Value.IsJingle() == true ) {
                this.Stop_Inner( kv.Value.soundID, fadeoutMS, immediate, false );
            }
        }
    }

    public bool IsValidId( int soundId )
    {
        return soundId > -1;
    }

    public int PlaySE( string label, float delay = -1, float fadesec = -1)
    {
        if( this.IsJingle() == true ) {
            return -1;
        }

        AudioClipInfo info = null;

        if( label == null || this.audioClips.ContainsKey( label ) == false ) {
            return -1;
        }

        info = this.audioClips[label];

        this.PreEntryUnit(info);

        int soundID = -1;

        if( info.isLoaded == true ) {
            soundID = EntrySound( info, false );
        }

        this.StartCoroutine( Cor_PlaySE( info, delay, fadesec, soundID ) );

        return soundID;
    }

    private IEnumerator Cor_PlaySE( AudioClipInfo info, float delay, float fadesec, int soundID )
    {
        if( soundID <= -1 ) {
            Coroutine co = info.Load();

            if( co != null ) {
                yield return co;
            }

            soundID = EntrySound( info );
        }

        if( delay >= 0 ) {
            yield return new WaitForSeconds( delay );
        }

        // 1frame前に同じキーでの音声再生をしていたら無視
        if( this.stackHistorySE.IsStacked() == true ) {
            SoundHistoryInstance latestHistory = this.stackHistorySE.Peek();
            if( latestHistory.label == info.label && latestHistory.playFrameCount == Time.frameCount ) {
                yield break;
            }
        }

        // 新規で鳴らすので履歴に追加
        SoundHistoryInstance history = new SoundHistoryInstance();
        history.label = info.label;
        history.playFrameCount = Time.frameCount;
        this.stackHistorySE.Push( history );

        int fadems = (int)(fadesec * 1000);
        Resume( soundID, false, fadems );
    }

    /// <summary>
    /// サウンド再生スレッドにサウンドを入れてスレッドに状況を知らせてあげる
    /// </summary>
    /// <param name="info"></param>
    private void PreEntryUnit(AudioClipInfo info)
    {
        if(info != null)
        {
            info.PreLoad();
        }
    }

    /// <summary>
    /// 1ショット鳴動
    /// </summary>
    /// <param name="label">Label.</param>
    public void PlaySEOneShotBySec( string label, float sec, int fadeoutMS = SOUND_FAST_FADE_OUT_MS )
    {
        AudioClipInfo info = null;

        if( label == null || this.audioClips.ContainsKey( label ) == false ) {
            return;
        }

        info = this.audioClips[label];

        this.PreEntryUnit(info);

        StartCoroutine( this.Cor_PlaySEOneShotBySec( info, sec, fadeoutMS ) );
    }

    private IEnumerator Cor_PlaySEOneShotBySec( AudioClipInfo info, float sec, int fadeoutMS )
    {
        float startTime = Time.realtimeSinceStartup;

        while( Time.realtimeSinceStartup - startTime < sec ) {
            if (info.isLoaded == false)
            {
                Coroutine coroutine = info.Load();

                if (coroutine != null)
                {
                    yield return coroutine;
                }
            }

            int soundID = EntrySound( info );
            Resume( soundID);

            yield return new WaitForSeconds( sec );

            this.Stop( soundID, fadeoutMS );
        }

    }

    /// <summary>
    ///
    /// </summary>
    public void OnApplicationQuit()
    {
        this.Dispose();
    }

    /// <summary>
    ///
    /// </summary>
    public override void OnDestroy()
    {
        this.Dispose();

        base.OnDestroy();
    }

    #endregion

    #region -------------------------- LocalMethodZone

    /// <summary>
    ///
    /// </summary>
    private void Dispose()
    {
        this.FinalizePlugin();
    }

    /// <summary>
    /// マスター音量を設定する
    /// <param>volume : 0.0f ~ 1.0f</param>
    /// </summary>
    public void SetMasterVolume(float volume)
    {
        this.masterVolume = Mathf.Clamp01(volume);

        this.SetVolumeAllUnit( SOUND_MUTE_MS );
    }

    /// <summary>
    ///
    /// </summary>
    /// <returns></returns>
    public bool IsMute()
    {
        return this.muteVolumeFactor == 0;
    }

    /// <summary>
    ///
    /// </summary>
    public void Mute()
    {
        this.muteVolumeFactor = 0;

        this.SetVolumeAllUnit( SOUND_MUTE_MS );
    }

    /// <summary>
    /// 曲の種類ごとにミュートする
    /// </summary>
    /// <param name="kind">Kind.</param>
    public void Mute( eSOUNDKIND kind, bool isExclude )
    {
        this.SetKindMuteFactor( kind, isExclude, 0.0f );
        this.SetVolumeAllUnit( kind, isExclude, SOUND_MUTE_MS );
    }

    /// <summary>
    ///
    /// </summary>
    public void Unmute()
    {
        this.muteVolumeFactor = 1.0f;

        this.SetVolumeAllUnit( SOUND_UNMUTE_MS );
    }

    /// <summary>
    /// 曲の種類ごとにアンミュートする
    /// </summary>
    /// <param name="kind">Kind.</param>
    public void Unmute( eSOUNDKIND kind, bool isExclude )
    {
        this.muteVolumeFactor = 1.0f;
        this.SetKindMuteFactor( kind, isExclude, 1.0f );
        this.SetVolumeAllUnit(kind, isExclude, SOUND_UNMUTE_MS);
    }

    private void SetKindMuteFactor(eSOUNDKIND kind, bool isExclude, float factor)
    {
        foreach(eSOUNDKIND k in this.volumes.Keys)
        {
            if((k == kind) != isExclude)
            {
                this.kindMuteFactors[k] = factor;
            }
        }
    }

    private float GetKindMuteFactor(eSOUNDKIND kind)
    {
        float factor;
        return this.kindMuteFactors.TryGetValue(kind, out factor) ? factor : 1.0f;
    }

    /// <summary>
    ///
    /// </summary>
    public void ForceApplyVolume()
    {
        this.SetVolumeAllUnit( SOUND_MUTE_MS );
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="msec"></param>
    private void SetVolumeAllUnit(int msec)
    {
        foreach(var item in this.dictUnit)
        {
            float volume = this.masterVolume * this.volumes[item.Value.kind] * item.Value.audioInfo.volume * this.muteVolumeFactor * this.GetKindMuteFactor(item.Value.kind);
            item.Value.SetVolume(volume, msec);
        }
    }
    /// <summary>
    /// 曲の種類ごとにボリューム調整
    /// </summary>
    /// <param name="msec"></param>
    private void SetVolumeAllUnit(eSOUNDKIND kind, bool isExclude, int msec)
    {
        if (isExclude)
        {
            foreach(var item in this.dictUnit)
            {
                if(item.Value.kind != kind)
                {
                    float volume = this.masterVolume * this.volumes[item.Value.kind] * item.Value.audioInfo.volume * this.muteVolumeFactor * this.GetKindMuteFactor(item.Value.kind);
                    item.Value.SetVolume(volume, msec);
                }
            }
        }
        else
        {
            foreach(var item in this.dictUnit)
            {
                if(item.Value.kind == kind)
                {
                    float volume = this.masterVolume * this.volumes[item.Value.kind] * item.Value.audioInfo.volume * this.muteVolumeFactor * this.GetKindMuteFactor(item.Value.kind);
                    item.Value.SetVolume(volume, msec);
                }
            }
        }
    }

    #endregion

    //==================================GetItemSound -->
    public void PlayItemGetSound(string itemId)
    {
        bool isJingle;
        string soundLabel;
        GetItemSound(itemId, out isJingle, out soundLabel);

        if (isJingle)
        {
            this.PlayJingle(soundLabel);
        }
        else
        {
            this.PlaySE(soundLabel);
        }
    }

    private void GetItemSound(string itemId, out bool outIsJingle, out string outSoundLabel)
    {
        entityItem itemData = dbItem.instance.Get(itemId);

        if (!string.Equals(itemId, "ITMG0003"))
        {
            if (itemData != null)
            {
                switch (itemData.category)
                {
                    case (int)eITEMCATEGORY.KIZUNA:
                        outIsJingle = true;
                        outSoundLabel = "jingleKEYITEM_1";
                        return;
                    default:
                        outIsJingle = false;
                        outSoundLabel = "seGETITEM";
                        return;
                }
            }
            else
            {
                outIsJingle = false;
                outSoundLabel = string.Empty;
            }
        }
        else
        {
            // ねこ招きのメダル
            outIsJingle = false;
            outSoundLabel = "GETMEDAL";
        }
    }
    //==================================GetItemSound <--

    //============================================================
    /**
     * デバッグ処理SE関数
     */
    //============================================================
    private List<int> tempDictUnitRemoveList = new List<int>();

    [ContextMenu("PushPop(false)")]
    private void Test()
    {
        StartCoroutine(TestCoroutine(false));
    }

    [ContextMenu("PushPop(true)")]
    private void Test2()
    {
        StartCoroutine(TestCoroutine(true));
    }

    private IEnumerator TestCoroutine(bool resume)
    {
        this.PauseBGM();

        yield return new WaitForSeconds(5.0f);

        this.PlayBGM();
    }

    private class Unit
    {
        //==================================プロパティ
        public int soundID;
        public AudioClipInfo audioInfo;

        //==================================変数
        private bool isPause;
        private bool isStart;

        //==================================メソッド
        public Unit(AudioClipInfo audioInfo, int soundID)
        {
            this.audioInfo = audioInfo;
            this.soundID = soundID;
        }

        //==================================プロパティアクセサ
        public eSOUNDKIND kind
        {
            get
            {
                return (this.audioInfo.kind);
            }
        }

        public bool IsJingle()
        {
            return (this.audioInfo.IsJingle());
        }

        //==================================メソッド
        public void Play(float soundVolume, int fadems = -1)
        {
            if(this.audioInfo.play == false)
            {
                soundVolume = 0.0f;
            }

            if( fadems < 0 ) {
                if (isStart == false && this.audioInfo.IsBGM()) {
                    fadems = SOUND_FAST_FADE_IN_MS;
                }
                else
                {
                    fadems = this.GetFadeInMS();
                }
            }

            if( isStart == false ) {
                SoundUtil.SdSoundSystem_SoundCtrl_Start( this.soundID, fadems);
                SoundUtil.SdSoundSystem_SoundCtrl_SetVolume( this.soundID, 0.0f, 0 );
                isStart = true;
            }
            else if( this.isPause ) {
                SoundUtil.SdSoundSystem_SoundCtrl_SetPause( this.soundID, 0, fadems );
                SoundUtil.SdSoundSystem_SoundCtrl_SetPause( this.soundID, 0, fadems );
            }

            isPause = false;

            SoundUtil.SdSoundSystem_SoundCtrl_SetVolume( this.soundID, soundVolume, fadems);
        }

        public void Pause(int fadeMS = -1)
        {
            if( this.isStart == true && this.isPause == false && SoundUtil.SdSoundSystem_SoundCtrl_IsPaused( this.soundID ) == 0 ) {
                this.isPause = true;

                int fade = fadeMS;

				// 無音演出のため
                if (fade < 0 )
                {
                	fade = GetFadeOutMS();
                }

                SoundUtil.SdSoundSystem_SoundCtrl_SetPause(this.soundID, 1, fade);
            }
        }

        public void Stop(int fadeMS = -1)
        {
            int fade = fadeMS;

            if(fade < 0)
            {
                fade = this.GetFadeOutMS();
            }

            if( this.isStart == true ) {
                if (SoundUtil.SdSoundSystem_SoundCtrl_IsExist(this.soundID) != 0)
                {
                    SoundUtil.SdSoundSystem_SoundCtrl_Stop(this.soundID, fade);
                }
            }

            this.isPause = false;
            this.isStart = false;
        }

        public int GetFadeOutMS()
        {
            int fade = SOUND_MUTE_MS;

            if( this.audioInfo.IsJingle() ) {
                fade = JINGLE_FADE_OUT_MS;
            }

            if( this.audioInfo.IsSE() ) {
                fade = SOUND_FAST_FADE_OUT_MS;
            }

            return fade;
        }

        public float GetFadeOutSec()
        {
            return (this.GetFadeOutMS() * 0.001f);
        }

        public int GetFadeInMS()
        {
            int fade = SOUND_UNMUTE_MS;

            if( this.audioInfo.IsJingle() ) {
                fade = JINGLE_FADE_IN_MS;
            }

            if( this.audioInfo.IsSE() ) {
                fade = SOUND_FAST_FADE_IN_MS;
            }

            return fade;
        }

        public float GetFadeInSec()
        {
            return (this.GetFadeInMS() * 0.001f);
        }

        public bool IsExist()
        {
            return (SoundUtil.SdSoundSystem_SoundCtrl_IsExist( this.soundID ) != 0);
        }

        public bool IsStart()
        {
            return this.isStart;
        }

        public void SetMute(int msec)
        {
            if(this.IsExist() == true)
            {
                SoundUtil.SdSoundSystem_SoundCtrl_SetVolume(this.soundID, 0, msec);
            }
        }

        public void SetVolume(float volume, int msec)
        {
            if(this.IsExist() == true)
            {
                SoundUtil.SdSoundSystem_SoundCtrl_SetVolume(this.soundID, volume, msec);
            }
        }

        public void Destroy()
        {
            this.audioInfo.Unload();
        }
    }

    private void OnPlayTypingSE()
    {
        // このイベントを受け入れるか
        if(this.playTypingSE == true)
        {
            this.PlaySE(this.playTypingSEId);
        }
    }

    private enum eBGMPlayState
    {
        Play,
        Stop
    }

    private enum eBGMFadeState
    {
        None,
        FadeIn,
        Playing,
        FadeOut,
    }

    private class StackInfo
    {
        public string soundLabel;
        public int soundId = -1;
    }

    #region SceneUnitContainer

    /// <summary>
    /// シーンユニットコンテナ
    /// </summary>
    private class SceneUnitContainer
    {
        public List<Data> list;

        public SceneUnitContainer()
        {
            this.list = new List<Data>();
        }

        public void AddFromSceneKind(eSOUND_PRELOAD_KIND kind)
        {
            List<entitySoundRedist> listEntity = dbSoundRegist.instance.Get(kind);

            if(listEntity == null)
            {
                return;
            }

            for(int i = 0, max = listEntity.Count; i < max; ++i)
            {
                entitySoundRedist entity = listEntity[i];
                if(entity != null)
                {
                    this.Add(entity.soundId);
                }
            }
        }

        public void Add(string soundId)
        {
            Data data;
            data.soundId = soundId;

            this.Load(soundId);

            this.list.Add(data);
        }

        public void RemoveAll()
        {
            for(int i = 0, max = this.list.Count; i < max; ++i)
            {
                Data data = this.list[i];
                this.Unload(data.soundId);
            }

            this.list.Clear();
        }

        private void Load(string soundId)
        {
            if(SoundMng.instance.audioClips.ContainsKey(soundId) == true)
            {
                AudioClipInfo info = SoundMng.instance.audioClips[soundId];
                if(info != null)
                {
                    info.PreLoad();
                    info.Load() ;
                }
            }
        }

        private void Unload(string soundId)
        {
            if(SoundMng.instance.audioClips.ContainsKey(soundId) == true)
            {
                AudioClipInfo info = SoundMng.instance.audioClips[soundId];
                if(info != null)
                {
                    info.Unload();
                }
            }
        }

        public struct Data
        {
            public string soundId;
        }
    }

    #endregion

    public class SoundHistoryInstance
    {
        public string label;
        public int playFrameCount;
    }
}
