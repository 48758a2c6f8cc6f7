/*
 * Shows a pop-up of up to three buttons over a tapped map object or pin, and sends each button to
 * navigation, dungeon entry, production grade-up or quest actions. SceneMain queues the sprite
 * names and calls Load, which starts CoLoading to wait for the nested EUIObjInfo layout and the
 * sprites before setting isLoadFinish. Disp stores the tapped unit and nguiInfoWinData, then
 * SetVisible(true) restarts OpenWin, which builds itemList from the object's discovery and
 * production state and binds it to button slots in order. LateUpdate keeps the pop-up over its
 * target each frame, and hiding it unloads everything so the next open loads again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiObjInfo : euiScene
{
    /// <summary>
    /// Each member's ordinal indexes SpriteNameList, so members must stay in the same order as the
    /// array.
    /// </summary>
    public enum Sprite
    {
        BUTTON_BASE,
    }

    /// <summary>
    /// Sprite names loaded with the scene; SceneMain copies them into spriteList so that more names
    /// can be added at runtime.
    /// </summary>
    public static readonly string[] SpriteNameList = new string[]{
		"obj_info_btn_base",
	};

    /// <summary>
    /// Casts the enum to its ordinal, e.g. BUTTON_BASE is 0 and gives the first entry.
    /// </summary>
    public string GetSpriteName(euiObjInfo.Sprite sprite)
    {
        return SpriteNameList[(int)sprite];
    }

    /// <summary>
    /// Wraps the layout loaded under the name passed to base, caching its child transforms in slots
    /// indexed by Kind so callers can address them by enum.
    /// </summary>
    private class EUIObjInfo : euiNavBaseContent
    {
        /// <summary>
        /// Slot indexes into the inherited transform array; BUTTONn and LABELn pair up, and each
        /// label is looked up under its own button.
        /// </summary>
        public enum Kind
        {
            ANIM,
            BUTTON1,
            BUTTON2,
            BUTTON3,
            LABEL1,
            LABEL2,
            LABEL3,
        }

        public EUIObjInfo()
            : base("Obj_Info")
        {
        }

        public override void Setup(GameObject parent, int depth = 0)
        {
            base.Setup(parent, depth);

            transform[(int)euiObjInfo.EUIObjInfo.Kind.ANIM] = FindChild("Obj_Info_Anim");

            transform[(int)euiObjInfo.EUIObjInfo.Kind.BUTTON1] = FindChild("Obj_Info_Anim/Obj_Info_Offset/Btn1");
            transform[(int)euiObjInfo.EUIObjInfo.Kind.BUTTON2] = FindChild("Obj_Info_Anim/Obj_Info_Offset/Btn2");
            transform[(int)euiObjInfo.EUIObjInfo.Kind.BUTTON3] = FindChild("Obj_Info_Anim/Obj_Info_Offset/Btn3");

            transform[(int)euiObjInfo.EUIObjInfo.Kind.LABEL1] = FindChild("Obj_Info_Anim/Obj_Info_Offset/Btn1/Head Label");
            transform[(int)euiObjInfo.EUIObjInfo.Kind.LABEL2] = FindChild("Obj_Info_Anim/Obj_Info_Offset/Btn2/Head Label");
            transform[(int)euiObjInfo.EUIObjInfo.Kind.LABEL3] = FindChild("Obj_Info_Anim/Obj_Info_Offset/Btn3/Head Label");

            // Registers one open and one close clip per button count; OpenWin plays "open"
            // followed by itemList.Count, e.g. open2 for two buttons.
            uiUtil.InitAnim(Get((int)euiObjInfo.EUIObjInfo.Kind.ANIM), new[]{
				"open1",
				"open2",
				"open3",
				"close1",
				"close2",
				"close3",
			});

            // Scales the root uniformly by the shared screen scale so the pop-up keeps its size
            // relative to the screen.
            this.data.transform.localScale = new Vector3(euiLayoutBase.screenScale, euiLayoutBase.screenScale, euiLayoutBase.screenScale);
        }

        /// <summary>
        /// index is zero-based while the child names are one-based, so index 0 binds Btn1.
        /// </summary>
        public void SetButtonEvent(int index, EarthUIButton.TouchAction action)
        {
            Transform node = GetThis();
            if (node == null)
            {
                return;
            }

            // Finds the button by path instead of through the cached slots; if no such button
            // exists, nothing is bound.
            node = GetThis().FindChild("Obj_Info_Anim/Obj_Info_Offset/Btn" + (index + 1));
            if (node != null)
            {
                euiButton.AddTouchEvent(node.gameObject, EarthUIButton.Trigger.OnClick, action);
            }
        }

        /// <summary>
        /// Clips always play on the ANIM node.
        /// </summary>
        public override void PlayAnimation(string animationName)
        {
            base.PlayAnimation(Get((int)euiObjInfo.EUIObjInfo.Kind.ANIM), animationName);
        }

        public void SetSprite(euiObjInfo.EUIObjInfo.Kind kind, string sprite)
        {
            scene.SetSprite(Get((int)kind), sprite);
        }

        public void SetLabel(euiObjInfo.EUIObjInfo.Kind kind, string msgid)
        {
            SetLabel(Get((int)kind), msgid);
        }

        public void ResetfAlpha(string animationName)
        {
            uiUtil.ResetfAlpha(Get((int)euiObjInfo.EUIObjInfo.Kind.ANIM), animationName);
        }

        /// <summary>
        /// Deletes any earlier ItemSprite child first, so each open puts a fresh produced-item icon
        /// on the button.
        /// </summary>
        public void CreateSprite(euiObjInfo.EUIObjInfo.Kind kind, string sprite)
        {
            DeleteSprite(kind);
            Transform button = Get((int)kind);
            EarthUISprite earth_ui_sprite = uiUtil.CreateSpriteObject("ItemSprite", button.gameObject, uiUtil.GetSprite(sprite));
            if (earth_ui_sprite != null)
            {
                // Depth is only set when the sprite object was created.
                uiUtil.SetDepth(earth_ui_sprite.gameObject, 3);
            }
        }

        /// <summary>
        /// Looks only for a direct child named ItemSprite, the name CreateSprite gives; Unity's
        /// Object.Destroy takes effect at the end of the frame.
        /// </summary>
        public void DeleteSprite(euiObjInfo.EUIObjInfo.Kind kind)
        {
            Transform button = Get((int)kind);
            Transform itemSprite = button.FindChild("ItemSprite");
            if (itemSprite != null)
            {
                UnityEngine.Object.Destroy(itemSprite.gameObject);
            }
        }
    }

    /// <summary>
    /// One button entry: the sprite for its background, the message id for its label and the click
    /// handler.
    /// </summary>
    private class ObjItem
    {
        public string sprite;
        public string msgid;
        public EarthUIButton.TouchAction action;
    }

    /// <summary>
    /// Single layout instance reused across opens; Load and Unload drive its lifecycle.
    /// </summary>
    private euiObjInfo.EUIObjInfo uiInfo = new euiObjInfo.EUIObjInfo();

    /// <summary>
    /// Layouts that Load started; CoLoading sets them up and Unload destroys and clears them.
    /// </summary>
    private List<euiNavBaseContent> euiList = new List<euiNavBaseContent>();

    /// <summary>
    /// Sprite names loaded with the scene; OpenWin can add dungeon vehicle images, which then stay
    /// in the list for later loads and unloads.
    /// </summary>
    private List<string> spriteList = new List<string>();

    /// <summary>
    /// World position LateUpdate projects to when no unit is set.
    /// </summary>
    public Vector3 pinPosition = Vector3.zero;

    private Vector3 positionUI = Vector3.zero;

    private List<euiObjInfo.ObjItem> itemList = new List<euiObjInfo.ObjItem>();

    /// <summary>
    /// Produced-item sprite loaded on demand by OpenWin, kept apart from spriteList so it can be
    /// swapped when the target object changes.
    /// </summary>
    private string exSpriteName;

    /// <summary>
    /// Set by CoLoading once all layouts and sprites are ready; OpenWin and LateUpdate wait on it.
    /// </summary>
    private bool isLoadFinish;

    private objUnit unit;

    private nguiInfoWinData infoData;

    private IEnumerator m_ieOpen;

    /// <summary>
    /// Handle to the running CoLoading coroutine, kept so Unload can stop it part-way.
    /// </summary>
    private IEnumerator m_updateLoad;

    /// <summary>
    /// Counts closes by outside touch; Unload runs a full garbage collection once it reaches 100,
    /// and navigation resets it to 0.
    /// </summary>
    private int countGC;

    public nguiInfoWinData InfoData
    {
        get
        {
            return this.infoData;
        }
    }

    /// <summary>
    /// The names are copied before Load so its loop sees the full list.
    /// </summary>
    protected override IEnumerator SceneMain()
    {
        foreach (string spriteName in SpriteNameList)
        {
            spriteList.Add(spriteName);
        }

        base.SceneMain();
        this.Load();

        yield return 0;
    }

    protected override void FinalizeScene()
    {
        this.Unload();
    }

    /// <summary>
    /// isInit makes repeated calls do nothing until Unload clears it. Loading of every layout and
    /// sprite starts at priority 50, and the waiting and setup are left to CoLoading.
    /// </summary>
    public void Load()
    {
        if (isInit)
        {
            return;
        }
        isInit = false;

        // Wraps the single layout in a list so the loop handles layouts uniformly, recording each
        // one in euiList as it is loaded.
        using (List<euiNavBaseContent>.Enumerator enumerator = new List<euiNavBaseContent>
		{
			this.uiInfo
		}.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                euiNavBaseContent content = enumerator.Current;
                content.Load(this, 50);
                euiList.Add(content);
            }
        }

        foreach (string spriteName in this.spriteList)
        {
            this.LoadSprite(spriteName, 50);
        }
        this.m_updateLoad = this.CoLoading();
        CoroutineMng.Start(this.m_updateLoad);
        this.isInit = true;
    }

    /// <summary>
    /// Waits for each layout in order, sets it up under this scene's GameObject, then waits for any
    /// sprite still loading. Clearing m_updateLoad at the end leaves Unload nothing to stop.
    /// </summary>
    public IEnumerator CoLoading()
    {
        if (this.isLoadFinish)
        {
            this.m_updateLoad = null;
            yield break;
        }

        foreach (euiNavBaseContent content in euiList)
        {
            if (!content.IsLoaded())
            {
                yield return CoroutineMng.Start(content.WaitLoad());
            }
            // Setup runs for every layout, including ones already loaded, so each load pass fills
            // the slot table again.
            content.Setup(base.gameObject, 0);
        }

        foreach (string spriteName in this.spriteList)
        {
            if (!this.IsLoadedSprite(spriteName))
            {
                yield return this.WaitLoadSprite(spriteName);
            }
        }
        this.isLoadFinish = true;
        this.m_updateLoad = null;
    }

    /// <summary>
    /// Reverses Load: stops a pending CoLoading, destroys the layouts, releases every sprite
    /// including the produced-item one, then clears both flags so the next Load starts over.
    /// </summary>
    private void Unload()
    {
        if (!this.isInit)
        {
            return;
        }

        if (this.m_updateLoad != null)
        {
            CoroutineMng.Stop(this.m_updateLoad);
            this.m_updateLoad = null;
        }

        foreach (euiNavBaseContent content in euiList)
        {
            content.Destroy();
        }
        this.euiList.Clear();

        foreach (string spriteName in this.spriteList)
        {
            this.UnloadSprite(spriteName);
        }

        if (this.exSpriteName != null)
        {
            this.UnloadSprite(this.exSpriteName);
            this.exSpriteName = null;
        }

        this.isLoadFinish = false;
        this.isInit = false;

        // countGC is raised only by OnFallThroughPress and stops at 101, so this runs after about
        // 100 outside-touch closes that navigation did not reset.
        if (this.countGC >= 100)
        {
            this.countGC = 0;
            SystemUtil.RunFullGC();
        }
    }

    /// <summary>
    /// Takes user 1's stored coordinates and converts them with EarthUtil.NWH2XYZ into the space
    /// used for startPos.
    /// </summary>
    private Vector3 GetPlayerPosition()
    {
        entityParty user = SingletonMonoBehaviour<dbParty>.instance.GetUser(1);
        Vector3 position = new Vector3(user.tx, user.ty, user.tz);
        return EarthUtil.NWH2XYZ(position);
    }

    /// <summary>
    /// Each check below returns without showing anything: no data or unit, inside a dungeon, a map
    /// the route manager says can't be marched to, an open field-mission screen, or a map with no
    /// route node that is not a dungeon.
    /// </summary>
    public void Disp(objUnit tapUnit, nguiInfoWinData resInfoData)
    {
        if (resInfoData == null || (tapUnit == null))
        {
            return;
        }

        objMap map = tapUnit.GetMap();

        if (SingletonMonoBehaviour<SubPartyMng>.instance.isDungeon)
        {
            return;
        }

        if (!SingletonMonoBehaviour<navRouteMng>.instance.IsCanMarch(map))
        {
            return;
        }

        euiNavFieldMission scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiNavFieldMission>();

        if (scene != null && scene.IsDisp())
        {
            return;
        }

        if (map.routenodeid == 0 && !SingletonMonoBehaviour<dbDungeon>.instance.Is(map.id))
        {
            return;
        }

        objMap infoObjMap = SingletonMonoBehaviour<dbObjMap>.instance.Get(resInfoData.objId);

        // For an object with labelkind 7, the id is dropped and only its converted position is
        // kept as the goal.
        if (infoObjMap != null && infoObjMap.labelkind == 7)
        {
            resInfoData.objId = null;
            resInfoData.goalPos = EarthUtil.NWH2XYZ(infoObjMap.pos);
        }

        unit = tapUnit;
        infoData = resInfoData;
        // The start is always the player's current position, overwriting anything the caller set.
        infoData.startPos = this.GetPlayerPosition();
        Disp();
    }

    /// <summary>
    /// Opens by object id alone: builds new ObjModel data from the player and object positions,
    /// then goes straight to OnButton_Navigation.
    /// </summary>
    public void Disp(string objectId)
    {
        objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);

        if (map == null)
        {
            return;
        }

        if (SingletonMonoBehaviour<SubPartyMng>.instance.isDungeon)
        {
            return;
        }

        entityParty user = SingletonMonoBehaviour<dbParty>.instance.GetUser(1);
        Vector3 start = EarthUtil.NWH2XYZ(new Vector3(user.tx, user.ty, user.tz));
        Vector3 goal = EarthUtil.NWH2XYZ(map.pos);
        this.positionUI = SingletonMonoBehaviour<nguiMng>.instance.PositionW2U(goal);
        this.infoData = new nguiInfoWinData
        {
            objType = nguiInfoWinData.ObjType.ObjModel,
            startPos = start,
            goalPos = goal,
            objId = objectId
        };

        // Calls the base directly, skipping this class's override, so OpenWin is not started and
        // no buttons are built on this path.
        base.SetVisible(true);
        this.OnButton_Navigation(null);
    }

    /// <summary>
    /// Showing stops any earlier OpenWin before starting a new one, so only one run from here
    /// builds buttons; hiding stops the unit's label animation, hides the layout and unloads.
    /// </summary>
    protected override void SetVisible(bool visible)
    {
        if (visible)
        {
            CoroutineMng.Stop(this.m_ieOpen);
            this.m_ieOpen = this.OpenWin();
            CoroutineMng.Start(this.m_ieOpen);
        }
        else
        {
            if (this.unit != null)
            {
                euiMapObj label = this.unit.GetLabel();

                if ((label != null))
                {
                    label.StopAnim();
                }
            }
            this.uiInfo.DispOff();
            base.SetVisible(false);
            this.Unload();
        }
    }

    /// <summary>
    /// Loads if needed, raises load priority to 10, then waits for the produced-item sprite and for
    /// CoLoading. Buttons are picked from the object's state, bound to slots in list order, and the
    /// matching open clip is played.
    /// </summary>
    public IEnumerator OpenWin()
    {
        if (!this.isInit)
        {
            this.Load();
        }

        uiInfo.LoadPriority(10);
        foreach (string spriteName in this.spriteList)
        {
            euiLayoutBase.ChangeSpriteLoadPriority(spriteName, 10);
        }

        // The produced-item sprite is swapped only when the id differs; the same id reuses the
        // sprite already loaded.
        string produce_item_id = SingletonMonoBehaviour<dbObjMap>.instance.GetProduceItemId(this.infoData.objId, false);
        if (!string.IsNullOrEmpty(produce_item_id) && produce_item_id.CompareTo(this.exSpriteName) != 0)
        {
            if (!string.IsNullOrEmpty(this.exSpriteName))
            {
                this.UnloadSprite(this.exSpriteName);
            }
            this.exSpriteName = produce_item_id;
            this.LoadSprite(this.exSpriteName, 10);
            yield return this.WaitLoadSprite(this.exSpriteName);
        }

        // Polls once per frame until CoLoading marks everything ready.
        while (!this.isLoadFinish)
        {
            yield return new WaitForEndOfFrame();
        }

        SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seDROPPIN", -1f, -1f);
        this.itemList.Clear();

        // For an enterable dungeon, OnButton_Dungeon opens the dungeon screen and IsNavigation
        // then returns false, so no buttons are added.
        if (this.IsDungeon() && this.IsEntryDungeon())
        {
            this.OnButton_Dungeon(base.gameObject);
        }

        if (this.IsNavigation())
        {
            objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(this.infoData.objId);
            if (map != null)
            {
                euiTopCamera scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopCamera>();

                if ((scene != null))
                {
                    scene.OnTouchBack(null);
                }

                // A completed object gets a touch event if it is an effect base or has camp 1, or
                // if it is a talk quest that produces nothing; a producing object also gets the
                // goods button.
                if (map.discovery == (int)eDISCOVERY.COMPLETED)
                {
                    bool isProduce = map.IsProduce();

                    if (SingletonMonoBehaviour<objMng>.instance.IsEffectObjectBase(map))
                    {
                        this.TouchObject();
                    }
                    else if (map.camp == 1)
                    {
                        this.TouchObject();
                    }
                    else if (this.IsTalkQuest())
                    {
                        if (!isProduce)
                        {
                            this.TouchObject();
                        }
                    }

                    if (isProduce)
                    {
                        this.itemList.Add(new euiObjInfo.ObjItem
                        {
                            sprite = this.GetSpriteName(euiObjInfo.Sprite.BUTTON_BASE),
                            msgid = "SYS_OBJINFO_GOODS",
                            action = new EarthUIButton.TouchAction(this.OnButton_GradeUp)
                        });

                        // The debug entry is inserted first, so it takes Btn1 and moves goods to
                        // Btn2.
                        if (SingletonMonoBehaviour<Scene>.instance.debugSpecialtyProducts)
                        {
                            this.itemList.Insert(0, new euiObjInfo.ObjItem
                            {
                                sprite = this.GetSpriteName(euiObjInfo.Sprite.BUTTON_BASE),
                                msgid = "SYS_OBJINFO_DEBUGCOMPLETE",
                                action = new EarthUIButton.TouchAction(this.OnButton_FinishProducts)
                            });
                        }
                    }
                }
                else
                {
                    // An object not yet completed that has a new dungeon gets one Go button with
                    // the dungeon's vehicle image, which is loaded first if spriteList lacks it.
                    entityDungeon newDungeon = navUtil.GetNewDungeon(this.infoData.objId);

                    if (newDungeon != null)
                    {
                        string vehicleImage = newDungeon.GetVehicleImage();

                        if (!spriteList.Contains(vehicleImage))
                        {
                            spriteList.Add(vehicleImage);
                            this.LoadSprite(vehicleImage, 50);
                            yield return this.WaitLoadSprite(vehicleImage);
                        }

                        this.itemList.Add(new euiObjInfo.ObjItem
                        {
                            sprite = newDungeon.GetVehicleImage(),
                            msgid = "SYS_OBJINFO_GO",
                            action = new EarthUIButton.TouchAction(this.OnButton_Navigation)
                        });
                    }
                }
            }
        }

        // With no entries the window is not shown by this run.
        if (this.itemList.Count <= 0)
        {
            yield break;
        }

        // Parallel slot tables: entry i goes to button slot i+1 and its label, so itemList must
        // hold at most three entries.
        euiObjInfo.EUIObjInfo.Kind[] buttonKinds = new[]{
			euiObjInfo.EUIObjInfo.Kind.BUTTON1,
			euiObjInfo.EUIObjInfo.Kind.BUTTON2,
			euiObjInfo.EUIObjInfo.Kind.BUTTON3
		};
        euiObjInfo.EUIObjInfo.Kind[] labelKinds = new[]{
			euiObjInfo.EUIObjInfo.Kind.LABEL1,
			euiObjInfo.EUIObjInfo.Kind.LABEL2,
			euiObjInfo.EUIObjInfo.Kind.LABEL3
		};

        for (int i = 0; i < this.itemList.Count; i++)
        {
            // Only the goods and debug entries carry the produced-item icon; other slots have any
            // old icon removed because the layout is reused.
            if (this.itemList[i].msgid == "SYS_OBJINFO_GOODS" || this.itemList[i].msgid == "SYS_OBJINFO_DEBUGCOMPLETE")
            {
                this.uiInfo.CreateSprite(buttonKinds[i], this.exSpriteName);
            }
            else
            {
                this.uiInfo.DeleteSprite(buttonKinds[i]);
            }

            this.uiInfo.SetSprite(buttonKinds[i], this.itemList[i].sprite);
            this.uiInfo.SetLabel(labelKinds[i], this.itemList[i].msgid);
            this.uiInfo.SetButtonEvent(i, this.itemList[i].action);
        }

        base.SetVisible(true);
        this.uiInfo.Disp();
        // Picks the clip by count, e.g. two entries play open2.
        this.uiInfo.PlayAnimation("open" + this.itemList.Count);

        yield return new WaitForSeconds(1f);
    }

    public override bool IsActive()
    {
        return this.uiInfo.IsDisp();
    }

    /// <summary>
    /// Once loading is done, projects the target to UI space each frame, using the unit's map
    /// position when a unit is set and otherwise pinPosition, and moves the layout root there.
    /// </summary>
    public void LateUpdate()
    {
        if (!isLoadFinish)
        {
            return;
        }

        if (this.uiInfo.IsDisp())
        {
            if (this.unit != null)
            {
                this.positionUI = SingletonMonoBehaviour<nguiMng>.instance.PositionW2U(EarthUtil.NWH2XYZ(this.unit.GetMap().pos));
            }
            else
            {
                this.positionUI = SingletonMonoBehaviour<nguiMng>.instance.PositionW2U(this.pinPosition);
            }
            this.uiInfo.GetThis().localPosition = this.positionUI;
        }
    }

    /// <summary>
    /// A press outside the window closes it unless the field-mission screen is showing or a fade is
    /// running.
    /// </summary>
    public override void OnFallThroughPress(bool isDown)
    {
        if (isDown && this.m_visible)
        {
            euiNavFieldMission scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiNavFieldMission>();
            if (scene != null && scene.IsDisp())
            {
                return;
            }

            if (SingletonMonoBehaviour<nguiMng>.instance.IsFade())
            {
                return;
            }
            this.DispOff();

            // Capping here stops the counter at 101.
            if (this.countGC <= 100)
            {
                this.countGC++;
            }
        }
    }

    public override void OnPressBackKey(bool isDown)
    {
        this.OnFallThroughPress(isDown);
    }

    /// <summary>
    /// Dungeon and RB discoveries send a mission pre-start and return with the window still open;
    /// every other case, including an unknown object, hides the layout and resets countGC.
    /// </summary>
    public void OnButton_Navigation(GameObject btn)
    {
        if (this.infoData == null)
        {
            return;
        }

        objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(this.infoData.objId);

        if (map != null)
        {
            switch ((eDISCOVERY)map.discovery)
            {
                case eDISCOVERY.DUNGEON:
                case eDISCOVERY.RB:
                    {
                        if (this.infoData != null)
                        {
                            entityDungeon newDungeon = navUtil.GetNewDungeon(this.infoData.objId);

                            Earth.LuaEvent.Battle.SendMissionPreStart(newDungeon, false);
                        }
                        return;
                    }
            }
        }

        this.uiInfo.DispOff();
        this.countGC = 0;
    }

    /// <summary>
    /// Loads the effect, hides the top UI and the avatar while it plays, refreshes the route
    /// between departure and arrival, then restores the UI and avatar and unloads the effect.
    /// </summary>
    private IEnumerator PlayWarpEffect()
    {
        WarpEffect warpEffect = new WarpEffect();
        warpEffect.Load();
        yield return CoroutineMng.Start(warpEffect.WaitLoading());

        nguiMng.instance.DispOffTopUI(null);
        SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seRURA", -1f, -1f);

        AvatarModel avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(0);
        avatar.SetWholeVisible(false);
        yield return CoroutineMng.Start(warpEffect.Start(avatar.transform));
        SingletonMonoBehaviour<navRouteMng>.instance.RefreshRoute(this.infoData.objId);

        yield return CoroutineMng.Start(warpEffect.Arrival(avatar.transform));

        nguiMng.instance.DispTopUI(null);
        warpEffect.Unload();
        avatar.SetWholeVisible(true);
        navUtil.AvatarVisible(true);
    }

    private void OnButton_Warp(GameObject btn)
    {
        if (this.infoData == null)
        {
            return;
        }

        // Starts the Loula effect toward the object without waiting for it, then hides the layout.
        CoroutineMng.Start(Earth.Effect.Loula.Play(infoData.objId, false));
        this.uiInfo.DispOff();
    }

    private void OnButton_TalkQuest(GameObject btn)
    {
        if (this.infoData == null)
        {
            return;
        }

        TestData.QuestTalk(this.infoData.objId, LuaMng.eReservedFunction.Object_Talk, true);
        this.uiInfo.DispOff();
    }

    /// <summary>
    /// Sends the Object_Touch quest event for the current object, then hides the layout.
    /// </summary>
    private void TouchObject()
    {
        if (this.infoData == null)
        {
            return;
        }

        TestData.QuestTalk(this.infoData.objId, LuaMng.eReservedFunction.Object_Touch, true);
        this.uiInfo.DispOff();
    }

    private void OnButton_Dungeon(GameObject btn)
    {
        if (this.infoData == null)
        {
            return;
        }
        // Marks the mission as non-field before the dungeon screen opens.
        SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField = false;

        Earth.DungeonUI.Disp.Dungeon(infoData.objId, infoData.msgId, false);
        this.DispOff();
    }

    private void OnButton_Action(GameObject btn)
    {
        if (this.infoData == null)
        {
            return;
        }
        // Converts the goal back to NWH coordinates and gives it to party 1.
        SingletonMonoBehaviour<objMng>.instance.SetPartyNwh(1, EarthUtil.XYZ2NWH(this.infoData.goalPos));
        this.DispOff();
    }

    private void OnButton_GradeUp(GameObject btn)
    {
        if (this.infoData == null)
        {
            return;
        }
        this.DispOff();

        // Closes first, then starts the grade-up scene and hands it the map; nothing opens if the
        // scene or the map is missing.
        euiMapObjGradeUp scene = nguiMng.instance.StartMissingScene<euiMapObjGradeUp>(-1);
        objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(this.infoData.objId);

        if (scene != null && map != null)
        {
            scene.m_map = map;
            scene.UIOpenStart(false);
        }
    }

    private void OnButton_FinishProducts(GameObject btn)
    {
        if (this.infoData == null)
        {
            return;
        }
        this.DispOff();
        objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(this.infoData.objId);

        if (map != null)
        {
        }
    }

    private bool IsAction()
    {
        if (this.infoData == null)
        {
            return false;
        }
        return false;
    }

    /// <summary>
    /// True only for a non-empty id that the dungeon manager has a mission for.
    /// </summary>
    private bool IsDungeon()
    {
        if (this.infoData == null)
        {
            return false;
        }

        if (!string.IsNullOrEmpty(this.infoData.objId))
        {
            return SingletonMonoBehaviour<svDungeonMng>.instance.ExistMission(infoData.objId);
        }

        return false;
    }

    /// <summary>
    /// Like IsDungeon, but also requires the object to exist with a discovery of at least
    /// COMPLETED.
    /// </summary>
    private bool IsEntryDungeon()
    {
        if (this.infoData == null)
        {
            return false;
        }
        objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(this.infoData.objId);
        if (map == null)
        {
            return false;
        }
        if (map.discovery < (int)eDISCOVERY.COMPLETED)
        {
            return false;
        }
        return SingletonMonoBehaviour<svDungeonMng>.instance.ExistMission(this.infoData.objId);
    }

    /// <summary>
    /// False for an enterable dungeon, or, outside talk quests, when the object is the active
    /// party's base; true otherwise, including for an unknown object.
    /// </summary>
    private bool IsNavigation()
    {
        if (this.infoData == null)
        {
            return false;
        }

        if (this.IsDungeon() && this.IsEntryDungeon())
        {
            return false;
        }

        if (!IsTalkQuest())
        {
            entityParty user = SingletonMonoBehaviour<dbParty>.instance.GetUser(SingletonMonoBehaviour<navMng>.instance.GetActiveUser().partyNo);
            if (user.baseObjid != null)
            {
                if (user.baseObjid == this.infoData.objId)
                {
                    return false;
                }
            }
        }

        return true;
    }

    private bool IsTalkQuest()
    {
        if (this.infoData == null)
        {
            return false;
        }
        return TestData.IsQuestID(this.infoData.objId);
    }
}
