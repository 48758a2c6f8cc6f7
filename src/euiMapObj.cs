/*
 * Drives the screen-space UI attached to one map object: a name label with an icon, an
 * unknown-object icon, and a production icon with a progress gauge. Each part is loaded separately
 * through LoadObject and built in its load callback. Property setters only record state and call
 * UpdateDisp, which raises a dirty flag. UpdateObjUI, called with an LOD object, projects the
 * object's world position into UI space, applies the LOD and on-screen tests, and runs
 * UpdateDispImmediate when the flag is raised; that method decides which parts show and plays open
 * or close clips. Animation events then finish the work by hiding closed parts or swapping icon
 * sprites. The label, produce icon and gauge are nested in that order, so each is instantiated
 * only after the one before it exists.
 */
using System;
using UnityEngine;

public class euiMapObj : euiLayout
{
    /// <summary>
    /// Child paths looked up inside the instantiated prefabs. PathUnknownInfo and PathDungeonInfo
    /// share a path but are searched on different objects: the unknown icon and the label
    /// respectively.
    /// </summary>
    private const string PathLabel = "Offset/Place Label";
    private const string PathIcon = "Offset/Point_Icon";
    private const string PathClear = "Offset/Check";
    private const string PathUnknown = "Offset/Icon";
    private const string PathUnknownInfo = "Offset/Info_Img";
    private const string PathMission = "Offset/Time Label";
    private const string PathNew = "Offset/New_Obj";
    private const string PathProduce = "Offset/Produce";
    private const string PathDungeonInfo = "Offset/Info_Img";
    private const string PathLabelTime = "Offset/Time_Label";

    /// <summary>
    /// Text position used by SetLabel when the label icon is shown, so the text sits beside the
    /// icon instead of centred over it.
    /// </summary>
    private const float LabelOffsetX = 28f;
    private const float LabelOffsetY = 48f;
	/// <summary>
	/// Shrink factor for cleared or completed labels; it is also reused as the vertical scale of
	/// the produce gauge.
	/// </summary>
	private const float ClearScale = 0.75f;

    /// <summary>
    /// Bits naming the parts of the object UI that may be shown. ABLabel is every part hosted by
    /// the label prefab, that is All without UnknownIcon, and it also serves as one composite bit
    /// group inside m_activeFlag.
    /// </summary>
    [Flags]
    public enum eDispFlag
    {
        None         = 0,
        Label        = (1 << 0),
        LabelIcon    = (1 << 1),
        UnknownIcon  = (1 << 3),
        Clear        = (1 << 4),
        New          = (1 << 6),
        Produce      = (1 << 9),
        All          = Label | LabelIcon | UnknownIcon | Clear | New | Produce,
        /// <summary>
        /// Same bit as UnknownIcon, which is the bit IsOffset tests to decide whether the object is
        /// lowered to y = 0.
        /// </summary>
        OffsetOff    = UnknownIcon,
        ABLabel      = Label | LabelIcon | Clear | New | Produce
    }

    /// <summary>
    /// Last animation requested for the label or the unknown icon; PlayAnim maps each state to a
    /// clip name.
    /// </summary>
    private enum AnimState
    {
        Idle = 0,
        Touch,
        Open,
        Close
    }

    private int m_lodMin = 0;
    /// <summary>
    /// Setting either LOD bound to a new value only marks the display dirty; assigning the current
    /// value queues no refresh.
    /// </summary>
    public int lodMin
    {
        get
        {
            return m_lodMin;
        }
        set
        {
            if (m_lodMin != value)
            {
                m_lodMin = value;
                UpdateDisp();
            }
        }
    }

    private int m_lodMax = 0;
    public int lodMax
    {
        get
        {
            return m_lodMax;
        }
        set
        {
            if (m_lodMax != value)
            {
                m_lodMax = value;
                UpdateDisp();
            }
        }
    }

    /// <summary>
    /// Result of the last LOD and on-screen test in UpdateObjUI; while it is false,
    /// UpdateDispImmediate switches every part off.
    /// </summary>
    private bool m_lodVisible = false;
    /// <summary>
    /// Set from the LOD icon check; when true the label text is hidden, but its icon, clear mark
    /// and new mark may still show.
    /// </summary>
    private bool m_dispOffLabel = false;
    private string m_titleId = null;
    private string m_labelid = null;
    private int m_labelkind = 0;

    private Transform m_objTrans = null;
    /// <summary>
    /// Assigning a new transform snapshots its local position as the raised position and marks it
    /// as currently raised. UpdateObjUI can later drop it to y = 0 and restore it from this
    /// snapshot. Assigning null keeps the old snapshot.
    /// </summary>
    public Transform objTrans
    {
        get
        {
            return m_objTrans;
        }
        set
        {
            if (m_objTrans != value)
            {
                m_objTrans = value;
                if (m_objTrans != null)
                {
                    m_objPos = m_objTrans.localPosition;
                    m_offset = true;
                }
            }
        }
    }

    /// <summary>
    /// Reads null and ignores writes while no object transform is set; a write reparents only when
    /// the parent actually changes.
    /// </summary>
    public Transform objParent
    {
        get
        {
            return m_objTrans != null ? m_objTrans.parent : null;
        }
        set
        {
            if (m_objTrans != null && m_objTrans.parent != value)
            {
                EarthUtil.SetGameObjectParent(m_objTrans, value);
            }
        }
    }

    private Vector3 m_objPos = Vector3.zero;
    /// <summary>
    /// Turns the object's raised height into an extra upward UI shift in UpdateObjUI. With
    /// m_objPos.y = 2, offsetY = 0.1 and a screen height of 1080, the layout moves up 2 * 0.1 * 540
    /// = 108 units.
    /// </summary>
    public float offsetY = 0f;

    private eDispFlag m_dispFlag = eDispFlag.None;
    /// <summary>
    /// Holds the parts that are requested, and changing it marks the display dirty. What is
    /// actually on screen is tracked separately in m_activeFlag.
    /// </summary>
    public eDispFlag dispFlag
    {
        get
        {
            return m_dispFlag;
        }
        set
        {
            if (m_dispFlag != value)
            {
                m_dispFlag = value;
                UpdateDisp();
            }
        }
    }

    /// <summary>
    /// Parts currently opened on screen. UpdateDispImmediate compares this with the newly computed
    /// visibility and plays open or close clips only when they differ. The label parts are stored
    /// as the whole ABLabel group, not bit by bit.
    /// </summary>
    private eDispFlag m_activeFlag = eDispFlag.None;

    /// <summary>
    /// Only event-dungeon labels show titleId; other kinds show labelid.
    /// </summary>
    public string titleId
    {
        get
        {
            return m_titleId;
        }
        set
        {
            if (m_titleId != value)
            {
                m_titleId = value;
                UpdateDisp();
            }
        }
    }

    public string labelid
    {
        get
        {
            return m_labelid;
        }
        set
        {
            if (m_labelid != value)
            {
                m_labelid = value;
                UpdateDisp();
            }
        }
    }

    public int labelkind
    {
        get
        {
            return m_labelkind;
        }
        set
        {
            if (m_labelkind != value)
            {
                m_labelkind = value;
                UpdateDisp();
            }
        }
    }

    /// <summary>
    /// Loaded parts. Null means the part has not been requested or has been unloaded.
    /// </summary>
    private nguiObject m_abLabel = null;
    private nguiObject m_abUnknown = null;
    private nguiObject m_abProduce = null;
    private nguiObject m_abProgressGauge = null;
    private euiGaugeAnimator m_produceGaugeAnim = null;
    /// <summary>
    /// Item whose sprite the produce icon shows; when LoadProduceIcon switches to a different item,
    /// the old sprite is unloaded.
    /// </summary>
    private string m_produceItemId = null;
    /// <summary>
    /// Map data resolved lazily from the owning unit by LoadProduceIcon.
    /// </summary>
    private objMap m_map = null;
    /// <summary>
    /// Whether the produce icon is shown; UpdateProduceIcon toggles the object's active state only
    /// when this value changes.
    /// </summary>
    private bool m_produceActive = false;
    /// <summary>
    /// Set once UpdateProduceIcon has performed the deferred setup for the current item sprite. It
    /// is cleared when the item changes, so the setup can run again.
    /// </summary>
    private bool m_loadedSprite = false;

    private int m_labelIcon = 0;
    public int labelIcon
    {
        get
        {
            return m_labelIcon;
        }
        set
        {
            if (m_labelIcon != value)
            {
                m_labelIcon = value;
                UpdateDisp();
            }
        }
    }

    private eUNKNOWNICON m_unknownIcon = eUNKNOWNICON.None;
    /// <summary>
    /// Switching to None unloads the unknown-icon prefab; switching to another kind loads the
    /// prefab if it is absent. Either way the display is marked dirty.
    /// </summary>
    public eUNKNOWNICON unknownIcon
    {
        get
        {
            return m_unknownIcon;
        }
        set
        {
            if (m_unknownIcon != value)
            {
                m_unknownIcon = value;
                if (m_unknownIcon == eUNKNOWNICON.None)
                {
                    UnloadUnknownIcon();
                }
                else if (m_abUnknown == null)
                {
                    LoadUnknownIcon();
                }
                UpdateDisp();
            }
        }
    }

    private bool m_clear = false;
    public bool clear
    {
        get
        {
            return m_clear;
        }
        set
        {
            if (m_clear != value)
            {
                m_clear = value;
                UpdateDisp();
            }
        }
    }

    private bool m_complete = false;
    /// <summary>
    /// Clear and complete both shrink the label by ClearScale; complete also selects the complete
    /// variant of the clear mark.
    /// </summary>
    public bool complete
    {
        get
        {
            return m_complete;
        }
        set
        {
            if (m_complete != value)
            {
                m_complete = value;
                UpdateDisp();
            }
        }
    }

    private bool m_new = false;
    /// <summary>
    /// The new mark shows only while the object is not cleared, and the clear mark only while it is
    /// not new, so the two never appear together.
    /// </summary>
    public bool isNew
    {
        get
        {
            return m_new;
        }
        set
        {
            if (m_new != value)
            {
                m_new = value;
                UpdateDisp();
            }
        }
    }

    private bool m_firstAnim = false;
    /// <summary>
    /// Unlike the other setters, this does not mark the display dirty. While it is true, the next
    /// open uses the open2 clip and icons 3 and 6 keep their base sprite; PlayAnim clears it after
    /// that open.
    /// </summary>
    public bool firstAnim
    {
        get
        {
            return m_firstAnim;
        }
        set
        {
            if (m_firstAnim != value)
            {
                m_firstAnim = value;
            }
        }
    }

    private bool m_produce = false;
    /// <summary>
    /// Turning production off unloads the produce icon and the gauge. Turning it on snapshots the
    /// map grade, if the map is already resolved, and requests both prefabs.
    /// </summary>
    public bool isProduce
    {
        get
        {
            return m_produce;
        }
        set
        {
            if (m_produce != value)
            {
                m_produce = value;

                if (!m_produce)
                {
                    UnloadProduceIcon();
                    UnloadProduceGauge();
                }
                else
                {
                    if (m_map != null)
                    {
                        m_grade = m_map.grade;
                    }
                    LoadProduceIcon();
                    LoadProduceGauge();
                }
                
                UpdateDisp();
            }
        }
    }

    /// <summary>
    /// Grade seen when the produce icon was last requested; isGradeup compares it with the map's
    /// current grade.
    /// </summary>
    private int m_grade = 0;
    /// <summary>
    /// Reads true when the map grade differs from the snapshot. Writing true while the grade has
    /// changed takes a new snapshot and reloads the produce icon, so the item can change; writing
    /// false has no effect.
    /// </summary>
    public bool isGradeup
    {
        get
        {
            return m_map != null ? (m_map.grade != m_grade) : false;
        }
        set
        {
            if (value && m_map != null && m_map.grade != m_grade)
            {
                m_grade = m_map.grade;
                LoadProduceIcon();
            }
        }
    }

    /// <summary>
    /// Destroys the object's own transform, releases the label, unknown-icon and produce-icon
    /// prefabs and drops the event helper before the base unload.
    /// </summary>
    public override void	Unload()
	{
		if(m_objTrans != null)
		{
			GameObject.Destroy(m_objTrans.gameObject);
		}
        UnloadLabel();
        UnloadUnknownIcon();
        UnloadProduceIcon();
        if (m_event != null)
        {
            m_event.Clear();
            m_event = null;
        }
        base.Unload();
	}

    /// <summary>
    /// Cached result of isLoaded, refreshed by UpdateLoadedFlag; UpdateObjUI does nothing while it
    /// is false.
    /// </summary>
    private bool m_loaded = false;
    /// <summary>
    /// True while the object sits at its snapshot height, false while it is lowered to y = 0.
    /// </summary>
    private bool m_offset = false;

    /// <summary>
    /// Dirty flag set by UpdateDisp. It starts true so the first UpdateObjUI after loading performs
    /// a full refresh.
    /// </summary>
    private bool m_update = true;

    /// <summary>
    /// Raised by PlayAnim for open and close clips and lowered by the next animation event, except
    /// the first open2 event; read through IsPlayAnim.
    /// </summary>
    private bool m_playAnim = false;
    /// <summary>
    /// Both start as Close, so the first time a part becomes visible the state differs and an Open
    /// clip is played.
    /// </summary>
    AnimState m_animLabel = AnimState.Close;
    AnimState m_animUnknown = AnimState.Close;

    /// <summary>
    /// Counts open2 events since the last PlayAnim, so the sprite swap in OnAnimEvent runs at most
    /// once per clip.
    /// </summary>
    private int m_animEventCount = 0;

    private euiMapObjEvent m_event = null;
    /// <summary>
    /// Value from UpdateEventTime. Above zero it shows the time label, and a value of 1 keeps icons
    /// 3 and 6 on their base sprite.
    /// </summary>
    private int m_objTimeDisp = 0;

    public bool isNavi = false;

    /// <summary>
    /// Parts that were never requested count as loaded. A requested produce item must also have its
    /// sprite loaded.
    /// </summary>
    public override bool isLoaded
    {
        get
        {
            if (m_abLabel != null && !m_abLabel.isLoaded) return false;
			if (m_abUnknown != null && !m_abUnknown.isLoaded) return false;
            if (m_abProduce != null && !m_abProduce.isLoaded) return false;
            if (m_abProgressGauge != null && !m_abProgressGauge.isLoaded) return false;
            if (!string.IsNullOrEmpty(m_produceItemId) && !IsLoadedSprite(m_produceItemId)) return false;
            return true;
		}
	}

    /// <summary>
    /// True as soon as any requested prefab has failed; the item sprite is not checked here.
    /// </summary>
    public override bool isError
    {
        get
        {
            if (m_abLabel != null && m_abLabel.isError) return true;
            if (m_abUnknown != null && m_abUnknown.isError) return true;
            if (m_abProduce != null && m_abProduce.isError) return true;
            if (m_abProgressGauge != null && m_abProgressGauge.isError) return true;
            return false;
        }
    }

    /// <summary>
    /// Forwards the new priority to each part. The produce icon and gauge are null-checked here,
    /// while the other two are passed to uiUtil as they are.
    /// </summary>
    public override void ChangeLoadPriority(int pri)
    {
        uiUtil.ChangeLoadPriority(m_abLabel, pri);
        uiUtil.ChangeLoadPriority(m_abUnknown, pri);
        if (m_abProduce != null)
        {
            m_abProduce.ChangeLoadPriority(pri);
        }
        if (m_abProgressGauge != null)
        {
            m_abProgressGauge.ChangeLoadPriority(pri);
        }
    }

    private void UpdateLoadedFlag()
    {
        m_loaded = isLoaded;
    }

    /// <summary>
    /// Builds the parts in nesting order: the label under this layout, the produce icon under the
    /// label, and the gauge under the produce icon. Each stage runs only if its own object is not
    /// yet instantiated and its parent stage is. Repeated calls from several load callbacks
    /// therefore do not rebuild anything, and whichever callback arrives last completes the chain.
    /// </summary>
    private void OnLoadedLabelAndProduce()
    {
        if (m_abLabel != null && m_abLabel.gameObject == null)
        {
            m_abLabel.Instantiate(m_transform);
            m_abLabel.transform.localScale = Vector3.one * uiUtil.screenScale;
            // Taps are taken on the icon child, not on the whole label.
            AddTouchEvent(m_abLabel.transform, PathIcon);
            // Goal-mission and event-dungeon labels register an idle_out clip; other kinds
            // register open2 and open3 instead.
            switch ((eLABELKIND)m_labelkind)
            {
                case eLABELKIND.GOAL_MISSION_LOCATION:
                    uiUtil.InitAnim(m_abLabel.transform, new string[] { "idle", "open", "close", "idle_out" });
                    break;
                case eLABELKIND.EVENT_DUNGEON:
                    uiUtil.InitAnim(m_abLabel.transform, new string[] { "idle", "open", "close", "idle_out" });
                    break;
                default:
                    uiUtil.InitAnim(m_abLabel.transform, new string[] { "idle", "open", "close", "open2", "open3" });
                    break;
            }
            // The label, its clear mark and its new mark start inactive; whether they show is
            // decided later in UpdateDispImmediate.
            uiUtil.SetActive(m_abLabel.transform, PathClear, false);
            uiUtil.SetActive(m_abLabel.transform, PathNew, false);
            uiUtil.SetActive(m_abLabel.gameObject, false);
            uiUtil.RegisterAnimCallBack(m_abLabel.transform, OnAnimEvent);
        }

        if (m_abProduce != null && m_abProduce.gameObject == null && m_abLabel != null && m_abLabel.gameObject != null)
        {
            Transform parent = m_transform;
            // If the label is disabled, the produce icon is parented to this layout's transform
            // instead, at the same local offset.
            if (m_abLabel.isEnable)
            {
                parent = m_abLabel.transform;
                if (parent == null)
                {
                    parent = m_transform;
                }
            }
            m_abProduce.Instantiate(parent);
            m_abProduce.transform.localPosition = new Vector3(-60f, -24f, 0f);
            m_abProduce.transform.localScale = Vector3.one;
            // Marked active here, so UpdateProduceIcon hides it once its countdown has run out.
            m_produceActive = true;
            uiUtil.SetActive(m_abProduce.gameObject, true);
            uiUtil.RegisterAnimCallBack(m_abProduce.transform, OnAnimEvent);
        }

        if (m_abProgressGauge != null && m_abProgressGauge.gameObject == null && m_abProduce != null && m_abProduce.gameObject != null)
        {
            Transform parent = m_transform;
            if (m_abProduce.isEnable)
            {
                parent = m_abProduce.transform.FindChild("Offset/Gauge_Obj");
                if (parent == null)
                {
                    parent = m_transform;
                }
            }
            m_abProgressGauge.Instantiate(parent);
            // The gauge is squashed vertically by ClearScale, 0.75.
            m_abProgressGauge.transform.localScale = new Vector3(1f, ClearScale, 1f);
            uiUtil.SetActive(m_abProgressGauge.gameObject, true);

            var gauge1 = m_abProgressGauge.transform.FindChild("Offset/Gauge1");
            var gauge2 = m_abProgressGauge.transform.FindChild("Offset/Gauge2");
            var gauge3 = m_abProgressGauge.transform.FindChild("Offset/Gauge3");
            // Only the first gauge bar is used; the other two are hidden.
            uiUtil.SetActive(gauge2, false);
            uiUtil.SetActive(gauge3, false);

            var frame = m_abProgressGauge.transform.FindChild("Offset/Frame");
            var frame_back = m_abProgressGauge.transform.FindChild("Offset/Frame_Back");

            if (gauge1 != null && frame != null && frame_back != null)
            {
                // The animator is added once and reused if this stage is built again.
                if (m_produceGaugeAnim == null)
                {
                    m_produceGaugeAnim = uiUtil.AddComponent<euiGaugeAnimator>(m_abProgressGauge.transform, true);
                    m_produceGaugeAnim.Init(null, gauge1.GetComponent<EarthUISprite>(), frame.GetComponent<EarthUISprite>(), frame_back.GetComponent<EarthUISprite>());
                }
                UpdateProduceGauge(m_produceGaugeAnim);
            }
        }
    }

    /// <summary>
    /// True when the parts needed now are instantiated: the label alone, or, while producing, also
    /// the produce icon, the gauge and a loaded item sprite.
    /// </summary>
    private bool IsSetupedLabelAndProduce()
    {
        if (m_abLabel == null || m_abLabel.gameObject == null) return false;

        if (isProduce)
        {
            if (m_abProduce == null || m_abProduce.gameObject == null) return false;
            if (m_abProgressGauge == null || m_abProgressGauge.gameObject == null) return false;
            if (string.IsNullOrEmpty(m_produceItemId) || !IsLoadedSprite(m_produceItemId)) return false;
        }

        return true;
    }

    /// <summary>
    /// Checks loading, not instantiation. Parts that were not requested count as ready, but a
    /// requested produce icon also waits for its item sprite.
    /// </summary>
    private bool IsLoadedLabelAndProduce()
    {
        if (m_abLabel != null && !m_abLabel.isLoaded) return false;

        if (m_abProduce != null)
        {
            if (!m_abProduce.isLoaded) return false;
            if (!IsLoadedSprite(m_produceItemId)) return false;
        }

        if (m_abProgressGauge != null && !m_abProgressGauge.isLoaded) return false;

        return true;
    }

    /// <summary>
    /// Only the first call loads. A later call with another file is ignored until UnloadLabel has
    /// cleared the current label.
    /// </summary>
    public void LoadLabel(string filename)
	{
        if (m_abLabel == null)
        {
            m_abLabel = LoadObject(filename);
			m_abLabel.callback = OnLoadedLabel;
            UpdateLoadedFlag();
        }
	}

	public void UnloadLabel()
	{
        if (m_abLabel != null)
        {
            m_abLabel.Unload();
            m_abLabel = null;
        }
        UpdateLoadedFlag();
    }

    /// <summary>
    /// On error the label is dropped, so LoadLabel can request it again. Otherwise the chain is
    /// built once every requested part has arrived.
    /// </summary>
    private void OnLoadedLabel(nguiObject obj)
    {
        if (m_abLabel != null && m_abLabel.isLoaded)
        {
            if (m_abLabel.isError)
            {
                UnloadLabel();
            }
            else if(IsLoadedLabelAndProduce())
            {
                OnLoadedLabelAndProduce();
            }
        }

        UpdateDisp();
        UpdateLoadedFlag();
    }

    /// <summary>
    /// Loads the manager's fixed file; the kind of unknown icon only changes sprites, in
    /// UpdateUnknownIcon.
    /// </summary>
    public void LoadUnknownIcon()
    {
        if (m_abUnknown == null)
        {
			m_abUnknown = LoadObject(euiMapObjMng.UnknownIconFile);
			m_abUnknown.callback = OnLoadedUnknownIcon;
        }
    }

    public void UnloadUnknownIcon()
    {
        if (m_abUnknown != null)
        {
            m_abUnknown.Unload();
            m_abUnknown = null;
        }
        UpdateLoadedFlag();
    }

    private void OnLoadedUnknownIcon(nguiObject obj)
    {
        if (m_abUnknown != null && m_abUnknown.isLoaded)
        {
            if (m_abUnknown.isError)
            {
                UnloadUnknownIcon();
            }
			else
			{
				if(m_abUnknown.gameObject == null)
				{
					// The unknown icon is centred on this layout, drawn at a depth of 100 or more,
					// made tappable on its icon child, and starts hidden.
					m_abUnknown.Instantiate(m_transform);
					m_abUnknown.transform.localPosition = Vector3.zero;
                    m_abUnknown.transform.localScale = Vector3.one * uiUtil.screenScale;
                    uiUtil.SetDepthMin(m_abUnknown.transform, 100);
                    AddTouchEvent(m_abUnknown.transform, PathUnknown);
                    uiUtil.InitAnim(m_abUnknown.transform, new string[] { "idle", "touch", "open", "close", "open2" });
                    uiUtil.SetActive(m_abUnknown.gameObject, false);
                    uiUtil.RegisterAnimCallBack(m_abUnknown.transform, OnAnimEvent);
                }
            }
        }

        UpdateDisp();
        UpdateLoadedFlag();
    }

    /// <summary>
    /// Resolves the map from the owning unit on first use, and returns without loading anything if
    /// there is no unit. When the map reports an item different from the one already shown, the old
    /// sprite is released and the setup flag is cleared so UpdateProduceIcon rebuilds the icon.
    /// </summary>
    private void LoadProduceIcon()
    {
        if (m_map == null)
        {
            var unit = GetUnit();
            if (unit == null) return;
            m_map = unit.GetMap();
        }
        if (m_map != null)
        {
            string itemId = null;
            int count = 0;
            if (m_map.TryGetItemInfo(false, out itemId, out count))
            {
                if (!string.IsNullOrEmpty(m_produceItemId) && m_produceItemId.CompareTo(itemId) != 0)
                {
                    UnloadSprite(m_produceItemId);
                    m_loadedSprite = false;
                }
                m_produceItemId = itemId;
                LoadSprite(m_produceItemId);
            }

        }

		if(m_abProduce == null)
		{
			m_abProduce = LoadObject(euiMapObjMng.ProduceIconFile);
			m_abProduce.callback = OnLoadedProduceIcon;
		}
    }

    private void UnloadProduceIcon()
    {
        if (m_abProduce != null)
        {
            m_abProduce.Unload();
            m_abProduce = null;
        }
    }

    /// <summary>
    /// On error the produce icon is dropped. Otherwise it is built only if it is still
    /// uninstantiated and every requested part, including the item sprite, has loaded.
    /// </summary>
    private void OnLoadedProduceIcon(nguiObject obj)
    {
        if (m_abProduce != null && m_abProduce.isLoaded)
        {
            if (m_abProduce.isError)
            {
                UnloadProduceIcon();
            }
            else if(m_abProduce.gameObject == null && IsLoadedLabelAndProduce())
            {
                OnLoadedLabelAndProduce();
            }
        }

        UpdateDisp();
        UpdateLoadedFlag();
    }

    private void LoadProduceGauge()
	{
        if (m_abProgressGauge == null)
        {
            m_abProgressGauge = LoadObject("Gauge_UI");
            m_abProgressGauge.callback = OnLoadedProduceGauge;
        }
    }

    private void UnloadProduceGauge()
    {
        if (m_abProgressGauge != null)
        {
            m_abProgressGauge.Unload();
            m_abProgressGauge = null;
        }
    }

    private void OnLoadedProduceGauge(nguiObject obj)
    {
        if (m_abProgressGauge != null && m_abProgressGauge.isLoaded)
        {
            if (m_abProgressGauge.isError)
            {
                UnloadProduceGauge();
            }
            else if(IsLoadedLabelAndProduce())
            {
                OnLoadedLabelAndProduce();
            }
        }

        UpdateDisp();
        UpdateLoadedFlag();
    }

    /// <summary>
    /// With an icon, the text is anchored bottom-left at (28, 48), beside the icon. Without one, it
    /// is bottom-centred at x = 0 and lifted by its own height; for example, a 24-unit-high label
    /// sits at (0, 24).
    /// </summary>
    private void SetLabel(bool activeIcon)
    {
        if (m_abLabel != null && m_abLabel.gameObject != null)
        {
            Transform labelTrans = m_abLabel.transform.FindChild(PathLabel);
            if(labelTrans != null)
            {
                EarthUILabel label = labelTrans.GetComponent<EarthUILabel>();
                if (label != null)
                {
                    Vector3 pos = labelTrans.localPosition;
                    if (activeIcon)
                    {
                        label.pivot = UIWidget.Pivot.BottomLeft;
                        pos.x = LabelOffsetX;
                        pos.y = LabelOffsetY;
                    }
                    else
                    {
                        label.pivot = UIWidget.Pivot.Bottom;
                        pos.x = 0f;
                        pos.y = label.height;
                    }
                    labelTrans.localPosition = pos;
                }
            }
        }
    }

    /// <summary>
    /// Event-dungeon labels show titleId and labelid in two fixed text fields, and their button
    /// collider is disabled. Other kinds get labelid (an empty id keeps the current text) plus font
    /// size and colours from the icon's config, falling back to the label kind's config.
    /// </summary>
    private void UpdateLabel()
    {
        if (m_abLabel != null && m_abLabel.transform != null)
        {
            if ((eLABELKIND)m_labelkind == eLABELKIND.EVENT_DUNGEON)
            {
                uiUtil.SetLabelMsg(m_abLabel.transform, "Offset/Btn_Offset/Paper/Label", m_titleId);
                uiUtil.SetLabelMsg(m_abLabel.transform, "Offset/Btn_Offset/Event_Label", m_labelid);
                uiUtil.SetEnabled<BoxCollider>(m_abLabel.transform, "Offset/Btn_Offset", false);
            }
            else
            {
                Transform labelTrans = m_abLabel.transform.FindChild(PathLabel);
                if (labelTrans != null)
                {
                    EarthUILabel label = labelTrans.GetComponent<EarthUILabel>();
                    if (label != null)
                    {
                        if(!string.IsNullOrEmpty(m_labelid))
                        {
                            uiUtil.SetLabelMsg(label, m_labelid);
                        }

                        var iconConfig = euiMapObjMng.GetIconConfig(m_labelIcon);
                        if(iconConfig == null)
                        {
                            iconConfig = euiMapObjMng.GetKindConfig(m_labelkind);
                        }

                        if(iconConfig != null)
                        {
                            uiUtil.SetLabelFontSize(label, Mathf.RoundToInt(iconConfig.fontSize));
                            uiUtil.SetLabelColor(label, iconConfig.textColor);
                            uiUtil.SetLabelOutlineColor(label, iconConfig.outlineColor);
                        }
                    }
                }

                // Except for goal-mission labels, the icon is refreshed and the whole label
                // rescaled. With screenScale 1.2, a cleared label becomes 1.2 * 0.75 = 0.9.
                if ((eLABELKIND)m_labelkind != eLABELKIND.GOAL_MISSION_LOCATION)
                {
                    UpdateLabelIcon();

                    float scale = 1f;
                    if (m_clear || m_complete)
                    {
						scale *= ClearScale;
                    }
                    m_abLabel.transform.localScale = Vector3.one * (uiUtil.screenScale * scale);
                }
            }
        }
    }

    /// <summary>
    /// Picks the suffix for icons 3 and 6. While the event time value is 1, the base sprite stays;
    /// a complete or cleared object gets c; otherwise, once firstAnim is false, icon 3 gets b and
    /// icon 6 gets e. While firstAnim is true, the base sprite is kept and OnAnimEvent swaps in the
    /// b or e sprite during open2.
    /// </summary>
    private void UpdateLabelIcon()
    {
        if ((eLABELKIND)m_labelkind == eLABELKIND.GOAL_MISSION_LOCATION || (eLABELKIND)m_labelkind == eLABELKIND.EVENT_DUNGEON) return;

        if (m_abLabel != null && m_abLabel.transform != null)
        {
            Transform iconTrans = m_abLabel.transform.FindChild(PathIcon);
            if (iconTrans != null)
            {
                string iconSprite = euiMapObjMng.GetLabelIconFile(m_labelIcon);
                if (!string.IsNullOrEmpty(iconSprite))
                {
                    //アニメさせるアイコンはアニメ用のスプライト名に変更
                    switch (m_labelIcon)
                    {
                        case 3:
                            if (m_objTimeDisp == 1)
                            {
                                //何もしない
                            }
                            else if (m_complete)
                            {
                                iconSprite += "c";
                            }
                            else if (m_clear)
                            {
                                iconSprite += "c";
                            }
                            else if (!m_firstAnim)
                            {
                                iconSprite += "b";
                            }
                            break;
                        case 6:
                            if (m_objTimeDisp == 1)
                            {
                                //何もしない
                            }
                            else if (m_complete)
                            {
                                iconSprite += "c";
                            }
                            else if (m_clear)
                            {
                                iconSprite += "c";
                            }
                            else if (!m_firstAnim)
                            {
                                iconSprite += "e";
                            }
                            break;
                    }
                    uiUtil.SetSprite(iconTrans, iconSprite);
                }
            }

            // The clear mark uses the complete or the plain clear sprite at its original size,
            // scaled by the manager's value for that state.
            Transform clearTrans = m_abLabel.transform.FindChild(PathClear);
            if (clearTrans == null)
            {
                return;
            }

            string clearSprite = euiMapObjMng.GetClearInfoFile(m_complete);
            if (!string.IsNullOrEmpty(clearSprite))
            {
                uiUtil.SetSprite(clearTrans, clearSprite);
                uiUtil.SetSpriteSizeOriginal(clearTrans);
                clearTrans.localScale = Vector3.one * euiMapObjMng.GetClearInfoScale(m_complete);
            }
        }
    }

    /// <summary>
    /// Sets both the icon sprite and its info image from the unknown icon kind.
    /// </summary>
    private void UpdateUnknownIcon()
    {
        if (m_abUnknown != null && m_abUnknown.gameObject != null)
        {
            Transform iconTrans = m_abUnknown.transform.FindChild(PathUnknown);
            if (iconTrans != null)
            {
                uiUtil.SetSprite(iconTrans, euiMapObjMng.GetUnknownIconFile(m_unknownIcon));
            }

            iconTrans = m_abUnknown.transform.FindChild(PathUnknownInfo);
            if (iconTrans != null)
            {
                uiUtil.SetSprite(iconTrans, euiMapObjMng.GetUnknownInfoFile(m_unknownIcon));
            }
        }
    }

    /// <summary>
    /// Performs the deferred build once the produce parts and item sprite have loaded but are not
    /// yet set up. It then refreshes the item sprite, the gauge and the countdown.
    /// </summary>
    public void UpdateProduceIcon()
    {
        if (isProduce && !m_loadedSprite && IsLoadedLabelAndProduce() && !IsSetupedLabelAndProduce())
        {
            OnLoadedLabelAndProduce();
            UpdateLoadedFlag();
            m_loadedSprite = true;
        }

        if (m_abProduce != null && m_abProduce.transform != null)
        {
            bool wasActive = m_produceActive;

            uiUtil.SetSprite(m_abProduce.transform, "Offset/ItemIcon", m_produceItemId);
            UpdateProduceGauge(m_produceGaugeAnim);

            // Seconds until completion. If prodCompDt is 90 seconds ahead, the label shows a
            // 90-second span; once the time has passed, the icon is marked inactive.
            long time = m_map.prodCompDt - EarthUtil.NowUnixTime();
            if (time >= 0)
            {
                TimeSpan timeSpan = EarthUtil.FromUnixTime(m_map.prodCompDt) - EarthUtil.NowDateTime();
                uiUtil.SetUILabelTimeSpan(m_abProduce.transform, PathMission, timeSpan, 1, true);
                if (!m_produceActive)
                {
                    m_produceActive = true;
                }
            }
            else
            {
                m_produceActive = false;
            }

            // SetActive is called only on a change, so a running countdown does not re-enable the
            // object on every refresh.
            if (wasActive != m_produceActive)
            {
                uiUtil.SetActive(m_abProduce, m_produceActive);
            }
        }
    }

    /// <summary>
    /// Nothing happens unless an animator exists and the map is producing.
    /// </summary>
    private void UpdateProduceGauge(euiGaugeAnimator gaugeAnimator)
    {
        if (gaugeAnimator == null || m_map == null || !m_map.IsProduce()) return;

        // When the produce icon was built directly under this layout but is enabled, the gauge is
        // moved under one of its children.
        if(m_abProduce.transform.parent == m_transform && m_abProduce.isEnable)
        {
            uiUtil.SetParent(m_abProgressGauge.transform, m_abProduce.transform.FindChild("オフセットへのパス"));
        }

        // Progress is elapsed time over total time, both from the map. Start 1000, completion 1600
        // and now 1150 give 150 of 600, a quarter full; both values are narrowed to int.
        long startDt = m_map.GetProduceStartDt();
        long maxDt = m_map.GetProduceCompleteDt() - startDt;
        long nowDt = EarthUtil.NowUnixTime() - startDt;

        gaugeAnimator.SetValue((int)nowDt, false, (int)maxDt);
    }

    /// <summary>
    /// Refreshes the contents of the parts, then decides visibility. A part shows only if its
    /// display flag is set and it has something to show; nothing shows while the layout is
    /// invisible or culled; and the clear and new marks need the label icon. The text layout is
    /// chosen from the icon flag before the visibility checks are applied.
    /// </summary>
    public void UpdateDispImmediate()
    {
        m_objTimeDisp = UpdateEventTime();

        UpdateLabel();
        UpdateUnknownIcon();
        if (isProduce)
        {
            UpdateProduceIcon();
        }

        var isActiveLabel = IsDispFlag(eDispFlag.Label) && !string.IsNullOrEmpty(labelid);
        var isActiveLabelIcon = IsDispFlag(eDispFlag.LabelIcon) && !string.IsNullOrEmpty(euiMapObjMng.GetLabelIconFile(m_labelIcon));
        var isActiveClear = IsDispFlag(eDispFlag.Clear) && (m_clear || m_complete) && !m_new;
        var isActiveNew = IsDispFlag(eDispFlag.New) && m_new && !m_clear;
        var isActiveUnknown = IsDispFlag(eDispFlag.UnknownIcon) && m_unknownIcon != eUNKNOWNICON.None;

        // Icon-level LOD hides only the text; the icon and its marks may still show.
        if (m_dispOffLabel)
        {
            isActiveLabel = false;
        }

        SetLabel(isActiveLabelIcon);

        if (!m_visible || !m_lodVisible)
        {
            isActiveLabel = false;
            isActiveLabelIcon = false;
            isActiveClear = false;
            isActiveNew = false;
            isActiveUnknown = false;
            m_objTimeDisp = 0;
        }

        if (!isActiveLabelIcon)
        {
            isActiveClear = false;
            isActiveNew = false;
        }

        // Children are switched only while something in the label is visible. When everything is
        // off, the children keep their last state, and the close clip's close event deactivates
        // the whole label.
        if (m_abLabel != null && m_abLabel.transform != null)
        {
            bool visibleLabel = (isActiveLabel || isActiveLabelIcon || isActiveClear || isActiveNew);
            if (visibleLabel)
            {
                uiUtil.SetActive(m_abLabel.transform, PathLabel, isActiveLabel);
            }
            if (visibleLabel)
            {
                uiUtil.SetActive(m_abLabel.transform, PathIcon, isActiveLabelIcon);
            }
            if (visibleLabel)
            {
                uiUtil.SetActive(m_abLabel.transform, PathClear, isActiveClear);
            }
            if (visibleLabel)
            {
                uiUtil.SetActive(m_abLabel.transform, PathNew, isActiveNew);
            }
            if (visibleLabel)
            {
                // The time label needs both a positive event time value and visible text.
                uiUtil.SetActive(m_abLabel.transform, PathLabelTime, (m_objTimeDisp > 0 && isActiveLabel));
            }

            // The open or close clip plays only when the label's overall visibility changes, not
            // when a single child changes.
            if (HasFlag(m_activeFlag, eDispFlag.ABLabel) != visibleLabel)
            {
                SetFlag(ref m_activeFlag, eDispFlag.ABLabel, visibleLabel);
                PlayLabelAnim(visibleLabel ? AnimState.Open : AnimState.Close, false);
            }
        }

        if (m_abUnknown != null && m_abUnknown.transform != null)
        {
            if (HasFlag(m_activeFlag, eDispFlag.UnknownIcon) != isActiveUnknown)
            {
                SetFlag(ref m_activeFlag, eDispFlag.UnknownIcon, isActiveUnknown);
                PlayUnknownAnim(isActiveUnknown ? AnimState.Open : AnimState.Close, false);
            }
        }
    }

    /// <summary>
    /// Defers the work: any number of setter calls between two UpdateObjUI calls lead to one
    /// UpdateDispImmediate.
    /// </summary>
    public void UpdateDisp()
    {
        m_update = true;
    }

    /// <summary>
    /// Requires every bit of flag. With Label | Clear set, IsDispFlag(ABLabel) is false while
    /// IsDispLabel is true.
    /// </summary>
    public bool IsDispFlag(eDispFlag flag)
    {
        return (m_dispFlag & flag) == flag;
    }

    /// <summary>
    /// Goes through the dispFlag property, so a real change marks the display dirty.
    /// </summary>
    public void AddDispFlag(eDispFlag flag)
    {
        dispFlag |= flag;
    }

    /// <summary>
    /// Subtracting only the bits that are set clears them without borrowing. With Label | Clear
    /// (0x11), removing Label | New (0x41) subtracts 0x01 and leaves Clear (0x10).
    /// </summary>
    public void RemoveDispFlag(eDispFlag flag)
    {
        dispFlag -= (m_dispFlag & flag);
    }

    /// <summary>
    /// The object keeps its raised height unless the unknown icon is requested.
    /// </summary>
    private bool IsOffset()
    {
        return !IsDispFlag(eDispFlag.UnknownIcon);
    }

    private bool IsDispLabel()
    {
        return (m_dispFlag & eDispFlag.ABLabel) != 0;
    }

    /// <summary>
    /// True only if every bit of value is set, which is why the composite ABLabel group is added
    /// and removed as a whole.
    /// </summary>
    private bool HasFlag(eDispFlag flag, eDispFlag value)
    {
        return (flag & value) == value;
    }

    private void AddFlag(ref eDispFlag flag, eDispFlag value)
    {
        flag |= value;
    }

    private void RemoveFlag(ref eDispFlag flag, eDispFlag value)
    {
        flag -= (flag & value);
    }

    /// <summary>
    /// Returns whether the flag actually changed.
    /// </summary>
    private bool SetFlag(ref eDispFlag flag, eDispFlag key, bool value)
    {
        if(value)
        {
            if (!HasFlag(flag, key))
            {
                AddFlag(ref flag, key);
                return true;
            }
        }
        else
        {
            if (HasFlag(flag, key))
            {
                RemoveFlag(ref flag, key);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// On a real change, the manager is asked to update this object; the display is marked dirty in
    /// either case.
    /// </summary>
    protected override void SetVisible(bool visible)
    {
        if (m_visible != visible)
        {
            m_visible = visible;
            var mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapObjMng>();
            if (mng != null)
            {
                mng.UpdateObjUI(this);
            }
        }
        UpdateDisp();
    }

    /// <summary>
    /// True if any of the four parts is active.
    /// </summary>
    public override bool IsActive()
    {
        if (uiUtil.IsActive(m_abLabel)) return true;
        if (uiUtil.IsActive(m_abUnknown)) return true;
        if (uiUtil.IsActive(m_abProduce)) return true;
        if (uiUtil.IsActive(m_abProgressGauge)) return true;
        return false;
    }

    /// <summary>
    /// Does nothing until every requested part has loaded. Visibility combines the caller's flag,
    /// the LOD display check and an on-screen test. A change to visibility or to the icon LOD marks
    /// the display dirty, and a dirty display is refreshed at the end.
    /// </summary>
    public void UpdateObjUI(euiMapObjLOD lod, bool visible)
    {
        if (m_loaded && lod != null)
        {
            bool active = visible && lod.CheckDisp(this);
            bool dispOffLabel = lod.CheckIconLOD(this);

            if (active)
            {
                if (m_objTrans != null)
                {
                    // Moves the object between its snapshot height and y = 0 when the unknown-icon
                    // request changes, comparing y first to skip redundant writes.
                    if(m_offset != IsOffset())
                    {
                        m_offset = !m_offset;
                        if (m_offset)
                        {
                            if (m_objTrans.localPosition.y != m_objPos.y)
                            {
                                m_objTrans.localPosition = m_objPos;
                            }
                        }
                        else
                        {
                            if (m_objTrans.localPosition.y != 0f)
                            {
                                m_objTrans.localPosition = new Vector3(m_objPos.x, 0f, m_objPos.z);
                            }
                        }
                    }

                    // The world position is projected into UI space, raised by offsetY, and tested
                    // against half the screen size. With a width of 1280, any x outside -640..640
                    // counts as off screen.
                    var screenPos = SingletonMonoBehaviour<nguiMng>.instance.PositionW2U(m_objTrans.position);
                    screenPos.y += (m_objPos.y * offsetY * uiUtil.screenHeight / 2f);

                    var size = new Vector2(uiUtil.screenWidth / 2f, uiUtil.screenHeight / 2f);
                    if (screenPos.x < -size.x || size.x < screenPos.x)
                    {
                        active = false;
                    }

                    if (screenPos.y < -size.y || size.y < screenPos.y)
                    {
                        active = false;
                    }

                    // The layout is moved even when it has been culled.
                    m_transform.localPosition = screenPos;
                }
            }

            if (m_lodVisible != active)
            {
                m_lodVisible = active;
                UpdateDisp();
            }

            if (m_dispOffLabel != dispOffLabel)
			{
				m_dispOffLabel = dispOffLabel;
				UpdateDisp();
			}

            if (m_update)
            {
                UpdateDispImmediate();
                m_update = false;
            }
        }
    }

    /// <summary>
    /// Searches the object transform and its parents for a unit; returns null while no object
    /// transform is set.
    /// </summary>
    public objUnit GetUnit()
    {
        return m_objTrans != null ? m_objTrans.GetComponentInParent<objUnit>() : null;
    }

    /// <summary>
    /// Hooks press, release and click on the child at path, or on trans itself when path is empty.
    /// </summary>
    private void AddTouchEvent(Transform trans, string path)
    {
		if(trans != null)
		{
			if (!string.IsNullOrEmpty(path))
			{
				trans = trans.FindChild(path);
			}
			euiButton.AddTouchEvent(trans, EarthUIButton.Trigger.OnPress, OnPressIcon);
			euiButton.AddTouchEvent(trans, EarthUIButton.Trigger.OnRelease, OnReleaseIcon);
            euiButton.AddTouchEvent(trans, EarthUIButton.Trigger.OnClick, OnTouchIcon);
        }
    }

    //ボタンを押しん中は他のボタンを押せないようにする
	private void OnPressIcon(GameObject obj)
	{
		m_isPlay = true;
	}
	private void OnReleaseIcon(GameObject obj)
	{
		m_isPlay = false;
	}

    //クリック
    public void OnTouchIcon(GameObject obj)
    {
        // Ignored when the object has no unit. An open unknown icon plays its touch clip and the
        // unit becomes the touched unit. Touch processing then runs unless the info window already
        // shows this same map object.
        objUnit unit = GetUnit();
        if(unit != null)
        {
            if(m_animUnknown != AnimState.Close)
            {
                PlayUnknownAnim(AnimState.Touch, false);
            }

            SingletonMonoBehaviour<nguiMng>.instance.touchedUnit = unit;
            bool isDisp = true;
            var infoWin = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiObjInfo>();
            if (infoWin != null && infoWin.IsDisp())
            {
                var data = infoWin.InfoData;
                var map = unit.GetMap();
                if (data != null && map != null && data.objId == map.id)
                {
                    isDisp = false;
                }
            }
            if (isDisp)
            {
                SingletonMonoBehaviour<earthUI>.instance.SingleTouchProcess_Up(0f, true);
            }
        }
    }

    /// <summary>
    /// Returns any part left in the touch state to idle.
    /// </summary>
    public void StopAnim()
    {
        if(m_animLabel == AnimState.Touch)
        {
            PlayLabelAnim(AnimState.Idle, false);
        }
        if (m_animUnknown == AnimState.Touch)
        {
            PlayUnknownAnim(AnimState.Idle, false);
        }
    }
    
    private bool IsTrans(nguiObject obj, Transform trans)
    {
        return obj != null && trans != null ? obj.transform == trans : false;
    }

    /// <summary>
    /// Maps the state to a clip; idle is started and then stopped at once. m_playAnim is raised
    /// only for open and close, and touch input stays enabled except while closing.
    /// </summary>
    private void PlayAnim(Transform trans, AnimState state)
    {
        if(trans != null)
        {
            string animName = null;
            bool isIdle = false;
            switch(state)
            {
                case AnimState.Idle:
                    animName = "idle";
                    isIdle = true;
                    break;
                case AnimState.Close:
                    animName = "close";
                    break;
                case AnimState.Touch:
                    animName = "touch";
                    break;
                case AnimState.Open:
                    // IsOpen2 is evaluated first and has side effects on the label, so those run
                    // on every open. open2 is used only while firstAnim is set, and firstAnim is
                    // then cleared.
                    animName = (IsOpen2(trans) && m_firstAnim) ? "open2" : "open";
                    m_firstAnim = false;
                    break;
            }
            if (!string.IsNullOrEmpty(animName))
            {
                m_playAnim = (animName != "touch" && !isIdle);
                m_animEventCount = 0;
                uiUtil.PlayAnim(trans, animName);
                if (isIdle)
                {
                    uiUtil.StopAnim(trans);
                }
            }
            euiButton.SetTouchEventEnable(trans, state != AnimState.Close, true);
        }
    }

    /// <summary>
    /// True for the unknown icon and the label. For the label, it also shows the info image and
    /// refreshes the icon when the icon is 3 or 6, and hides the image otherwise.
    /// </summary>
    private bool IsOpen2(Transform trans)
    {
        if (IsTrans(m_abUnknown, trans))
        {
            return true;
        }
        else if (IsTrans(m_abLabel, trans))
        {
            var isActive = (m_labelIcon == 3 || m_labelIcon == 6);
            if(isActive)
            {
                UpdateLabelIcon();
            }
            uiUtil.SetActive(m_abLabel.transform, PathDungeonInfo, isActive);
            return true;
        }
        return false;
    }

    /// <summary>
    /// A repeated state is ignored unless force is set. The state is recorded even if the label is
    /// not yet instantiated.
    /// </summary>
    private void PlayLabelAnim(AnimState state, bool force = false)
    {
        if(m_animLabel != state || force)
        {
            m_animLabel = state;
            if(m_abLabel != null && m_abLabel.transform != null)
            {
                PlayAnim(m_abLabel.transform, m_animLabel);
            }
        }
    }

    private void PlayUnknownAnim(AnimState state, bool force = false)
    {
        if (m_animUnknown != state || force)
        {
            m_animUnknown = state;
            if (m_abUnknown != null && m_abUnknown.transform != null)
            {
                PlayAnim(m_abUnknown.transform, m_animUnknown);
            }
        }
    }

    public bool IsPlayAnim()
    {
        return m_playAnim;
    }
    
    /// <summary>
    /// Receives clip events from the label, the unknown icon and the produce icon. Each event
    /// lowers the playing state, except the first open2 event with a label icon set, which keeps it
    /// raised. For icons 3 and 6 on the label, that event swaps in the b or e sprite and plays a
    /// sound if the sprite differs.
    /// </summary>
    private void OnAnimEvent(GameObject obj, string tag)
    {
        m_playAnim = false;

        if (obj != null)
        {
            if (tag == "open2")
            {
                if (m_animEventCount == 0 && m_labelIcon != 0)
                {
                    m_playAnim = true;
                    m_animEventCount++;

                    if (m_labelIcon == 3 || m_labelIcon == 6)
                    {
                        if (m_abLabel != null && m_abLabel.transform != null && obj == m_abLabel.gameObject)
                        {
                            var sprName = euiMapObjMng.GetLabelIconFile(m_labelIcon);
                            if (!string.IsNullOrEmpty(sprName))
                            {
                                if (m_labelIcon == 3)
                                {
                                    sprName += "b";
                                }
                                else
                                {
                                    sprName += "e";
                                }

                                Transform iconTrans = m_abLabel.transform.FindChild(PathIcon);
                                if (iconTrans != null)
                                {
                                    EarthUISprite uisrpRender = iconTrans.GetComponent<EarthUISprite>();
                                    if (uisrpRender != null)
                                    {
                                        var spr = uisrpRender.spriteRenderer == null ? null : uisrpRender.spriteRenderer.sprite;
                                        var isDiff = spr == null ? true : spr.name != sprName;
                                        if (isDiff)
                                        {
                                            uiUtil.SetSprite(uisrpRender, sprName);
                                            SingletonMonoBehaviour<SoundMng>.instance.PlaySE("DUNGEON_OPEN");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (tag == "close")
            {
                // A close event deactivates the object; any other event except touch stops the
                // clip.
                uiUtil.SetActive(obj, false);
            }
            else if (tag != "touch")
            {
                uiUtil.StopAnim(obj);
            }
        }
    }

    /// <summary>
    /// Creates the event helper only when the object id has a display entry with a positive event
    /// subcategory; otherwise any earlier helper stays.
    /// </summary>
    public void SetEvent(string objid)
    {
        if (!string.IsNullOrEmpty(objid))
        {
            var dispMast = SingletonMonoBehaviour<dbObjDispMast>.instance.Get(objid);
            if (dispMast != null)
            {
                Int32 subCategory = SingletonMonoBehaviour<dbObjDispMast>.instance.GetEventSubCategory(objid);
                if (subCategory > 0)
                {
                    m_event = new euiMapObjEvent(dispMast, subCategory);
                }
            }
        }
    }

    /// <summary>
    /// Returns 0 when there is no event, for goal-mission and event-dungeon labels, or before the
    /// label is instantiated. The result of the event's Update becomes m_objTimeDisp.
    /// </summary>
    private int UpdateEventTime()
    {
        if (m_event == null) return 0;
        if ((eLABELKIND)m_labelkind == eLABELKIND.GOAL_MISSION_LOCATION) return 0;
        if ((eLABELKIND)m_labelkind == eLABELKIND.EVENT_DUNGEON) return 0;
        if (m_abLabel == null) return 0;
        if (m_abLabel.gameObject == null) return 0;

        // The time label component is looked up once and cached on the event; if it is missing, 0
        // is returned and the lookup is retried on the next call.
        if(m_event.labelTime == null)
        {
            var label = uiUtil.FindComponent<EarthUILabel>(m_abLabel.transform, euiMapObj.PathLabelTime);
            if (label == null) return 0;
            m_event.labelTime = label;
        }

        return m_event.Update();
    }
}
