/*
 * Keeps four avatar model slots, three for the player's party and one for a friend, under a scene
 * root found at Start, and lays them out for each screen that shows them. Callers pick a display
 * mode with RequestDispMode or ChangeDispMode. Each Update applies that mode to every slot through
 * UpdateDispMode, then runs the layout method for Equipment, CharaMake, Party or Friend. The
 * Setup*WindowAvatar methods reset the shared position, zoom, look-height and rotation state and
 * start the 3D camera, and the drag methods feed velocities that the layout methods decay each
 * frame. Loading, layout and mode changes all rely on Start having created the slots.
 */
using System.Collections;
using UnityEngine;

public class AvatarMng : SingletonMonoBehaviour<AvatarMng>
{
    /// <summary>
    /// Slots 0 to 2 hold party members; the last slot, index MemberCount - 1 (3), is the friend
    /// slot.
    /// </summary>
    public const int MemberCount = 4;
    /// <summary>
    /// Also used as the friend slot's index, since it equals MemberCount - 1.
    /// </summary>
    private const int PlayerMemberCount = 3;

    /// <summary>
    /// Range -1..1 when set through SetEquipmentAvatarCenter; the layout methods mirror x and scale
    /// it by the camera aspect.
    /// </summary>
    private Vector2	m_equipmentPosition		= Vector2.zero;
    public Color32[]	m_hairColors;
    public Color32[]	m_eyeColors;
    public Color32[]	m_skinColors;

    public bool isHIPriorityMode = false;

	public float HeadPartsOffset = -2.5f;
	public float BodyPartsOffset = -1.5f;
	public float LegPartsOffset = -0.75f;

	public float HeadPartsScale = 1.0f;
	public float BodyPartsScale = 1.0f;

    public float m_captureHeight = -4.0f;
    public float m_captureScale = 1.50f;

    /// <summary>
    /// Set only after LoadAvatarResourcesCore has started all three party loads, which is before
    /// their models are built.
    /// </summary>
    public bool m_isLoadedResourceCore { get; private set; }

    private GameObject m_root = null;

	/// <summary>
	/// Party ring layout: offset scales the ring's radius vector, depth is that vector's y part,
	/// and range is the extra scale the front of the ring gets over the back.
	/// </summary>
	private float m_partyAvatarAllHeight;
    private float m_partyAvatarScale = 1.0f;
    private float m_partyAvatarOffset = 1.0f;
    private float m_partyAvatarRange = 0.15f;
	private float m_partyAvatarDepth = -0.1f;
    
    /// <summary>
    /// Degrees about Y. Speed is an inertia that SmoothDamp decays to 0, Accel is SmoothDamp's
    /// velocity reference, and LastDelta is the frame time at drag release, used to keep inertia
    /// steps independent of frame rate.
    /// </summary>
    private float m_equipmentRotation       = 0.0f;
    private float m_equipmentRotationSpeed  = 0;
    private float m_equipmentRotationAccel  = 0;
    private float m_equipmentRotationLastDelta = 1;

    /// <summary>
    /// Clamped to 0..1 by the layout methods; it blends the scale from m_equipmentDef up to
    /// m_equipmentDef + range and sets how far look height lowers the avatar.
    /// </summary>
    private float m_equipmentZoomRatio		= 0.5f;

    /// <summary>
    /// Kept in 0..1 by the layout methods; it is multiplied by the zoom ratio to lower the avatar,
    /// so it has no effect at zoom 0.
    /// </summary>
    private float m_equipmentLookHeight		= 0.5f;

    private float m_equipmentLookSpeed		= 0;
    private float m_equipmentLookAccel		= 0;
    private float m_equipmentLookLastDelta  = 1;

    private bool m_equipmentAvatarHeadFlag  = true;

    private Material m_composerMat          = null;

    /// <summary>
    /// True when the root object "Avatar" was found, false when "Avatar_Chara" was used instead.
    /// </summary>
    private bool isMapUnity                 = false;

    /// <summary>
    /// Base scale at zoom 0: the equipment setup uses 0.25, the party and friend setups use 0.125.
    /// </summary>
    private float m_equipmentDef			= 0.25f;

    /// <summary>
    /// Slot shown in Equipment mode; SetEquipmentAvatarIndex keeps it in 0..3, and
    /// UpdateCharaMakeWindowAvatar rewrites it each frame.
    /// </summary>
    private int m_equipmentAvatarIndex		= 0;

	private AvatarModel[]		m_avatarResource = new AvatarModel[MemberCount];

	/// <summary>
	/// The requested mode takes effect only when UpdateDispMode copies it into the current mode.
	/// </summary>
	private AvatarModel.DispMode	m_current_disp_mode = AvatarModel.DispMode.None;
	private AvatarModel.DispMode	m_req_disp_mode = AvatarModel.DispMode.None;

	private GameObject	m_loadObjPrefab = null;

    private float m_charaMakeOffset		= 1;
    private bool m_isCharaMake			= false;

    /// <summary>
    /// Number of party ring slots and of slots told about battle start and end.
    /// </summary>
    private int currentMemberCount		= PlayerMemberCount;

    public bool IsMapUnity()
    {
        return isMapUnity;
    }

    /// <summary>
    /// When neither root object exists, the manager deactivates its GameObject and returns before
    /// creating any slot, so UpdateDispMode and the load methods have no models to work on.
    /// </summary>
    public void Start()
    {
        m_root = GameObject.Find("Avatar");
        if (m_root != null)
        {
            isMapUnity = true;
        }
        else
        {
            m_root = GameObject.Find("Avatar_Chara");
            isMapUnity = false;
            if(m_root==null)
            {
                this.gameObject.SetActive(false);
                return;
            }
        }

		m_loadObjPrefab = Resources.Load("Prefab/AvatarLoadObj", typeof(GameObject)) as GameObject;

        for (int i = 0; i < MemberCount; i++)
        {
            m_avatarResource[i] = AvatarModel.CreateInstance();
            // Each slot's kind is "avatar1" followed by its number, e.g. slot 0 gets "avatar11"
            // and slot 3 gets "avatar14"; GetAvatar(string) searches these kinds.
            m_avatarResource[i].SetKind("avatar1" + (i + 1));
            m_avatarResource[i].SetLoadPriority(40);
        }
        // Slot 0 gets its own load priority, different from the value the loop gives the other
        // slots.
        m_avatarResource[0].SetLoadPriority(20);

        Material mat = Resources.Load("Materials/ComposerMat") as Material;
        // Instantiate makes a copy of the loaded material, and GetComposerMaterial hands out this
        // copy instead of the shared asset.
        m_composerMat = Instantiate(mat) as Material;
    }

    public GameObject CreateLoadObj()
    {
		// The returned object is hidden from the hierarchy and is destroyed through DeleteLoadObj.
		GameObject loadObj = Instantiate(m_loadObjPrefab) as GameObject;
        loadObj.SetActive(true);
        loadObj.hideFlags = HideFlags.HideInHierarchy;
        loadObj.name = "load_obj";
        return loadObj;
    }

	public void DeleteLoadObj(GameObject loadObj)
	{
		Destroy(loadObj);
	}

	public Transform root
	{
		// Requires Start to have found a root object.
		get {return m_root.transform;}
	}

	public void LoadAvatarResources()
	{
		StartCoroutine( LoadAvatarResourcesCore() );
	}

	public void LoadAvatarResource(entityMember member)
	{
		StartCoroutine( LoadAvatarResourceCore(member) );
	}

    public void LoadFriendAvatar(entityMember friend)
    {
        // Runs at once without a coroutine, unlike the party load methods.
        LoadFriendAvatarCore(friend);
    }

	private IEnumerator LoadAvatarResourcesCore()
	{
		int	count = PlayerMemberCount;

		for(int i=0;i<count;i++)
		{
			// Loads party 1 members 1 to 3 one after another; each step waits only until that slot
			// has started building, not until it is ready.
			yield return StartCoroutine( LoadAvatarResourceCore(SingletonMonoBehaviour<dbMember>.instance.GetMember(1, i+1) ) );
		}

		m_isLoadedResourceCore = true;
	}
	
	public IEnumerator LoadAvatarResourceCore(entityMember member)
	{
		if( member == null ){yield break;}

		// Party order is clamped to 1..4, then made zero-based: order 0 goes to slot 0, and order
		// 7 goes to slot 3, the friend slot.
		int		index = Mathf.Clamp(member.partyorder, 1, MemberCount) - 1;

		AvatarModel		avatar = GetAvatar(index);

		AvatarBase.AvatarInfo		info = AvatarUtil.GetAvatarInfo(member.partynum, member.partyorder);

		avatar.SetAvatarInfo(info);
		avatar.StartCreate();
	}

    public void LoadFriendAvatarCore(entityMember member)
    {
        if (member == null) { return; }
        AvatarBase.AvatarInfo info = AvatarUtil.GetAvatarInfo(member.partynum, member.partyorder);
        int index = MemberCount - 1;

        AvatarModel avatar = GetAvatar(index);
        // If the info is unchanged the existing model is kept; otherwise the old models are
        // destroyed before the rebuild starts.
        if (!avatar.IsSameAvatarInfo(info))
        {
            avatar.DestroyModels(true);
        }
        else
        {
            return;
        }

        avatar.SetAvatarInfo(info);
        avatar.StartCreate();
    }

	public void RequestDispMode(AvatarModel.DispMode mode)
	{
		// Takes effect on the next Update.
		m_req_disp_mode = mode;
	}

	public void ChangeDispMode(AvatarModel.DispMode mode)
	{
		// Applies the mode at once instead of waiting for the next Update.
		m_req_disp_mode = mode;
		UpdateDispMode();
	}

	public AvatarModel.DispMode GetDispMode()
	{
		return m_current_disp_mode;
	}


	public AvatarModel GetAvatar(int index)
	{
		return m_avatarResource[index];
	}

    public AvatarModel GetAvatar(string kind)
    {
        // Uses a substring match and returns the first hit, so "avatar1" finds slot 0 even though
        // every kind contains it.
        foreach(var avatar in m_avatarResource)
        {
            if (!string.IsNullOrEmpty(avatar.GetKind()) && avatar.GetKind().Contains(kind))
            {
                return avatar;
            }
        }
        return null;
    }

    public bool IsReady(int index)
	{
		return m_avatarResource[index] != null && m_avatarResource[index].IsReady();
	}

    bool IsExist(int index)
    {
        return m_avatarResource[index] != null;
    }

	/// <summary>
	/// The index only decides whether to check; the Animator search covers every child of this
	/// manager's GameObject, and one Animator with a controller is enough.
	/// </summary>
	public bool IsAnimationReady( int index )
	{
		if( AvatarMng.instance.GetAvatar(index) != null )
		{
			Animator[] animators = gameObject.GetComponentsInChildren<Animator>();
			if( animators != null )
			{
				foreach( var animator in animators )
				{
					if( animator.runtimeAnimatorController != null )
					{
						return true;	// １人でも準備できていればTrue
					}
				}
			}
		}
		return false;
	}

    public AvatarModel GetEquipmentAvatar()
    {
        return GetAvatar(m_equipmentAvatarIndex);
    }

    public void SetEquipmentAvatarIndex(int index)
    {
        m_equipmentAvatarIndex = Mathf.Clamp(index, 0, MemberCount-1);
    }

    public Texture2D CreateFaceTexture(AvatarBase.AvatarInfo info)
    {
        // A 128x128 texture cleared to transparent, so the caller always gets a blank texture
        // until a capture fills it.
        Texture2D texture = new Texture2D(128, 128, TextureFormat.ARGB32, false);
        {
            Color[] colors = texture.GetPixels();
            int length = colors.Length;
            for (int i = 0; i < length; ++i)
            {
                colors[i] = Color.clear;
            }
            texture.SetPixels(colors);
            texture.Apply();
        }
        // With initialCapture set, the flag is reset and no capture starts, so the texture stays
        // blank.
        if (info.initialCapture)
        {
            info.initialCapture = false;
        }
        else
        {
            uiCameraMng.instance.StartCaptureAvatar(texture, info);
        }
        return texture;
    }

    public RenderTexture CreateItemTexture(string item_id, bool isWeapon, bool isBoy = true)
    {
        string equipment_id = AvatarUtil.GetEquipmentID(item_id);
        int category = 0;
        // The capture runs as a coroutine and fills this texture later; IsItemTextureRendered
        // reports when it is done, and DestroyItemTexture ends the capture.
        RenderTexture texture = RenderTextureMng.New(512, 256, 32, RenderTextureFormat.ARGB32);

        entityEquipment equipment = SingletonMonoBehaviour<dbEquipment>.instance.Get(item_id);
        if (equipment != null)
        {
            // Category stays 0 when there is no equipment record for the item.
            category = equipment.category;
        }
        StartCoroutine(uiCameraMng.instance.StartCaptureItem(texture, equipment_id, isWeapon, isBoy, category));

        return texture;
    }

    public RenderTexture CreateItemsTexture(string[] item_id)
    {
        RenderTexture texture = RenderTextureMng.New(512, 256, 32, RenderTextureFormat.ARGB32);

        StartCoroutine(uiCameraMng.instance.StartCaptureItems(texture, item_id));

        return texture;
    }

    public bool IsItemTextureRendered()
    {
        return uiCameraMng.instance.IsRendered();
    }

    public void DestroyItemTexture()
    {
        uiCameraMng.instance.EndCaptureItem();
    }

	void Update()
	{
		// The pending mode is applied first, so the layout below already matches a mode requested
		// earlier in the same frame.
		UpdateDispMode();

		if( m_current_disp_mode == AvatarModel.DispMode.Equipment )
		{
			UpdateEquipmentWindowAvatar();
		}
		else if ( m_current_disp_mode == AvatarModel.DispMode.CharaMake )
		{
			UpdateCharaMakeWindowAvatar();
		}
		else if ( m_current_disp_mode == AvatarModel.DispMode.Party )
		{
			UpdatePartyWindowAvatar();
		}
        else if (m_current_disp_mode == AvatarModel.DispMode.Friend)
		{
			UpdateFriendWindowAvatar();
		}
	}

	public void ReviveAvatars()
	{
		for( int i = 0; i < MemberCount; ++ i )
		{
			if( m_avatarResource[i] != null && m_avatarResource[i].CheckAttribute(AvatarModel.ATTRIBUTE.DEAD) )
			{
				m_avatarResource[i].OnRevive();
			}
		}
	}

	private void UpdateDispMode()
	{
		// Does nothing until all four slots exist, which also covers the case where Start
		// deactivated the manager. Once they exist, the mode is applied to the slots on every
		// call, not only when it changes.
		for( int i = 0; i < MemberCount; ++ i )
		{
			if( m_avatarResource[i] == null )
			{
				return;
			}
		}

		if( m_current_disp_mode != m_req_disp_mode )
		{
			m_current_disp_mode = m_req_disp_mode;
		}

		switch( m_current_disp_mode )
		{
			case AvatarModel.DispMode.Field :
			{
				// Only the first slot that is not DEAD is shown, parented to slot 0's
				// field parent. Every other slot is hidden and its transporter is reset to NONE.
				bool	first = false;
				// Example: slot 0 DEAD and slot 1 alive. Slot 0 is hidden, its transporter is
				// saved and reset to NONE, and slot 1 becomes the shown avatar and takes that
				// saved transporter. Slots after the shown one are hidden and reset in the same
				// way.
				eTRANSPORT		transportType = eTRANSPORT.NONE;
				for( int i = 0; i < MemberCount; ++ i )
				{
					// 1人目以外は足の動きをつけない
					if( !first && !m_avatarResource[i].CheckAttribute(AvatarModel.ATTRIBUTE.DEAD))
					{
						first = true;
						m_avatarResource[i].SetFieldParent( m_avatarResource[0].GetFieldParent() );
						m_avatarResource[i].SetDispMode( AvatarModel.DispMode.Field );
						if( transportType != eTRANSPORT.NONE )
						{
							m_avatarResource[i].ChangeTransporter(transportType);
						}
					}
					else
					{
						m_avatarResource[i].SetDispMode( AvatarModel.DispMode.Hidden );
						// とりあえず現在の足場を取得しておく
						transportType = m_avatarResource[i].GetTransporter();
						// 表示なのにTransportが残ってたりすると削除できないのでNoneに変更する
						m_avatarResource[i].ChangeTransporter(eTRANSPORT.NONE);
					}
				}
			}
			break;

			case AvatarModel.DispMode.FieldEvent :
			{
				for( int i = 0; i < MemberCount; ++ i )
				{
					m_avatarResource[i].SetDispMode( AvatarModel.DispMode.FieldEvent );
				}
			}
			break;

			case AvatarModel.DispMode.Equipment :
			{
				for( int i = 0; i < MemberCount; ++ i )
				{
					if( i == m_equipmentAvatarIndex )
					{
						m_avatarResource[i].SetDispMode( AvatarModel.DispMode.Equipment );
					}
					else
					{
						m_avatarResource[i].SetDispMode( AvatarModel.DispMode.Hidden );
					}
				}
				break;
			}

			case AvatarModel.DispMode.CharaMake :
			{
				for( int i = 0; i < PlayerMemberCount; ++ i )
				{
					m_avatarResource[i].SetDispMode( AvatarModel.DispMode.CharaMake );
				}
				// Slot 3, the friend slot, is hidden while the three party slots are shown.
				m_avatarResource[PlayerMemberCount].SetDispMode( AvatarModel.DispMode.Hidden );
			}
			break;

			case AvatarModel.DispMode.Party :
			{
				m_avatarResource[0].SetDispMode( AvatarModel.DispMode.Party );
				m_avatarResource[1].SetDispMode( AvatarModel.DispMode.Party );
				m_avatarResource[2].SetDispMode( AvatarModel.DispMode.Party );
				m_avatarResource[3].SetDispMode( AvatarModel.DispMode.Hidden );
			}
			break;

		    case AvatarModel.DispMode.Friend:
		    {
		        // Only the friend slot changes; slots 0 to 2 keep whatever mode they already had.
		        m_avatarResource[PlayerMemberCount].SetDispMode(AvatarModel.DispMode.Friend);
		    }
		        break;

		    case AvatarModel.DispMode.SubWindow :
			case AvatarModel.DispMode.Hidden :
			{
				for( int i = 0; i < MemberCount; ++ i )
				{
					m_avatarResource[i].SetDispMode( m_current_disp_mode );
				}
			}
			break;

            case AvatarModel.DispMode.SubWindow_Home:
		    {
		        // The wait animation flag is set only when SetDispMode returns true, and each
		        // party slot has its own flag name.
		        if( m_avatarResource[0].SetDispMode(AvatarModel.DispMode.SubWindow_Home) )
		        {
		            m_avatarResource[0].AnimationBool("Home_Wait1", true);
		        }
		        if( m_avatarResource[1].SetDispMode(AvatarModel.DispMode.SubWindow_Home) )
		        {
		            m_avatarResource[1].AnimationBool("Home_Wait2", true);
		        }
		        if( m_avatarResource[2].SetDispMode(AvatarModel.DispMode.SubWindow_Home) )
		        {
		            m_avatarResource[2].AnimationBool("Home_Wait3", true);
		        }
                m_avatarResource[3].SetDispMode(AvatarModel.DispMode.Hidden);
            }
                break;

            // SubWindow_Multi and None leave every slot in the mode it already had.
            case AvatarModel.DispMode.SubWindow_Multi:
            {
		    }
                break;

            case AvatarModel.DispMode.None:
            {

		    }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Friend mode is only requested here and applies on the next Update. The core coroutine has no
    /// yield before its end, so it finishes inside StartCoroutine, before the first layout call
    /// below.
    /// </summary>
    public void SetupFriendWindowAvatar(AvatarBase.AvatarInfo info)
    {
        RequestDispMode(AvatarModel.DispMode.Friend);
        m_equipmentPosition = Vector2.zero;
        m_equipmentRotation = 0;
        m_equipmentRotationSpeed = 0;
        m_equipmentRotationAccel = 0;
        m_equipmentRotationLastDelta = 1;

        m_equipmentZoomRatio = 0;

        m_equipmentLookHeight = 0.5f;
        m_equipmentLookSpeed = 0;
        m_equipmentLookAccel = 0;
        m_equipmentLookLastDelta = 1;

        // Same reset as SetupPartyWindowAvatar: zoom 0 means drag changes to look height have no
        // effect until a zoom is set.
        m_equipmentDef			= 0.125f;

        StartCoroutine(SetupFriendWindowAvatarCore(info));

        uiCameraMng.instance.Start3DCamera();
        UpdateFriendWindowAvatar();
    }
    private IEnumerator SetupFriendWindowAvatarCore(AvatarBase.AvatarInfo info)
    {
        int index = MemberCount - 1;

        AvatarModel avatar = GetAvatar(index);
        if (!avatar.IsSameAvatarInfo(info))
        {
            avatar.DestroyModels(true);
        }
        else
        {
            yield break;
        }

        avatar.SetAvatarInfo(info);
        avatar.StartCreate();
    }
    public void EndFriendWindowAvatar()
    {
        // Returns to Field mode on the next Update; the friend model is kept until DestroyFriend
        // or a new friend load.
        RequestDispMode(AvatarModel.DispMode.Field);
        uiCameraMng.instance.End3DCamera();
    }
    public void DestroyFriend()
    {
        int index = MemberCount - 1;
        AvatarModel avatar = AvatarMng.instance.GetAvatar(index);
        if (avatar != null)
        {
            avatar.DestroyModels(true);
        }
    }

    public void SetupPartyWindowAvatar()
    {
        RequestDispMode(AvatarModel.DispMode.Party);
        m_equipmentPosition = Vector2.zero;
        m_equipmentRotation = 0;
        m_equipmentRotationSpeed = 0;
        m_equipmentRotationAccel = 0;
        m_equipmentRotationLastDelta = 1;

        m_equipmentZoomRatio = 0;

        m_equipmentLookHeight = 0.5f;
        m_equipmentLookSpeed = 0;
        m_equipmentLookAccel = 0;
        m_equipmentLookLastDelta = 1;

        m_equipmentDef = 0.125f;

        // The party ring always starts with three slots, 120 degrees apart.
        currentMemberCount = PlayerMemberCount;

        uiCameraMng.instance.Start3DCamera();
        UpdatePartyWindowAvatar();
    }

    public void EndPartyWindowAvatar()
    {
        RequestDispMode(AvatarModel.DispMode.SubWindow);
        uiCameraMng.instance.End3DCamera();
    }

	public void SetupEquipmentWindowAvatar(bool isCharaMake = false, float offset = 0.5f)
	{
		m_isCharaMake = isCharaMake;
		// The offset is how far apart the three CharaMake avatars are placed sideways.
		m_charaMakeOffset = offset;
		SetupEquipmentWindowAvatarCore();
	}

	public void EndEquipmentWindowAvatar(bool is_copy)
    {
        RequestDispMode(AvatarModel.DispMode.Field);
        uiCameraMng.instance.End3DCamera();
    }

    public Material GetComposerMaterial()
    {
        return m_composerMat;
    }

    private void SetupEquipmentWindowAvatarCore()
    {
		if( !m_isCharaMake )
		{
	        RequestDispMode(AvatarModel.DispMode.Equipment);
		}
		else 
		{
	        RequestDispMode(AvatarModel.DispMode.CharaMake);
		}
        m_equipmentPosition = Vector2.zero;
        m_equipmentRotation = 0;
        m_equipmentRotationSpeed = 0;
        m_equipmentRotationAccel = 0;
        m_equipmentRotationLastDelta = 1;

        m_equipmentZoomRatio = 0;

        m_equipmentLookHeight = 0.5f;
        m_equipmentLookSpeed = 0;
        m_equipmentLookAccel = 0;
        m_equipmentLookLastDelta = 1;

        m_equipmentDef		= 0.25f;

        uiCameraMng.instance.Start3DCamera();
        UpdateEquipmentWindowAvatar();
    }

	public void SetEquipmentAvatarDesc(AvatarBase.DESC desc)
	{
		// Skipped while the shown slot is not ready; when it is ready, the model is rebuilt with
		// the stored head flag.
		if( !IsReady(m_equipmentAvatarIndex))
		{
			return;
		}

		AvatarBase.AvatarInfo		info = AvatarUtil.CreateAvatarInfo(desc);

        GetEquipmentAvatar().SetAvatarInfo( info );
        GetEquipmentAvatar().SetHeadConfigVisible(m_equipmentAvatarHeadFlag);
        GetEquipmentAvatar().StartCreate();
    }

    /// <summary>
    /// targetRotParam counts whole ring steps; rotParam eases toward it and gives a slot's angle
    /// offset in steps of 360 / currentMemberCount degrees.
    /// </summary>
    int targetRotParam = 0;
    float rotParam = 0;
    float rotVelocity = 0.0f;

    private void AddRotParam(int add)
    {
        targetRotParam += add;
    }
    public void SetPartyRotationIndexDirect(int index)
    {
        SetPartyRotationIndex(index);
        // Snaps the eased value to the target so the ring turns without easing.
        rotParam = targetRotParam;
    }

    public void SetPartyRotationIndex(int index)
    {
        // Maps 0 to 0, 1 to 2 and 2 to 1. With three slots 120 degrees apart, index 1 puts slot 1
        // at (1 + 2) * 120 = 360, the angle slot 0 has at rest. A negative index such as -1 stays
        // negative after % and falls to the default, 0.
        index = index % 3;
        switch (index)
        {
            case 0:
                targetRotParam = 0;
                break;
            case 1:
                targetRotParam = 2;
                break;
            case 2:
                targetRotParam = 1;
                break;
            default:
                targetRotParam = 0;
                break;
        }
    }
    /// <summary>
    /// Each set flag adds one ring step in UpdatePartyWindowAvatar, which clears both flags at its
    /// end.
    /// </summary>
    bool left = false;
    bool right = false;
    void TurnRightParty()
    {
        AddRotParam(1);
    }
    void TurnLeftParty()
    {
        AddRotParam(-1);
    }
    public void UpdatePartyWindowAvatar()
    {
        Vector3 camera_pos = new Vector3(0, 0, -20);
        Vector3 v = new Vector3(0, m_partyAvatarDepth, 0.75f) * m_partyAvatarOffset;
		// The offset vector is crossed with the x axis to get a vector in the y-z plane. The ring
		// is turned about that vector's normalized direction, and the offset vector is kept as is.
		Vector3 n = Vector3.Cross(Vector3.right, v).normalized;

        // With three slots, dig is 120 degrees per slot.
        float dig = 360f / currentMemberCount;
        Vector3 base_pos = new Vector3(m_equipmentPosition.x, m_equipmentPosition.y, 0);
        if (left)
        {
            TurnLeftParty();
        }
        if (right)
        {
            TurnRightParty();
        }
        rotParam = Mathf.SmoothDamp(rotParam, targetRotParam, ref rotVelocity, 0.30f);

        for (int i = 0; i < currentMemberCount; ++i)
        {
            if(!IsExist(i))
            {
                continue;
            }
            var avatar = GetAvatar(i).GetTransform();
            // Example: rotParam 0 puts slot 0 at 0, slot 1 at 120 and slot 2 at 240 degrees.
            float rot = (i+rotParam) * dig;
            Quaternion q = Quaternion.AngleAxis(rot, n);
            Vector3 dir = q * v;

            Vector3 target_pos = base_pos + camera_pos + dir;
            target_pos.y += m_partyAvatarAllHeight;
            // Mirrors x and stretches it by the camera aspect so the -1..1 position spans the
            // view's width.
            target_pos.x = -target_pos.x * SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.aspect;
            // The look and rotation inertia updates sit inside the slot loop, so with three slots
            // they advance three times per frame, and every slot gets the same rotation.
            m_equipmentLookSpeed = Mathf.SmoothDamp(m_equipmentLookSpeed, 0.0f, ref m_equipmentLookAccel, 0.2f);
            float m_delta = m_equipmentLookSpeed * (Time.deltaTime / m_equipmentLookLastDelta);
            m_equipmentLookHeight += m_delta;
            m_equipmentLookHeight = Mathf.Clamp01(m_equipmentLookHeight);
            target_pos.y -= m_equipmentZoomRatio * m_equipmentLookHeight * (1 * 1f);

            float def = m_equipmentDef * m_partyAvatarScale;
            float max_z = Mathf.Abs(v.z) * 2f;
            float range = m_partyAvatarRange;
            float cur_z = target_pos.z - camera_pos.z;
            // cur_z equals dir.z here. For the default settings, dir.z = 0.75 at 0 degrees gives
            // param 1.0 and scale 0.125 + 0.15 = 0.275; at 120 degrees, dir.z = -0.375 gives param
            // 0.25 and scale 0.1625.
            float param = Mathf.Clamp01((cur_z / max_z + 0.5f));
            //value1を「規定のパラメーター、これ以上小さくならない」、value2を「上限のパラメーター」、tを0.0f~1.0fの値とした時、値を補完
            float set = Mathf.Lerp(def, def + range, param);

            avatar.localScale = new Vector3(set, set, set);
            // Spreads the slots further apart in depth after the scale has been chosen, e.g. dir.z
            // 0.75 adds 7.5.
            target_pos.z += dir.z * 10f;
            avatar.localPosition = target_pos;
            m_equipmentRotationSpeed = Mathf.SmoothDamp(m_equipmentRotationSpeed, 0f, ref m_equipmentRotationAccel, 0.3f);
            m_delta = m_equipmentRotationSpeed * (Time.deltaTime / m_equipmentRotationLastDelta);
            m_equipmentRotation += m_delta;
            avatar.localRotation = Quaternion.Euler(0.0f, m_equipmentRotation, 0.0f);
        }
        left = right = false;
    }

    public void UpdateFriendWindowAvatar()
    {
        Vector3 camera_pos = new Vector3(0, 0, -20);
        Vector3 v = new Vector3(0, m_partyAvatarDepth, 0.75f) * m_partyAvatarOffset;
		// Unlike the party layout, the radius vector itself is replaced by the cross product.
		// Since rot is always 0, the rotation is identity and dir is that cross product. With
		// default settings dir.z is -0.1, so z ends at -20 - 0.1 - 1.0 = -21.1.
		v = Vector3.Cross(Vector3.right, v);
        Vector3 n = v.normalized;

        Vector3 base_pos = new Vector3(m_equipmentPosition.x, m_equipmentPosition.y, 0);
        rotParam = Mathf.SmoothDamp(rotParam, targetRotParam, ref rotVelocity, 0.30f);

		int index = MemberCount-1;
			if(!IsExist(index))
			{
				return;
			}
			var avatar = GetAvatar(index).GetTransform();
			float rot = (0+rotParam) * 0;
			Quaternion q = Quaternion.AngleAxis(rot, n);
			Vector3 dir = q * v;

			Vector3 target_pos = base_pos + camera_pos + dir;
			target_pos.y += m_partyAvatarAllHeight;
			target_pos.x = -target_pos.x * SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.aspect;
			m_equipmentLookSpeed = Mathf.SmoothDamp(m_equipmentLookSpeed, 0.0f, ref m_equipmentLookAccel, 0.2f);
			float m_delta = m_equipmentLookSpeed * (Time.deltaTime / m_equipmentLookLastDelta);
			m_equipmentLookHeight += m_delta;
			m_equipmentLookHeight = Mathf.Clamp01(m_equipmentLookHeight);
			target_pos.y -= m_equipmentZoomRatio * m_equipmentLookHeight * (1 * 1f);

            float def = m_equipmentDef;
            float range = 0.3f;

            m_equipmentZoomRatio = Mathf.Clamp01(m_equipmentZoomRatio);
            // Scale follows the zoom ratio, not ring depth, as in the equipment layout.
            float set = Mathf.Lerp(def, def + range, m_equipmentZoomRatio);

			avatar.localScale = new Vector3(set, set, set);
			target_pos.z += dir.z * 10f;
			avatar.localPosition = target_pos;
			m_equipmentRotationSpeed = Mathf.SmoothDamp(m_equipmentRotationSpeed, 0f, ref m_equipmentRotationAccel, 0.3f);
			m_delta = m_equipmentRotationSpeed * (Time.deltaTime / m_equipmentRotationLastDelta);
			m_equipmentRotation += m_delta;
			avatar.localRotation = Quaternion.Euler(0.0f, m_equipmentRotation, 0.0f);
    }

    public void UpdateEquipmentWindowAvatar()
    {
        if(!IsExist(m_equipmentAvatarIndex))
        {
            return;
        }
        var avatar = GetEquipmentAvatar().GetTransform();

        float def = m_equipmentDef;
        float range = 0.3f;

        m_equipmentZoomRatio = Mathf.Clamp01(m_equipmentZoomRatio);
        // Example: def 0.25 at zoom 0.5 gives 0.25 + 0.15 = 0.4, and full zoom gives 0.55.
        float set = Mathf.Lerp(def, def + range, m_equipmentZoomRatio);

        avatar.localScale = new Vector3(set, set, set);
        Vector3 pos = m_equipmentPosition;
        pos.z = -20;
        pos.x = -pos.x * SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.aspect;
        m_equipmentLookSpeed = Mathf.SmoothDamp(m_equipmentLookSpeed, 0.0f, ref m_equipmentLookAccel, 0.2f);
        float m_delta = m_equipmentLookSpeed * (Time.deltaTime / m_equipmentLookLastDelta);
        m_equipmentLookHeight += m_delta;
        m_equipmentLookHeight = Mathf.Clamp01(m_equipmentLookHeight);
        // At zoom 1 and look height 1 the avatar drops by 1 unit; at zoom 0 look height has no
        // effect.
        pos.y -= m_equipmentZoomRatio * m_equipmentLookHeight * (1 * 1f);
        avatar.localPosition = pos;
        m_equipmentRotationSpeed = Mathf.SmoothDamp(m_equipmentRotationSpeed, 0f, ref m_equipmentRotationAccel, 0.3f);
        m_delta = m_equipmentRotationSpeed * (Time.deltaTime / m_equipmentRotationLastDelta);
        m_equipmentRotation += m_delta;
        avatar.localRotation = Quaternion.Euler(0.0f, m_equipmentRotation, 0.0f);
    }

    public void UpdateCharaMakeWindowAvatar()
    {
        // Only slot 0 is checked for existence, and the loop leaves the equipment index at 2, so
        // GetEquipmentAvatar returns slot 2 after this method runs.
        SetEquipmentAvatarIndex(0);
        if (!IsExist(m_equipmentAvatarIndex))
        {
            return;
        }

		for( int i = 0; i < PlayerMemberCount; i++ )
		{
			SetEquipmentAvatarIndex(i);
			var avatar = GetEquipmentAvatar().GetTransform();

			float def = 0.20f;
			float range = 0.25f;

			m_equipmentZoomRatio = Mathf.Clamp01(m_equipmentZoomRatio);
			// Fixed scale range 0.20..0.45, independent of m_equipmentDef.
			float set = Mathf.Lerp(def, def + range, m_equipmentZoomRatio);

			avatar.localScale = new Vector3(set, set, set);
			Vector3 pos = m_equipmentPosition;
			pos.z = -20;
			pos.x = -pos.x * SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.aspect;
			m_equipmentLookSpeed = Mathf.SmoothDamp(m_equipmentLookSpeed, 0.0f, ref m_equipmentLookAccel, 0.2f);
			float m_delta = m_equipmentLookSpeed * (Time.deltaTime / m_equipmentLookLastDelta);
			m_equipmentLookHeight += m_delta;
			m_equipmentLookHeight = Mathf.Clamp01(m_equipmentLookHeight);
			pos.y -= m_equipmentZoomRatio * m_equipmentLookHeight * (1 * 1f);
			switch( i )
			{
				case 0:	{
					break;
						}
				case 1:	{
					// The offset is added after x was mirrored, so slot 1 sits +offset and slot 2
					// sits -offset in local space.
					pos.x += m_charaMakeOffset;
					break;
						}

				case 2:	{
					pos.x -= m_charaMakeOffset;
					break;
						}
					}

			avatar.localPosition = pos;
			m_equipmentRotationSpeed = Mathf.SmoothDamp(m_equipmentRotationSpeed, 0f, ref m_equipmentRotationAccel, 0.3f);
			m_delta = m_equipmentRotationSpeed * (Time.deltaTime / m_equipmentRotationLastDelta);
			m_equipmentRotation += m_delta;
			avatar.localRotation = Quaternion.Euler(0.0f, m_equipmentRotation, 0.0f);
		}
    }

    public void SetEquipmentAvatarCenter(float x, float y)
    {
        float w = Screen.width;
        float h = Screen.height;
        float rate_x = x / w;
        float rate_y = y / h;
        // Converts pixels to -1..1, e.g. x = width / 2 gives 0 and x = 0 gives -1.
        SetEquipmentAvatarPosition(new Vector2(rate_x * 2 - 1, rate_y * 2 - 1));
    }

    public void SetEquipmentAvatarPosition(Vector2 pos)
    {
        m_equipmentPosition = pos;
    }

    public void SetEquipmentAvatarZoom(float ratio)
    {
        m_equipmentZoomRatio = ratio;
    }

    public void SetEquipmentAvatarDef(float def)
    {
        m_equipmentDef = def;
    }

    public float GetEquipmentAvatarRotation()
    {
        return m_equipmentRotation;
    }

    public void SetEquipmentAvatarRotation(float rotation)
    {
        m_equipmentRotation = rotation;
    }

    public void AddEquipmentAvatarRotation(float add, bool isLast = false)
    {
        m_equipmentRotation += add;
        // While dragging, rotation follows the input and inertia is cleared. On release, speed is
        // half the last step, and LastDelta is the frame time clamped to 0.016..1 s, so before
        // decay a 0.032 s frame moves twice the per-frame step of a 0.016 s frame.
        if(isLast)
        {
            m_equipmentRotationSpeed = add * 0.5f;
            m_equipmentRotationLastDelta = Mathf.Clamp(Time.deltaTime, 0.016f, 1f);
        }
        else
        {
            m_equipmentRotationSpeed = 0f;
            m_equipmentRotationLastDelta = 1.0f;
        }
        m_equipmentRotationAccel = 0.0f;
    }

    public void AddEquipmentAvatarLookHeight(float add, bool isLast = false)
    {
		// The drag is damped by zoom: at zoom 1 only a quarter of it applies. At or near zoom 0 it
		// is dropped entirely.
		add *= 1f - m_equipmentZoomRatio * 0.75f;

		if( m_equipmentZoomRatio <= 0.0001f )
		{
			add = 0f;
		}

        // Not clamped here; the layout methods clamp it to 0..1 on their next run.
        m_equipmentLookHeight += add;
        if (isLast)
        {
            m_equipmentLookSpeed = add * 0.5f;
            m_equipmentLookLastDelta = Mathf.Clamp(Time.deltaTime, 0.016f, 1f);
        }
        else
        {
            m_equipmentLookSpeed = 0f;
            m_equipmentLookLastDelta = 1.0f;
        }
        m_equipmentLookAccel = 0.0f;
    }

    public void SetAvatarHeadFlag(bool isDisp)
    {
        // The flag is stored even when the avatar is not ready, and SetEquipmentAvatarDesc applies
        // it on the next rebuild.
        m_equipmentAvatarHeadFlag = isDisp;
        if (GetEquipmentAvatar() == null || !GetEquipmentAvatar().IsReady())
        {
            return;
        }
        GetEquipmentAvatar().SetHeadConfigVisible(m_equipmentAvatarHeadFlag);
        GetEquipmentAvatar().StartCreate();
    }

    public void StartFadeInEquipmentAvatar()
    {
		if(GetEquipmentAvatar() != null)
		{
			GetEquipmentAvatar().StartFadeIn(2f);
		}
    }

    public void SetEquipmentAvatarAlpha(float alpha)
    {
		if(GetEquipmentAvatar() != null)
		{
			GetEquipmentAvatar().SetFixedAlpha(alpha);
		}
    }

	public void StartFadeInEquipmentAvatarAll()
	{
		// Fades only the three party slots, not the friend slot.
		GetAvatar(0).StartFadeIn(2f);
		GetAvatar(1).StartFadeIn(2f);
		GetAvatar(2).StartFadeIn(2f);
	}

	public void OnBattleStartAll()
	{
		// バトルに入ったが必ず３人揃っているとは限らないので、ReadyになっているAvatarのみに処理
		for( int i = 0; i < currentMemberCount; i ++ )
		{
			if( !IsReady(i) )
			{
				continue;
			}

			GetAvatar(i).OnBattleStart();
		}

	}

	public void OnBattleEndAll()
	{
		for( int i = 0; i < currentMemberCount; i ++ )
		{
			if(!IsReady(i))
			{
				continue;
			}

			GetAvatar(i).OnBattleEnd();
		}
	}

    public bool IsAvatarDebug { get; set; }
}
