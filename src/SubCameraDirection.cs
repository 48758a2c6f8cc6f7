/*
 * Runs scripted camera sequences for boss appearance, area clear and loaded event cameras. Each
 * kind's prefab comes from the party manager's CameraDirectionObj array, and SetDirectionCamera
 * caches its anchor child into cameraPos, which SetCamera copies onto a real camera. Per-frame
 * work is chained onto the objUpDater delegate that Update invokes: LoadUpdater polls an event
 * camera bundle until it has loaded, and countUpdate times a sequence for motionTime seconds of
 * battle time before firing the end callback and hiding the prefab. StartDirection also picks the
 * FOV that SetFov applies.
 */
using UnityEngine;

public class SubCameraDirection : MonoBehaviour
{
    private const float AppearBossFov = 40f;
    private const float AppearDefaultFov = 14.1f;
    private const float ClearFov = 38.42f;

    public GameObject cameraDirection = null;
    /// <summary>
    /// Indexed by SetCamera's kind argument, 0 to 5, and filled by SetDirectionCamera.
    /// </summary>
    public GameObject[] cameraPos = new GameObject[6];

    // カメラSlerp秒数
    float motionTime = 6.67f;
    public	delegate void DirectionEndCallback();
    DirectionEndCallback	directEndCb = null;
    
    /// <summary>
    /// FOV that SetFov applies; StartDirection sets it for AppearBoss, AppearDefault and
    /// ClearDungeon, while CameraEvent keeps the previous value.
    /// </summary>
    float defaultFieldOfView = 30;

    /// <summary>
    /// Battle time accumulated since the sequence started; reset to zero at start and when it
    /// finishes.
    /// </summary>
    float dTime = 0f;

    /// <summary>
    /// Values index CameraDirectionObj; Num is the count.
    /// </summary>
    public enum eCAMERA_KIND
    {
        AppearBoss = 0,     // ボス出現時カメラ位置
        ClearDungeon = 1,     // 広場クリア演出時カメラ位置
        CameraEvent = 2, // イベントカメラ用HierarchyページへのPATH
        AppearDefault = 3,     // 敵出現時カメラ位置(ライティング調整にて使用)

        Num,
    }

    SubModel eventCamera;
    public GameObject objEventCamera;

    /// <summary>
    /// イベントカメラをロード
    /// </summary>
    /// <param name="id"></param>
    public void LoadEventCamera(string id)
    {
        // 読み込み済みのものがあったら削除
        if (eventCamera != null)
        {
            // The previous load is cleared before a new one starts, so only one event camera
            // handle is held.
            eventCamera.Clear();
            eventCamera = null;
        }

        // 読み込み開始
        string assetBundleName = "object_system/BattleCamera/" + id + ".unity3d";
        eventCamera = new SubModel(SubModel.eType.BG, assetBundleName, id);
        eventCamera.SetLoadPriority(10);
        eventCamera.Load();

        // Update then polls LoadUpdater each frame until the bundle reports loaded.
        objUpDater += LoadUpdater;
    }

    private delegate void ObjectUpDater();
    ObjectUpDater objUpDater;

    /// <summary>
    /// イベントカメラ読み込み完了をチェック
    /// </summary>
    public void LoadUpdater()
    {
        if ( eventCamera.IsLoaded() ) 
        {
            // Removed first so the instantiation below runs once per load.
            objUpDater -= LoadUpdater;

			// 読み込み完了したので生成
            SubParty party = SingletonMonoBehaviour<SubPartyMng>.instance.Get(1);
            // Without party slot 1, the loaded asset is not instantiated, and since the poller was
            // already removed it is not retried.
            if (party)
            {
                objEventCamera = Instantiate(eventCamera.loader.asset) as GameObject;
                objEventCamera.gameObject.AddComponent<SubCameraDirection>();
                EarthUtil.SetGameObjectParent(objEventCamera.transform, party.transform);
                // Stored in the CameraEvent slot so SetDirectionCamera can look it up by kind.
                SingletonMonoBehaviour<SubPartyMng>.instance.CameraDirectionObj[(int)eCAMERA_KIND.CameraEvent] = objEventCamera;
                SetDirectionCamera(eCAMERA_KIND.CameraEvent);
            }
        }
    }

    /// <summary>
    /// Prefab設定
    /// </summary>
    public void LoadCameraDirect()
    {
        SetDirectionCamera(eCAMERA_KIND.AppearBoss);
    }

    private void UnloadCameraDirect()
    {
        if (eventCamera != null)
        {
            eventCamera.Unload();
        }
    }

    /// <summary>
    /// プレファブ設定
    /// </summary>
    /// <param name="kind"></param>
    public void SetDirectionCamera(eCAMERA_KIND kind)
    {
        cameraDirection = SingletonMonoBehaviour<SubPartyMng>.instance.CameraDirectionObj[(int)kind];
        // The prefab is left inactive when this method returns; StartDirection reactivates it.
        cameraDirection.SetActive(true);

        if (kind == eCAMERA_KIND.AppearBoss)
        {
            for (int i = 0; i < 6; ++i)
            {
                Transform posObj = EarthUtil.FindChild(cameraDirection.transform, "CamPos");
                if (posObj != null)
                {
                    cameraPos[i] = posObj.gameObject;
                }
            }
        }
        else if (kind == eCAMERA_KIND.ClearDungeon)
        {
            for (int i = 0; i < 6; ++i)
            {
                // ClearDungeon looks up a fixed child path instead of searching for "CamPos".
                Transform posObj = cameraDirection.transform.FindChild("basePosition/Win01_Camera/Box");
                if (posObj != null)
                {
                    cameraPos[i] = posObj.gameObject;
                }
            }
        }
        else if (kind == eCAMERA_KIND.CameraEvent)
        {
            for (int i = 0; i < 6; ++i)
            {
                Transform posObj = EarthUtil.FindChild(cameraDirection.transform, "CamPos");
                if (posObj != null)
                {
                    cameraPos[i] = posObj.gameObject;
                }
            }
        }

        cameraDirection.SetActive(false);
    }

    /// <summary>
    /// カウント更新
    /// </summary>
    public void countUpdate()
    {
        dTime += EarthUtil.GetBattleDeltaTime();

        // E.g. once dTime passes 6.67 s: the callback runs, the counter resets, the prefab is
        // hidden and countUpdate leaves the chain.
        if (dTime > motionTime)
        {
            if (directEndCb != null)
            {
                directEndCb();
            }
            dTime = 0;
            cameraDirection.SetActive(false);
            // Removing the handler during the delegate call does not stop this frame's invocation,
            // which already holds its own invocation list.
            objUpDater -= countUpdate;
        }
    }

    public void Release()
    {
        UnloadCameraDirect();
    }

	public void Update()
    {
        if (objUpDater != null)
            objUpDater();
    }

	public void SetDirectEndCb(DirectionEndCallback cb)
    {
        directEndCb = cb;
    }


    public void StartDirection(Vector3 targetPos, eCAMERA_KIND kind)
    {
        if (kind == eCAMERA_KIND.AppearBoss)
        {
            SetDirectionCamera(kind);
            cameraDirection.transform.position = targetPos;
            // Deactivating and then activating again gives the prefab a fresh enable even when it
            // was already active.
            cameraDirection.SetActive(false);
            cameraDirection.SetActive(true);
            dTime = 0;
            defaultFieldOfView = AppearBossFov;
            objUpDater += countUpdate;
        }
        else if (kind == eCAMERA_KIND.AppearDefault)
        {
            defaultFieldOfView = AppearDefaultFov;
            // AppearDefault plays no prefab motion; it only sets the FOV and fires the callback at
            // once.
            if (directEndCb != null)
            {
                directEndCb();
            }
        }
        else if (kind == eCAMERA_KIND.ClearDungeon)
        {
            SetDirectionCamera(kind);
            cameraDirection.transform.position = targetPos;
            cameraDirection.SetActive(false);
            cameraDirection.SetActive(true);
            dTime = 0;
            defaultFieldOfView = ClearFov;
            objUpDater += countUpdate;
        }
        else if (kind == eCAMERA_KIND.CameraEvent)
        {
            SetDirectionCamera(kind);
            cameraDirection.transform.position = targetPos;
            cameraDirection.SetActive(false);
            cameraDirection.SetActive(true);
            dTime = 0;
            objUpDater += countUpdate;
        }

        // Applied for every kind to whatever object cameraDirection holds at this point.
        AnimationUtil.SetSpeed(cameraDirection);
    }

    public void SetFov(Camera cam)
    {
        cam.fieldOfView = defaultFieldOfView;
    }

    public void SetCamera(Camera cam, int kind)
    {
        // kind is an index into cameraPos, not an eCAMERA_KIND value.
        cam.gameObject.transform.position = cameraPos[kind].transform.position;
        cam.gameObject.transform.rotation = cameraPos[kind].transform.rotation;
    }
}
