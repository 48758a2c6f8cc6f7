/*
 * Manages one tile of a quadtree level-of-detail terrain: it requests and loads its mesh, switches
 * its renderer on and off, and stitches its edges to neighbours drawn at other detail levels.
 * Generation moves the node through the State values. RequestGenerate queues it with the root
 * node, and cor_Load fetches raw height bytes, builds the mesh, assigns materials and leaves the
 * node in act_ready. OnStartDraw then sets act_exec and makes the node visible. While children
 * draw, the parent's UpdateGrid hides the parent or trims the quadrants they cover, and
 * UpdateEdge/ReviseMesh pull edge vertices onto coarser neighbours, with linkEdgeLevel recording
 * what each side currently matches. MyDestroy and RequestDestroy reverse this, adjusting the
 * root's per-level rendering count and re-stitching neighbours.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using NTerrain.Enum;
using NTerrain.Param;
using NTerrain.Class;


public class TerrainNode : MonoBehaviour
{
    /// <summary>
    /// rootNode supplies baseInfo, the shared mesh work buffers, the raw data cache and the
    /// per-level rendering counters. levelInfo is this node's level table, which GetNode uses to
    /// find same-level neighbours.
    /// </summary>
    public TerrainRootNode rootNode = null;
    public TerrainLevelInfo levelInfo = null;
    public DrawObject drawObject = null;

    public int nowLodLevel = 0;

    /// <summary>
    /// Looked up in Start. While it is null, or its generateHeightMap flag is false, the node
    /// counts as ignored and most operations below return early.
    /// </summary>
    private HeightmapParam.HeightMapInfo hmInfo = null;

    public TerrainNode nodeParent = null;

    public float genPriority_angle;
    public float genPriority_distance;

	//	for Generator
	public TerrainInfo	info = new TerrainInfo();
	/// <summary>
	/// meshData holds the built mesh, the four per-quadrant triangle arrays and the unmodified
	/// vertex positions that RevertMesh restores edges from.
	/// </summary>
	public GenerateTerrainMesh trnMesh = new GenerateTerrainMesh();
	
	public MeshCenter		meshCenter = new MeshCenter();
	
	/// <summary>
	/// The usual path is none → gen_ready (queued with the root) → gen_exec (cor_Load running) →
	/// act_ready (mesh and materials applied) → act_exec (drawing). gen_cancel marks a running load
	/// as cancelled, and RequestGenerate can return it to gen_exec.
	/// </summary>
	public enum State
	{
		none = 0,
		gen_ready,
		gen_exec,
		gen_cancel,
		act_ready,
		act_exec,
		del_ready,
		del_exec,
	};
	public State nodeState {get; private set;}

    public List<TerrainNode> nodeChildren = new List<TerrainNode>();

    public FourCorner fourCorner = new FourCorner();

    public bool stopCoroutine = false;

    public TerrainBaseInfo baseInfo
    {
        get{ return rootNode.baseInfo;}
    }


    public float mostOfHeight
    {
        get{ return - trnMesh.mostOfHeight; }
    }

    /// <summary>
    /// Top nodes use the root's top-mesh work buffers in Start, and RequestGenerate never
    /// propagates a request into them from a child.
    /// </summary>
    public bool isTopNode
    {
        get { return (baseInfo.minLodLevel == info.lodLevel); }
    }

	/// <summary>
	/// Ignored nodes report true so that parents and neighbours treat their area as covered.
	/// Otherwise the node must be in act_exec and actually hold a mesh.
	/// </summary>
	public bool isGeneratedMesh
	{
		get
		{
			if(this.isIgnore) return true;	//	ignoreノードのときはisGeneratedMeshとみなす
			return (nodeState == State.act_exec) && (trnMesh.meshData.mesh != null)? true: false;
		}
	}

    public bool GetRendering()
    {
        return isRendering;
    }

    public void SetRendering(bool enable)
    {
        isRendering = enable;
        UpdateRendering();
    }

    /// <summary>
    /// The renderer is enabled only when the node is both inside the view-culling test and wanted
    /// for rendering. The property is written only when it would change.
    /// </summary>
    private void UpdateRendering()
    {
        if( drawObject != null )
        {
            bool	r1 = drawObject.renderer.enabled;
            bool	r2 = (isWithinViewCulling && isRendering);

            if(r1 != r2)
            {
                drawObject.renderer.enabled = r2;
            }
        }
    }

    /// <summary>
    /// Set through SetViewCulling and combined with isRendering in UpdateRendering.
    /// </summary>
    private bool isWithinViewCulling = true;
    private bool isRendering = true;

    /// <summary>
    /// Holds one entry per side, indexed by (int)Direction, giving the lod level that side's edge
    /// vertices currently match. The node's own lod level means the edge is unmodified. A different
    /// value means ReviseMesh pulled the edge onto that coarser neighbour.
    /// </summary>
    public byte[] linkEdgeLevel = new byte[4];

    public bool isIgnore
    {
        get {
            return hmInfo == null || !hmInfo.generateHeightMap;
        }
    }
	
	//	①呼ばれる
    void Awake()
    {
        // Caches drawObject's component references before Start and any rendering call use them.
        drawObject.CacheComponent();
    }
	
	//	①-2Termintを読み込んだら呼ばれる
    void Start()
    {
        {
			// Finds the centre of the node's rectangle in mesh units, bends it through the
			// Mollweide mapping and stores it in meshCenter for the cull sphere. Example: with
			// xMin 0.25, xMax 0.5 and meshSizeX 100, min.x is 25 and max.x is 50, so the x offset
			// from vtxBaseDegree is 37.5.
			Rect rect = info.GetOccupiesRootTrueRect(baseInfo.heightmapParam.offsetLodLevel);
            float meshSizeX = (float)baseInfo.meshSizeX;
            float meshSizeZ = (float)baseInfo.meshSizeZ;
            Vector2 min = new Vector2(rect.xMin * meshSizeX, rect.yMin * meshSizeZ);
            Vector2 max = new Vector2(rect.xMax * meshSizeX, rect.yMax * meshSizeZ);
            Vector3 vtxBaseDegree = AppTerrainUtil.GetVtxBaseDegree(meshSizeX, meshSizeZ, baseInfo.heightmapParam.offsetLodLevel, AppTerrainUtil.MeshAnchor.CENTER_MIDDLE);
			meshCenter.Calc(transform, AppTerrainUtil.GetBendMollweideVtxPos(vtxBaseDegree.x + min.x + (max.x - min.x) * 0.5f, vtxBaseDegree.z + min.y + (max.y - min.y) * 0.5f, 0f, rootNode.GetLayerParam().radius * 0.5f));
        }

        // This must run before anything reads isIgnore, because a null hmInfo makes the node
        // ignored.
        hmInfo = baseInfo.heightmapParam.infoMgr.Get(info.posX, info.posY, this.levelInfo.level);

        // Nodes at the minimum level start visible. Finer nodes become visible only through
        // OnStartDraw or UpdateGrid.
        if (this.levelInfo.level == baseInfo.minLodLevel)
        {
            SetRendering(true);
        }

		// Top nodes share the root's top-mesh buffers and all other nodes share the general ones,
		// so generation must not run concurrently on nodes that share a buffer pair.
		if( isTopNode )
			trnMesh.Initialize(rootNode.generateTopMeshWork, rootNode.generateTopMeshWorkVertices );
		else
			trnMesh.Initialize(rootNode.generateMeshWork, rootNode.generateMeshWorkVertices );
    }
	
	/// <summary>
	/// Adds meshData.size over this node and its whole subtree, recursing through every non-null
	/// child. A node without meshData contributes 0.
	/// </summary>
	public int GetUsedMeshMemorySize()
	{
		int	total = 0;
		if( trnMesh != null && trnMesh.meshData != null )
		{
			total += trnMesh.meshData.size;
		}

		if( nodeChildren != null )
		{
			int		chiMax = nodeChildren.Count;
			for( int chi = 0 ; chi < chiMax ; chi++ )
			{
				TerrainNode		node = nodeChildren[ chi ];
				if( node != null )
				{
					total += node.GetUsedMeshMemorySize();
				}
			}
		}
		return total;
	}
	
    // renderer OFF -> ON
    public void OnStartDraw()
    {
        // The state is set before the ignore check, so isGeneratedMesh is already true when the
        // parent's UpdateGrid and the edge updates below run.
        nodeState = State.act_exec;

        if (this.isIgnore)
        {
            return;
        }

        SetRendering(true);

        // When a minimum-level node draws, the root's DeletePaperLand is called.
        if (this.levelInfo.level == this.baseInfo.minLodLevel)
        {
            rootNode.DeletePaperLand();
        }

        //描画したノードを数える
        rootNode.levelInfo[this.levelInfo.level].gridNumOfRendering++;

        // The freshly applied mesh has unstitched edges, so every side is reset to the node's own
        // level. UpdateMyEdge below then re-stitches each side where needed.
        for (int i = 0; i < 4; i++)
        {
            this.linkEdgeLevel[i] = (byte)(info.lodLevel);
        }

        // The parent re-evaluates itself: it hides if its children cover everything, or it drops
        // the quadrants they now cover.
        if (nodeParent != null && nodeParent.isGeneratedMesh)
        {
            nodeParent.UpdateGrid();
        }

        ///////////////////////////////////
        //		自分の隣接エッジを修正する。
        ///////////////////////////////////

        UpdateMyEdge();
    }
	
    /// <summary>
    /// 描画を削除
    /// </summary>
    public void MyDestroy()
    {
        // Captured before any state changes, so the per-level rendering count is decremented only
        // for nodes that OnStartDraw incremented.
        bool isRend = (nodeState == State.act_exec)? true: false;

        SetRendering(false);
        nowLodLevel = 0;

        // A node in none has nothing left to release, but its renderer has already been switched
        // off above.
        if (nodeState == State.none)
        {
            return;
        }

        CancelGenerate();

        if (isRend && !this.isIgnore)
        {
            //管理ノードが送っているとき数える
            rootNode.levelInfo[this.levelInfo.level].gridNumOfRendering--;
        }

		// After the root detaches this node and the mesh is destroyed, the parent's UpdateGrid
		// lets it redraw the area this node covered.
		rootNode.MyDestroy_ChildTerrainNode(this);

        trnMesh.Destroy();

        if (nodeParent != null && nodeParent.isGeneratedMesh)
        {
            nodeParent.UpdateGrid();
        }

        // Same-level neighbours re-run their edge update on the side facing this node.
        UpdateRefEdge();

		nodeState = State.none;
    }

    /// <summary>
    /// The result is stored in fourCorner.test so that DrawCorners can colour a hit quad red.
    /// </summary>
    public bool WithinTheBounds(Vector3 localXYZPos)
    {
        fourCorner.test = fourCorner.HitCheck(localXYZPos);
		return fourCorner.test;
    }

	/// <summary>
	/// 表示されているLODの各ノードはupdateGridして、
	/// 自分は表示をOFFにする
	/// </summary>
    private void UpdateGrid()
    {
        // Decides whether this node draws and with which of its four quadrant triangle sets.
        // Ignored nodes, nodes without a mesh and nodes whose children fully cover them are
        // hidden.
        if(this.isIgnore)
        {
            //          // Ignoreな場合は無視する
            this.SetRendering(false);
            return;
        }

        if (!isGeneratedMesh)
        {
			//	自分が表示する必要がない場合
            this.SetRendering(false);
            return;
        }

        if (IsDisplayedChildren())
        {
			//	子が1個でも表示されている場合
            this.SetRendering(false);

            return;
        }
		else
		{
			//	子は非表示
			//	自分が表示する必要がある場合
		}

        this.SetRendering(true);

        // Each flag is set when a displayed child (or one covered by its own descendants) occupies
        // that quadrant. Children map by parity: even posX is left, even posY is upper. Example: a
        // child at (5,2) has odd x and even y, so it is upper right, which is triangle set 1.
        bool isUpperLeftAlone = false;
        bool isUpperRightAlone = false;

        bool isLowerLeftAlone = false;
        bool isLowerRightAlone = false;

        if (nodeChildren != null)
        {
            foreach (TerrainNode trn in nodeChildren)
            {
                if (trn == null) continue;

                if (trn.IsDisplayedArea())
                {
                    if (trn.info.posX % 2 == 0)
                    {
                        if (trn.info.posY % 2 == 0)
                        {
                            isUpperLeftAlone = true;
                        }
                        else
                        {
                            isLowerLeftAlone = true;
                        }
                    }
                    else
                    {
                        if (trn.info.posY % 2 == 0)
                        {
                            isUpperRightAlone = true;
                        }
                        else
                        {
                            isLowerRightAlone = true;
                        }
                    }
                }
            }
        }

        // Sums the index counts of the quadrants that are not covered. If all four are covered the
        // total is 0 and the node is hidden instead.
        int triangleSize = 0;

        //三角面情報取得
        if (trnMesh != null && trnMesh.meshData != null && trnMesh.meshData.trianglesArr != null)
        {
            if (!isUpperLeftAlone) triangleSize += trnMesh.meshData.trianglesArr[0].Length;
            if (!isUpperRightAlone) triangleSize += trnMesh.meshData.trianglesArr[1].Length;

            if (!isLowerLeftAlone) triangleSize += trnMesh.meshData.trianglesArr[2].Length;
            if (!isLowerRightAlone) triangleSize += trnMesh.meshData.trianglesArr[3].Length;
        }

        if (triangleSize == 0)
        {
            SetRendering(false);
            return;
        }

        if (trnMesh != null && trnMesh.meshData != null && trnMesh.meshData.trianglesArr != null)
        {
            // Concatenates the uncovered quadrants' triangle indices in order 0 to 3; the vertices
            // are untouched. Example: with four sets of 600 indices and the upper right covered,
            // the array holds 1800 entries, with upper left at 0, lower left at 600 and lower
            // right at 1200.
            int[] triangles = new int[triangleSize];

            int copyFirstIndex = 0;

            for (int mdl = 0; mdl < 4; mdl++)
            {
                if (mdl == 0 && isUpperLeftAlone) continue;
                if (mdl == 1 && isUpperRightAlone) continue;
                if (mdl == 2 && isLowerLeftAlone) continue;
                if (mdl == 3 && isLowerRightAlone) continue;

                int thisModelTrianglesLenth = trnMesh.meshData.trianglesArr[mdl].Length;

                if (thisModelTrianglesLenth > 0)
                {
                    System.Array.Copy(trnMesh.meshData.trianglesArr[mdl], 0, triangles, copyFirstIndex, thisModelTrianglesLenth);
                    copyFirstIndex += thisModelTrianglesLenth;
                }
            }

            trnMesh.meshData.mesh.triangles = triangles;
        }
    }

    /// <summary>
    /// 自分のメッシュを作る
    /// 親はmeshをつくっていなければ、つくってもらう
    /// </summary>
    public void RequestGenerate()
    {
        // Nodes finer than the root's current LOD, and nodes already displayed, are not requested.
        if (this.isIgnore)
        {
            //          // Ignoreな場合は無視する ※メッシュもTextureも作らない
            return;
        }

        if (rootNode.GetLODLevel() < info.lodLevel)
        {
            return;
        }

        if (isGeneratedMesh == true)
        {
			//	リクエストでやって来る時がある　描きたてのノードを描こうとしたりとか
            return;
        }

        //親が　トップでなく、作られていんグリッドの時　親に伝える
        if (nodeParent != null && (!nodeParent.isTopNode) && (!nodeParent.isGeneratedMesh))
        {
            // The request climbs the parent chain until it reaches a top node or one that already
            // has a mesh, so the ancestors get queued as well.
            nodeParent.RequestGenerate();
        }

        // Only a node in none is queued with the root, and only once. A cancelled load is switched
        // back to gen_exec rather than queued again. Any other state is left alone so the queue
        // gets no duplicates.
        if (nodeState == State.none)
        {
            rootNode.RequestGenerate(this);
            nodeState = State.gen_ready;
        }
        else if (nodeState == State.gen_cancel)
        {
            nodeState = State.gen_exec;
        }
		else
		{
			//	待機情報を増やさない。
			//	まだいるはず
		}
    }
    /// <summary>
    /// リクエストしてきた自分以下をDestroyしてもらう
    /// </summary>
    public void RequestDestroy()
    {
        // Destruction works depth-first. A drawing node only forwards the request to its active
        // children and destroys itself only when none of them are active, so a parent needs a
        // later call once its children are gone.
        if (this.isIgnore)
        {
            // Ignoreな場合は無視する
            return;
        }

        if (nodeState == State.none)
        {
            return;
        }

        if (nodeState == State.gen_exec || nodeState == State.gen_ready)
        {
			//	作成中、作成前の場合
            CancelGenerate();
        }
		else
		if (nodeState == State.act_ready || nodeState == State.act_exec)
        {
			//	表示中、準備中の場合
			
            bool haveActionChild = false;
            foreach (TerrainNode ch in nodeChildren)
            {
                if (ch.nodeState != State.none)
                {
                    ch.RequestDestroy();
                    haveActionChild = true;
                }
            }
            if (!haveActionChild) MyDestroy();
        }
    }
    /// <summary>
    /// 作成要求のキャンセル
    /// </summary>
    public void CancelGenerate()
    {
        // This acts only when the node is finer than the root's current LOD. A running load is
        // flagged gen_cancel so it can be spotted later, and a queued one goes back to none and is
        // removed from the root's queue.
        if (this.isIgnore)
        {
            // Ignoreな場合は無視する
            return;
        }
        if (rootNode.GetLODLevel() >= info.lodLevel)
        {
            return;
        }

        if (nodeState == State.gen_exec)
        {
			//	作成途中だった場合
            nodeState = State.gen_cancel;
        }
		else
		if (nodeState == State.gen_ready)
        {
			//	作成前だった
            nodeState = State.none;
            rootNode.CancelGenerate(this);
        }
    }
    /// <summary>
    /// The area counts as displayed when the node draws itself or when its descendants cover all of
    /// it.
    /// </summary>
    public bool IsDisplayedArea()
    {
        if (IsDisplayed())
        {
            return true;
        }
        if (IsDisplayedChildren())
        {
            return true;
        }
        return false;
    }
	
    //自分がプレハブを持っているか
    public bool IsDisplayed()
    {
        // Ignored nodes count as displayed so they never block a parent from hiding.
        if (this.isIgnore)
        {
            // 行けることにする
            return true;
        }

        if (!isGeneratedMesh)
        {
            //自分のメッシュ生成ができていない
            return false;
        }
        return true;
    }
    //	全ての子がグリッドまで到達しているか
    public bool IsDisplayedChildren()
    {
        // Ignoreなら行けることにする
        if (this.isIgnore) return true;
        // At or beyond dispMaxLodLevel there are no children, so this returns false. Otherwise it
        // returns true only if every child is displayed or recursively covered. An empty child
        // list also gives true.
        if (this.levelInfo.level >= this.baseInfo.dispMaxLodLevel)
        {
            //最下層なら先がない　グリッドに到達している
            return false;
        }

        for (int i = 0; i < nodeChildren.Count; i++)
        {
            if ((nodeChildren[i].IsDisplayed() == false) && (nodeChildren[i].IsDisplayedChildren() == false))
            {
                //子が自分でメッシュを持っていない
                //かつ子がグリッドそのものでもない（いずれか、孫等）

                //到達していない
                return false;
            }
        }
		
        return true;
    }
    //  自分が生成中であるか
    public bool isAlive
    {
        get{
			// Ignored nodes are never alive. Otherwise the node is alive when drawing, queued or
			// loading; gen_cancel and act_ready count as not alive.
			return !this.isIgnore&& 
			(
				  isGeneratedMesh
				||(nodeState == State.gen_ready)
				||(nodeState == State.gen_exec)
			);
        }
    }
    public bool isAliveChild
    {
        get
		{
			// Returns true as soon as any child is alive, and false at the deepest display level.
			if (this.levelInfo.level >= this.baseInfo.dispMaxLodLevel)
			{
				//最下層なら先がない　グリッドに到達している
				return false;
			}
			
			for(int nch = nodeChildren.Count , ch = 0 ; ch < nch ; ch++ )
			{
				if( nodeChildren[ch].isAlive == true )
					return true;
			}
			
			return false;
		}
    }

    /// <summary>
    /// 作成の実処理
    /// Mesh、頂点情報はIgnoreの時以外必要
    /// 
    /// </summary>
    public IEnumerator cor_Load(TerrainInfo info)
    {
		//	初回実行時
        if (this.isIgnore)
            {
                yield break;
            }

        // Setting gen_exec here makes CancelGenerate flag the load as cancelled instead of
        // removing it from the root's queue.
        nodeState = State.gen_exec;

		ApplyTerrainDesc		desc = default(ApplyTerrainDesc);
		ReturnValue<RawData>		rRawData = new ReturnValue<RawData>();

		//	生画像の取得
		{
			// The raw data comes back through rRawData.output and may be null. The coroutine is
			// only waited on if CoroutineMng actually started one.
			Coroutine rawCor = CoroutineMng.Start( GetRawData(rRawData, null) );
			if (rawCor != null)
				yield return rawCor;
		}
		desc.rawData = rRawData.output;

		// The mesh extent comes from the level's terrain size, and the height range comes from
		// baseInfo.meshSizeY.
		desc.terrainWidth = levelInfo.terrainWidth;
		desc.terrainDepth = levelInfo.terrainLength;
		desc.terrainMaxHeight = baseInfo.meshSizeY;
		
		// Starts mesh generation and reports its meshData to the root. The loop below then polls
		// once per frame until trnMesh reaches FINISH.
		trnMesh.Generate(desc, this, null, this);

        //	レベル0ノードの管理に報告
		rootNode.SendLoadMessage(trnMesh.meshData);
        while( trnMesh.state != GenerateTerrainMesh.State.FINISH )
            yield return null;

        
        //////////////////////////////
        //		メッシュをBake / BakeTopHR

        bool DEBUG_USE_OUTLINEMAP = true;
        // Minimum-level nodes use outline materials when the terrain parameters enable
        // useOutlineMap. All other nodes use baked materials. In both cases the renderer keeps its
        // materials if nothing is returned.
        if (DEBUG_USE_OUTLINEMAP && this.levelInfo.level == rootNode.baseInfo.minLodLevel && baseInfo.terrainParam.useOutlineMap == true)
        {
            //Lod0 outlindMap

            ReturnValue<Material[]> mats = new ReturnValue<Material[]>();
            Coroutine matCor = CoroutineMng.Start(rootNode.GenerateOutlineMaterials(mats, info, levelInfo));
            if (matCor != null)
                yield return matCor;
            
            if (mats.output != null)
            {
                drawObject.renderer.materials = mats.output;
            }

        }
        else
        {

            ReturnValue<Material[]> mats = new ReturnValue<Material[]>();
            Coroutine matCor = CoroutineMng.Start(rootNode.GenerateBakeMaterials(mats, info, levelInfo));
            if (matCor != null)
                yield return matCor;

            if (mats.output != null)
            {
                drawObject.renderer.materials = mats.output;

                //要マジックナンバー
                //配布シーン06対処
                //LND_007 LND_010
                if (info.filename.Contains("LND_007") || info.filename.Contains("LND_010"))
                {
                    for (int i = 0; i < drawObject.renderer.materials.Length; i++)
                    {
                        drawObject.renderer.materials[i].SetColor("_ColorOffset", new Color(0f,0f,0.2f));
                    }
                }

                //LND_002
                if (info.filename.Contains("LND_002"))
                {
                    for (int i = 0; i < drawObject.renderer.materials.Length; i++)
                    {
                        drawObject.renderer.materials[i].SetColor("_ColorOffset", new Color(0.2f, 0f, 0f));
                    }
                }
            }

        }

        // mollweide 対応メッシュの適用
        ApplyMesh(trnMesh.meshData.mesh);

		//	表示待ちの状態へ
        nodeState = State.act_ready;
    }
    
    /// <summary>
    /// Marks the node's load as cancelled when its coroutine is stopped.
    /// </summary>
    void CoroutineStopped()
    {
        this.nodeState = State.gen_cancel;
    }

    /// <summary>
    /// Converts another node's root-space rectangle into this node's heightmap sample coordinates.
    /// Example: this node spans x 0 to 0.5, the other spans 0.25 to 0.5, and the resolution is 256,
    /// so xMin is (0.25/0.5)*256 = 128 and xMax is 256.
    /// </summary>
    public Rect GetRectOnNode(TerrainNode node)
    {
        // ターゲットとなるメッシュから見た相対サイズを求める
		int	heightmapChipResolution = baseInfo.terrainParam.heightmapChipResolution;
		Rect		r = node.info.occupiesRootRect;
		r.xMin = ((r.xMin - info.occupiesRootRect.xMin) / info.occupiesRootRect.width ) * heightmapChipResolution;
		r.yMin = ((r.yMin - info.occupiesRootRect.yMin) / info.occupiesRootRect.height) * heightmapChipResolution;
		r.xMax = ((r.xMax - info.occupiesRootRect.xMin) / info.occupiesRootRect.width ) * heightmapChipResolution;
		r.yMax = ((r.yMax - info.occupiesRootRect.yMin) / info.occupiesRootRect.height) * heightmapChipResolution;
		
        return r;
    }

	//	画像データ取得
    private IEnumerator GetRawData(ReturnValue<RawData> returnValue, Rect[] eraseRectArr)
    {
        RawData raw = null;
        byte[] bytes = null;

        if (!rootNode.dataCache.IsExistRawData(info))
        {
            ExternalRequest unit = ExternalMng.instance.LoadAsset(info.abFilepath, info.filename, typeof(TextAsset), rootNode.CalcLoadPriority(info), eLOAD_PATH.TERRAIN);

            while (unit.IsLoaded() == false)
            {
                yield return new WaitForEndOfFrame();
            }

            if (unit.IsError())
            {
            }
            else
            {
                bytes = ((TextAsset)unit.asset).bytes;
            }


            rootNode.dataCache.CacheRawBytes(info, bytes);

            rootNode.dataCache.UnloadRawBytes(info);

            ExternalMng.instance.Unload(unit);
        }
        else
        {
            //キャッシュされているなら
            bytes = rootNode.dataCache.GetRawBytes(info);

            rootNode.dataCache.UnloadRawBytes(info);
        }


        if (bytes != null)
        {
            // The raw bytes are read as a square grid with heightmapChipResolution samples per
            // side.
            raw = new RawData(bytes, baseInfo.terrainParam.heightmapChipResolution, baseInfo.terrainParam.heightmapChipResolution);

            // Each erase rectangle is truncated to ints and zeroed with inclusive bounds; for
            // example, x 2 to 3 and y 0 to 1 clears four samples. Bounds are not clamped, so every
            // rectangle must lie inside the texture. cor_Load passes null, so nothing is erased
            // there.
            if (eraseRectArr != null)
            {
                int eraseBufferNum = eraseRectArr.Length;

                for (int i = 0; i < eraseBufferNum; i++)
                {
                    Rect r = eraseRectArr[i];
                    int minX = (int)r.xMin;
                    int minY = (int)r.yMin;
                    int maxX = (int)r.xMax;
                    int maxY = (int)r.yMax;

                    for (int y = minY; y <= maxY; y++)
                    {
                        for (int x = minX; x <= maxX; x++)
                        {
                            raw.data[y * raw.textureWidth + x] = 0;
                        }
                    }
                }
            }
        }

        returnValue.output = raw;
        yield break;
    }

    /// <summary>
    /// Assigning a different mesh destroys the previous shared mesh first. Passing the mesh already
    /// assigned does nothing.
    /// </summary>
    private void ApplyMesh(Mesh mesh)
    {
        if (mesh != drawObject.meshFilter.sharedMesh)
        {
            Destroy(drawObject.meshFilter.sharedMesh);

            drawObject.meshFilter.sharedMesh = mesh;
            drawObject.renderer.castShadows = false;
        }
    }

    /// <summary>
    /// 修復元がターゲットの先祖にあたるか
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    public bool IsAncestor(TerrainNode target)
    {
        return IsAncestor(this, target);
    }

    /// <summary>
    /// Returns true only when target is at a coarser (smaller) level and is the node stored at
    /// myself's position scaled down by the level gap. Example: myself at level 3, position (5,6),
    /// and target at level 1 give powPow 4, so nodeArr[1,1] is compared with target.
    /// </summary>
    public static bool IsAncestor(TerrainNode myself, TerrainNode target)
    {
        if (myself.levelInfo.level <= target.levelInfo.level)
        {
            return false;
        }

        int powPow = (1 << (myself.levelInfo.level - target.levelInfo.level));

        int px = myself.info.posX / powPow;
        int py = myself.info.posY / powPow;

        TerrainLevelInfo.NodeInfo treeNode = myself.rootNode.levelInfo[target.levelInfo.level].nodeArr[px, py];
        if (treeNode != null && treeNode.node == target) return true;

        return false;
    }

    /// <summary>
    /// Stitches all four sides against whatever neighbour or coarser ancestor is currently drawn
    /// there. Nodes without a mesh are skipped.
    /// </summary>
    public void UpdateMyEdge()
    {
        /////////////////////////
        //		自分のエッジを自分から見て修正する
        //		親が自分がいらないと
        //		↑になってしまっている場合は
        //		はってあげる必要がある。
        if (!isGeneratedMesh)
        {
            return;
        }

        UpdateEdge(Direction.Top);
        UpdateEdge(Direction.Left);
        UpdateEdge(Direction.Right);
        UpdateEdge(Direction.Bottom);
    }

    // 他ノードのEdgeへ適用
    public void UpdateRefEdge()
    {
        // Asks each existing same-level neighbour to re-check its side facing this node. Top is
        // posY + 1 and Bottom is posY - 1.
        int px = this.info.posX;
        int py = this.info.posY;
        Direction[] dirArr = { Direction.Top, Direction.Left, Direction.Right, Direction.Bottom };

        foreach (Direction dir in dirArr)
        {
            TerrainNode node = null;

            // 自ノードと同じレイヤの対象を取得
            switch (dir)
            {
                case Direction.Top:
                    node = this.levelInfo.GetNode(px, py + 1);
                    break;
                case Direction.Left:
                    node = this.levelInfo.GetNode(px - 1, py);
                    break;
                case Direction.Right:
                    node = this.levelInfo.GetNode(px + 1, py);
                    break;
                case Direction.Bottom:
                    node = this.levelInfo.GetNode(px, py - 1);
                    break;
            }

            if (node != null)
            {
                Direction reverseDir = DirectionUtil.Reverse(dir);

                // 対象ノードのエッジを塗り替える
                node.UpdateEdge(reverseDir);
            }
        }
    }

    /// <summary>
    /// dirで示す方角にいるノードを見て自分を修正する
    /// </summary>
    /// <param name="dir">相手がいる方向</param>
    private void UpdateEdge(Direction dir)
    {
        // If the same-level neighbour draws, both shared edges are restored and the neighbour's
        // descendants restore their sides facing this way. Otherwise this edge is pulled onto the
        // nearest generated ancestor of that neighbour. With no neighbour, or no generated
        // ancestor, the edge is left as it is.
        if (!isGeneratedMesh)
        {
            return;
        }

        int px = this.info.posX;
        int py = this.info.posY;

        TerrainNode ret = null;

        switch (dir)
        {
            case Direction.Top:
                ret = levelInfo.GetNode(px, py + 1);
                break;
            case Direction.Left:
                ret = levelInfo.GetNode(px - 1, py);
                break;
            case Direction.Right:
                ret = levelInfo.GetNode(px + 1, py);
                break;
            case Direction.Bottom:
                ret = levelInfo.GetNode(px, py - 1);
                break;
        }

        if (ret != null)
        {
            // ret.info.lodLevel は大きくなる可能性も、
            // 小さくなる可能性もあるので処理を切り分ける
            if (ret.isGeneratedMesh)
            {
                // retがメッシュを作っているなら、
                // targetの補間を解除する

                Direction reverseDir = DirectionUtil.Reverse(dir);
                RevertMesh(dir);
                ret.RevertMesh(reverseDir);
                // retの子に解除命令を出す
                foreach (TerrainNode child in ret.nodeChildren)
                {
                    child.UpdateEdgeChildren(reverseDir);
                }
            }
            else
            {
                // 親を適用する
                TerrainNode parent = ret.nodeParent;
                while (parent != null && !parent.isGeneratedMesh)
                {
                    parent = parent.nodeParent;
                }

                ret = parent;

                if (ret != null)
                {
                    ReviseMesh(ret, dir);
                }
            }
        }
    }
    /// <summary>
    /// Does the same check as UpdateEdge for one side, without touching the neighbour's own edge,
    /// then repeats it down the whole subtree.
    /// </summary>
    private void UpdateEdgeChildren(Direction dir)
    {
        if (!isGeneratedMesh)
        {
            return;
        }

        int px = this.info.posX;
        int py = this.info.posY;

        TerrainNode ret = null;

        switch (dir)
        {
            case Direction.Top:
                ret = levelInfo.GetNode(px, py + 1);
                break;
            case Direction.Left:
                ret = levelInfo.GetNode(px - 1, py);
                break;
            case Direction.Right:
                ret = levelInfo.GetNode(px + 1, py);
                break;
            case Direction.Bottom:
                ret = levelInfo.GetNode(px, py - 1);
                break;
        }

        if (ret != null)
        {
            // ret.info.lodLevel は大きくなる可能性も、
            // 小さくなる可能性もあるので処理を切り分ける
            if (ret.isGeneratedMesh)
            {
                // retがメッシュを作っているなら、補間を解除する
                RevertMesh(dir);
            }
            else
            {
                // 親を適用する
                TerrainNode parent = ret.nodeParent;
                while (parent != null && !parent.isGeneratedMesh)
                {
                    parent = parent.nodeParent;
                }

                ret = parent;

                if (ret != null)
                {
                    ReviseMesh(ret, dir);
                }
            }
        }

        foreach (TerrainNode child in nodeChildren)
        {
            child.UpdateEdgeChildren(dir);
        }
    }
    /// <summary>
    /// dirで示す方角にのみ補正をかける。
    /// targetが大きくなればup,targetが小さくなればdown命令に当たる
    /// </summary>
    /// <param name="target"></param>
    /// <param name="dir"></param>
    private void ReviseMesh(TerrainNode target, Direction dir)
    {
        TerrainNode myself = this;

        // Only coarser or same-level targets are matched; a finer target leaves the edge
        // unchanged.
        if (myself.info.lodLevel < target.info.lodLevel)
        {
            return;
        }
        // linkEdgeLevel caches the level this side already matches, so repeated calls for the same
        // target level do no mesh work.
        if (myself.linkEdgeLevel[(int)dir] == target.info.lodLevel)
        {
            return;
        }

        myself.linkEdgeLevel[(int)dir] = (byte)target.info.lodLevel;

        MeshFilter mf = myself.drawObject.meshFilter;
        MeshFilter tmf = target.drawObject.meshFilter;

        if (mf == null || tmf == null)
        {
            return;
        }

        Mesh mesh = mf.sharedMesh;
        Mesh target_mesh = tmf.sharedMesh;

        if (mesh == null)
        {
            return;
        }
        if (target_mesh == null)
        {
            return;
        }

        OnceNodeLink onceNodeLink = new OnceNodeLink(dir, myself, target);

        // These are this node's edge positions in heightmap-grid index space, one per grid sample
        // along the side.
        short[] nodeEdgeIndices = NodeIndices.GetEdgeIndices(dir, myself.baseInfo.terrainParam.heightmapChipResolution, false);



        int justMaxIndex = nodeEdgeIndices.Length;
        // targetのedgeIndicesの限界値 = targetのlodLevelで作成されるグリッド数
        short[] targetEdgeIndices = onceNodeLink.edgeIndices;
        int targetMaxIndex = targetEdgeIndices.Length;

        // verticesの限界値
        Vector3[] myVtxs = mesh.vertices;             // 自分のverticesとmesh.verticesは違うので、Niceの時、一度mesh.verticesを取る
        Vector3[] enemyVtxs = target.trnMesh.meshData.vertices; // targetはNiceでないので、verticesをそのまま使える
		if (myVtxs == null || enemyVtxs == null)	return;
		
        // The conversion tables map heightmap-grid indices to mesh vertex indices. Entries of -1,
        // or entries past the vertex count, are skipped below.
        int[] myConvTable = myself.trnMesh.indexConvertTable;
        int[] targetConvTable = target.trnMesh.indexConvertTable;
        int myVerticesMaxCount = myVtxs.Length;
        int targetVerticesMaxCount = enemyVtxs.Length;
		
		if (myConvTable == null || targetConvTable == null)	return;

        // 頂点配列を採取したりなんだり
        int mySubSubdivision = (int)Mathf.Pow(2.0f, Mathf.Abs(myself.info.lodLevel - target.info.lodLevel));

        for (int justIndex = 0; justIndex < justMaxIndex; justIndex++)
        {
            int	myConv = myConvTable[nodeEdgeIndices[justIndex]];
            if (myConv == -1 || myConv >= myVerticesMaxCount) continue;
            
			Vector3 v = myVtxs[myConv];

            int verticesFromIndex = Mathf.FloorToInt((float)justIndex / (float)mySubSubdivision);
            int verticesToIndex = justIndex % mySubSubdivision;

            // Samples past the target's last segment take the target's final edge vertex.
            if (verticesFromIndex + 1 >= targetMaxIndex)
            {
                int lastConv = targetConvTable[targetEdgeIndices[targetMaxIndex - 1]];
                
				if (lastConv == -1 || lastConv >= targetVerticesMaxCount) continue;
                
                v = enemyVtxs[lastConv];
            }
            else
            {
                int fromConv = targetConvTable[targetEdgeIndices[verticesFromIndex]];
                int toConv = targetConvTable[targetEdgeIndices[verticesFromIndex + 1]];
                
				if (fromConv == -1 || toConv == -1 || fromConv >= targetVerticesMaxCount || toConv >= targetVerticesMaxCount) continue;
                
                v = Vector3.Lerp(enemyVtxs[fromConv], enemyVtxs[toConv], (float)verticesToIndex / (float)mySubSubdivision);
            }

            myVtxs[myConv] = v;
        }
        // Writing the array back is needed because mesh.vertices returns a copy; editing myVtxs
        // alone would not change the mesh.
        mesh.vertices = myVtxs;

        mf.sharedMesh = mesh;
    }
    private void RevertMesh(Direction dir)
    {
        TerrainNode myself = this;

        // If the side already matches the node's own level, the edge is unmodified and nothing
        // needs restoring.
        if (myself.linkEdgeLevel[(int)dir] == myself.info.lodLevel)
        {
            return;
        }

        myself.linkEdgeLevel[(int)dir] = (byte)myself.info.lodLevel;

        MeshFilter mf = myself.drawObject.meshFilter;
        Mesh mesh = mf.sharedMesh;

        short[] nodeEdgeIndices = NodeIndices.GetEdgeIndices(dir, myself.baseInfo.terrainParam.heightmapChipResolution, false);

        if (nodeEdgeIndices == null) return;

        int justMaxIndex = nodeEdgeIndices.Length;
        if (mesh != null)
        {
            // The untouched generated vertices in meshData serve as the source when the edge
            // positions are copied back into the live mesh.
            Vector3[] enemyVtxs = myself.trnMesh.meshData.vertices;
            if (enemyVtxs == null)
                return;

            Vector3[] myVts = mesh.vertices;
            int[] convTable = myself.trnMesh.indexConvertTable;
            int myMaxVtxs = myVts.Length;


            int myFalseCount = 0;

            // 書き戻すから復元
            for (int justIndex = 0; justIndex < justMaxIndex; justIndex++)
            {
                int myConv = convTable[nodeEdgeIndices[justIndex]];
                if (myConv == -1)
                {
                    continue;
                }
                if (myConv < 0 || myConv >= myMaxVtxs)
                {
                    myFalseCount++;
                    continue;
                }

                myVts[myConv] = enemyVtxs[myConv];
            }

            mesh.vertices = myVts;
            mf.sharedMesh = mesh;
        }
    }

    public float GetRadius()
    {

        // The radius halves with each level below the minimum. Example: a root radius of 1000 two
        // levels finer gives 250.
        float pow = Mathf.Pow(2f, (float)(this.info.lodLevel - baseInfo.minLodLevel));

        return rootNode.GetRadius() / pow;
    }
    public float GetRadian()
    {
        float pow = Mathf.Pow(2f, (float)(this.info.lodLevel - baseInfo.minLodLevel));
        // The tile side times √2 gives its diagonal. Dividing by 2^level and by 2πR, then
        // multiplying by π, equals half that diagonal over the earth radius, which is the tile's
        // angular radius in radians.
        return Mathf.PI * (baseInfo.trueSizeX * 1.4142135f / pow / (AppConstParam.EARTH_LATEST_RADIUS_CACHE * 2f * Mathf.PI));
    }
    public Vector3 GetCullSphereCenter()
    {
        // For angle a, the centre moves to cos(a) times meshCenter's world position and the radius
        // becomes sin(a)·R. Example: a = 0.1 gives factors of about 0.995 and 0.0998.
        float val = Mathf.Cos(GetRadian());
        return meshCenter.worldPosition * val;
    }
    public float GetCullSphereRadius()
    {
        float val = Mathf.Sin(GetRadian());
        return val * AppConstParam.EARTH_LATEST_RADIUS_CACHE;
    }

    public bool ViewCulling()
    {


        return false;
    }
    public void SetViewCulling(bool enable)
    {
        // This is the other half of the renderer condition in UpdateRendering.
        isWithinViewCulling = enable;
        UpdateRendering();
    }

    // ヘルパークラス

    public class FourCorner
    {
        /// <summary>
        /// Holds the last hit-test result and is read only by DrawCorners for its colour.
        /// </summary>
        public bool		   test = false;

        public Vector2[]   corners = new Vector2[4];
        public Vector2[]   originCorners = new Vector2[4];

        public static readonly float RADIUS = 0.3f;

        /// <summary>
        /// Is this struct initialized
        /// </summary>
        public bool isInitialized { get; private set; }

        /// <summary>
        /// Copies the four points into corners and originCorners, then rotates by 0, so corners
        /// equal the given points once this returns.
        /// </summary>
        public void Initialize(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float rot, float radius)
        {
            radius = RADIUS; // 1/10　適当　少しでも歪むとおかしくなる


            GetQuad(ref this.corners, ref p0, ref p1, ref p2, ref p3);
            CopyQuad(ref this.originCorners, ref this.corners);
            CalcCorners(ref this.corners, ref this.originCorners, 0); // 角度は0で初期化→描画時の回転分あとでかける

            isInitialized = true;
        }

        public void Update(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float rot, float radius)
        {
            Initialize(p0, p1, p2, p3, rot, radius);
        }

        public bool HitCheck(Vector2 mollweidePos)
        {
            // Returns false until Initialize has run. The debug line from the origin to the tested
            // position is visible only in the editor's scene view.
            if (!isInitialized) return false;

            Debug.DrawLine(Vector2.zero, mollweidePos);

            return HitCheckQuad(ref this.corners, ref mollweidePos);
        }

        public void DrawCorners()
        {
            Color g = Color.white;
            if (test)
            {
                g = Color.red;
            }
            DrawQuad(ref this.corners, g);
        }

        // ヘルパー

        // hit
        private bool HitCheckQuad(ref Vector2[] quad, ref Vector2 pos)
        {
            // A point is inside when it lies left of, or on, every edge, so the quad must be
            // convex and ordered counter-clockwise. Example: for (0,0),(1,0),(1,1),(0,1) and pos
            // (0.5,0.5), the first cross is 1·0.5 − 0.5·0 = 0.5. A clockwise quad makes every
            // cross negative, so nothing hits.
            if ((Cross(quad[1] - quad[0], pos - quad[0]) >= 0) &&
                (Cross(quad[2] - quad[1], pos - quad[1]) >= 0) &&
                (Cross(quad[3] - quad[2], pos - quad[2]) >= 0) &&
                (Cross(quad[0] - quad[3], pos - quad[3]) >= 0)
                )
            {
                return true;
            }
            return false;
        }
        private float Cross(Vector2 a, Vector2 b)
        {
            return (a.x * b.y - b.x * a.y);
        }

        // 補正
        private void CalcCorners(ref Vector2[] quad, ref Vector2[] originQuad, float rot)
        {
            // Rotates each original corner about the z axis by rot degrees.
            Quaternion q = Quaternion.Euler(0, 0, rot);
            int quadNum = quad.Length;
            for (int i = 0; i < quadNum; i++)
            {
                // 決め打ち回転
                quad[i] = q * originQuad[i];
            }
        }

        // ヘルパー
        private Vector2[] GetQuad(ref Vector2[] quad, ref Vector2 p0, ref Vector2 p1, ref Vector2 p2, ref Vector2 p3)
        {
            quad[0].x = p0.x; quad[0].y = p0.y;
            quad[1].x = p1.x; quad[1].y = p1.y;
            quad[2].x = p2.x; quad[2].y = p2.y;
            quad[3].x = p3.x; quad[3].y = p3.y;

            return quad;
        }
        private Vector2[] CopyQuad(ref Vector2[] output, ref Vector2[] input)
        {
            output[0].x = input[0].x; output[0].y = input[0].y;
            output[1].x = input[1].x; output[1].y = input[1].y;
            output[2].x = input[2].x; output[2].y = input[2].y;
            output[3].x = input[3].x; output[3].y = input[3].y;
            return output;
        }

        private void DrawQuad(ref Vector2[] quad, Color color)
        {
            float D = 1f;
            // ワールド座標同じに補正
            Debug.DrawLine(quad[0] * D, quad[1] * D, color);
            Debug.DrawLine(quad[1] * D, quad[2] * D, color);
            Debug.DrawLine(quad[2] * D, quad[3] * D, color);
            Debug.DrawLine(quad[3] * D, quad[0] * D, color);
        }
    }

    /// <summary>
    /// Stores the local centre and the world position. The Vector3 becomes a Vector4 with w 0, so
    /// the matrix applies only rotation and scale, and the parent's position supplies the
    /// translation.
    /// </summary>
    public class MeshCenter
    {
        public Vector3 worldPosition;
        public Vector3 localPosition;
        public void Calc(Transform parent, Vector3 localPos)
        {
            Vector4 rotatePos = parent.localToWorldMatrix * localPos;
            this.localPosition = localPos;
            this.worldPosition = parent.position;
            worldPosition.x += rotatePos.x;
            worldPosition.y += rotatePos.y;
            worldPosition.z += rotatePos.z;
        }
    }
}
