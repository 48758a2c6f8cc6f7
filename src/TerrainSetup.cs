/*
 * Builds terrain scene objects from a bunch of parameter entries, running as a coroutine. Setup
 * first runs SetupParam, which requests each entry's param.txt, parses it into a TerrainBaseInfo
 * and builds a quadtree of TerrainSetupInfo from the minimum to the maximum LOD level. It then
 * loads the tree object table once into a static field shared by all instances, which
 * ResetableUtil clears at scene end. Finally, for each terrain not already known to the
 * TerrainUpdater, it instantiates a root prefab and recursively spawns one TerrainNode object per
 * quadtree node. Parents and children are linked, and the nodes are registered with the updater.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NTerrain.Param;
using NTerrain.Param.Edit;

/// <summary>
/// Terrain生成時に必要な処理をまとめて行います
/// </summary>
public class TerrainSetup : MonoBehaviour
{
    /// <summary>
    /// Clearing the static table at scene end makes the next Setup read ObjParam.txt again.
    /// </summary>
    public class ResetableUtil : Resetable
    {
        public override void OnStartScene_Impl() { }
        public override void OnEndScene_Impl() { m_TreeBaseParam = null; }
    }

    public GameObject prefabTerrainRoot;
    public GameObject prefabTerrain;

    List<TerrainBaseInfo> terrainBaseList = new List<TerrainBaseInfo>();

    public Transform terrainRoot;

	public TerrainUpdater terrainUpdater;

    static NTerrain.Param.Edit.TreeBaseParam m_TreeBaseParam = null;
    /// <summary>
    /// Returns null until Setup has loaded the table, or if the file text was empty.
    /// </summary>
    public NTerrain.Param.Edit.TreeBaseParam.TreeBaseParamValue GetTreeBaseParam(string name)
    {
        if (m_TreeBaseParam != null)
        {
            return m_TreeBaseParam.GetTreeBaseParam(name);
        }
        return null;
    }

    /// <summary>
    /// With a null value the prototype is left unchanged; otherwise its LOD level, shader name and
    /// night-light flag are overwritten through the ref parameter.
    /// </summary>
    public void SetupObjBaseParam(NTerrain.Param.Edit.TreeBaseParam.TreeBaseParamValue treeBaseParamValue, ref NTerrain.Param.TreePrototypeParam.Prototype prototype)
    {
        if (treeBaseParamValue != null)
        {
            string shaderName = string.Empty;
            //terrainの読み込みとは、タイミングが違うので定数を使う。

            //プレハブの Lodをパラメータで設定されている Lodと合わせる
            prototype.lodLevel = treeBaseParamValue.lodLevel;

            // Shader kinds without a case here leave shaderName empty.
            switch (treeBaseParamValue.shader)
            {
                case TreeBase_ShaderKind.TreeBillboard: shaderName = "Custom/Terrain/BgObj/BillboardTree"; break;
                case TreeBase_ShaderKind.Simple: shaderName = "Custom/Terrain/BgObj/Rock"; break;
                case TreeBase_ShaderKind.Grass: shaderName = "Custom/Terrain/BgObj/Grass"; break;
                case TreeBase_ShaderKind.Flower: shaderName = "Custom/Terrain/BgObj/Flower"; break;
                case TreeBase_ShaderKind.AdjastGrass: shaderName = "Custom/Terrain/BgObj/AdjastGrass"; break;
            }
            prototype.shaderName = shaderName;

            // ファイル名に light が含まれていれば
            string filename = prototype.prefabFilepath.Substring(prototype.prefabFilepath.LastIndexOf('/') + 1).ToLower();
            // The name is the text after the last '/', or the whole path when there is none; for
            // example Obj/StreetLight01 becomes streetlight01, which contains light and sets the
            // flag.
            prototype.isNightLight = filename.Contains("light");
        }
        else
        {
            //今は登録されていないものはシェーダーなしで出ます。
        }
    }

    /// <summary>
    /// Terrainの生成処理
    /// </summary>
    public IEnumerator Setup(TerrainBunchParam loadParam)
    {
        // Clearing first keeps entries from an earlier Setup call out of this run; the occupancy
        // list is reset before any setup info is built.
        this.terrainBaseList.Clear();

        TerrainInfo.ResetOccupiesRootRectList();

        // Waits for SetupParam to finish, because the loop below reads the terrainBaseList that it
        // fills.
        yield return StartCoroutine( this.SetupParam(loadParam));

        //----
        //木テーブルセットアップ
        if (m_TreeBaseParam == null)
        {
            //このパスはDataフォルダから見たパスです
            var additionalPath = string.Empty;
            var filepath = additionalPath + "Terrain/ObjParam.txt";
            // The request is polled once per end of frame below, and the unit is unloaded
            // afterwards whether or not its text was empty.
            var unit = SingletonMonoBehaviour<ExternalMng>.instance.LoadAssetWWW(filepath, (int)eLOAD_PRIORITY.HI, eLOAD_PATH.STREAMING_ASSET);

            //待つ
            while (unit.IsLoaded() == false) yield return new WaitForEndOfFrame();

            //書かれていれば読み込んで解凍する
            if (string.IsNullOrEmpty(unit.text) == false)
            {
                string data = null;            // 復号データ

                data = unit.text;
                // The table is built from the decoded bytes.
                data = NetworkUtil.DecodeFileString(unit.bytes, false, 32);   // 復号

                m_TreeBaseParam = new NTerrain.Param.Edit.TreeBaseParam(data);
            }

            SingletonMonoBehaviour<ExternalMng>.instance.Unload(unit);
        }

        // Terrains are processed in the order SetupParam added them.
        int maxCount = terrainBaseList.Count;
        for (int i = 0; i < maxCount; ++i)
        {
            //TerrainInfoにはS52(かBin)のデータも入っている
            TerrainBaseInfo info = this.terrainBaseList[i];

			//山脈を表示していて、アセットのダウンロードが終わっていなかったら
			//descの山脈を表示してはいけない
			if(this.terrainUpdater.CheckExist(info.paramFilepath))
			{
				continue;
			}
			
			// Terrainの下にあるTreeはここで設定する。ここで接続して行う
            info.treePrototypeParam.SetupOtherParams();

			// If the prefab has no TerrainRootNode component, the root object is still created and
			// parented, but no nodes are spawned or registered.
			GameObject rootGO = GameObject.Instantiate(this.prefabTerrainRoot) as GameObject;
			if (rootGO != null)
			{
				rootGO.name=info.terrainParam.terrainName;
				rootGO.transform.parent = this.terrainRoot;
				TerrainRootNode rootNode = rootGO.GetComponent<TerrainRootNode>();
				if (rootNode)
				{
					// 初期化
					rootNode.Initialize(info,terrainUpdater);
					// それぞれのTerrainにParamのEuler値を適用
					Util.SetWLNL(rootNode.transWL,rootNode.transNL,info.bunchInfo.euler.x,info.bunchInfo.euler.y,info.bunchInfo.euler.z);

					// Layeringを適用する
					rootNode.goCollider.transform.localPosition = new Vector3(rootNode.goCollider.transform.localPosition.x,
																			  rootNode.goCollider.transform.localPosition.y,
																			  rootNode.GetLayerParam().groundHeight);
					TerrainSetup.TerrainSetupInfo setupInfo = info.rootSetupInfo;
					// Recursion starts at the root's own LOD level with no parent; the returned
					// top node is null if the terrain prefab lacks a TerrainNode.
					TerrainNode node = RecSetup(rootNode, info, null, setupInfo, info.terrainParam.heightmapChipResolution, info.rootSetupInfo.info.lodLevel);
					// ルートノードへ接続
					rootNode.topNode = node;
					// UpdaterにNodeを追加
					terrainUpdater.AddTerrainNode(node);

					terrainUpdater.AddTerrainRootNode(rootNode);

					// Cul用の回転値を入れる
					Vector3 culPos = info.bunchInfo.cullingEuler;
					// Culling uses its own transform pair and Euler angles, separate from the
					// display rotation applied above.
					Util.SetWLNL(rootNode.transCullWL,rootNode.transCullNL,culPos.x,culPos.y,culPos.z);

                    rootNode.CreatePaperLand();
				}
			}
        }
    }

    /// <summary>
    /// データのロードをし、それを解析する（Setup以前に行う準備）
    /// </summary>
    IEnumerator SetupParam(TerrainBunchParam loadParam)
    {
        // With no entries nothing is added, so Setup spawns no terrain.
        if(loadParam == null || loadParam.dataList == null)
        {
            yield break;
        }

        //ダウンロードをまとめてかけていく
        List<SetupParamBundle> bundleList = new List<SetupParamBundle>();
        // All requests are issued before any wait, so the downloads can overlap; they are then
        // consumed in this same order.
        foreach (var data in loadParam.dataList)
        {
            //Downloadをかける
            var unit = SingletonMonoBehaviour<ExternalMng>.instance.LoadAssetText(data.path + "param.txt", (int)eLOAD_PRIORITY.HI, eLOAD_PATH.PERSISTENT_DATA);

            SetupParamBundle spb = new SetupParamBundle();
            spb.data = data;
            spb.unit = unit;
            bundleList.Add(spb);
        }

        //ダウンロード完了を待つ
        foreach(var bundle in bundleList)
        {
            //読み込んで TerrainBaseInfoを作る
            TerrainBaseInfo info = new TerrainBaseInfo();
            // Yields one frame at a time until this unit is loaded; later units may already be
            // done by then.
            while( !bundle.unit.IsLoaded())
            {
                yield return null;
            }
            
            info.Set(bundle.data.path);
            info.Load(bundle.unit.text, bundle.data);
            // The whole quadtree for this terrain is built before the info is stored.
            TerrainSetup.TerrainSetupInfo parentInfo = SetupTerrainSetupInfoFromParent(info);
            info.SetRootNodeInfo(parentInfo);
            
            this.terrainBaseList.Add(info);
            
            //Script管理から破棄
            SingletonMonoBehaviour<ExternalMng>.instance.Unload(bundle.unit);
        }
        
        bundleList.Clear();
    }
    class SetupParamBundle
    {
        public TerrainBunchParam.Param data;
        public ExternalRequest unit;
    }

    /// <summary>
    /// 各々のlodLevelでのObjectを作成し、TerrainRootNode/TerrainNodeに登録を行います
    /// </summary>
    TerrainNode SpawnFromSetupInfo(TerrainRootNode rootNode, TerrainBaseInfo baseInfo, TerrainSetupInfo info, int lodLevel)
    {
        TerrainNode _tn = null;
        GameObject go = GameObject.Instantiate(prefabTerrain) as GameObject;
        if (go)
        {
            info.trans = go.transform;
            // For example, LOD 2, posX 5 and posY 13 give L002_X005_Y013.
            go.name = "L" + lodLevel.ToString("000") + "_X" + info.info.posX.ToString("000") + "_Y" + info.info.posY.ToString("000");

            info.trans.localPosition = new Vector3(info.trans.localPosition.x, info.trans.localPosition.y, rootNode.GetLayerParam().groundHeight);
            _tn = info.trans.GetComponent<TerrainNode>();
            if (_tn)
            {
                _tn.rootNode = rootNode;
                _tn.info = info.info;
                // levelInfo is indexed by absolute LOD level, so it needs an entry for every level
                // from minLodLevel to maxLodLevel.
                _tn.levelInfo = rootNode.levelInfo[lodLevel];
                rootNode.AddNode(lodLevel, info.trans, _tn);
            }
        }
        else
        {
            // Prefab化されてない
        }

        return _tn;
    }

    /// <summary>
    /// 実際に生成
    /// </summary>
    TerrainNode RecSetup(TerrainRootNode rootNode, TerrainBaseInfo baseInfo, TerrainSetupInfo parentInfo, TerrainSetupInfo childInfo, int heightMapResolution, int lodLevel)
    {
        // 対象をSpawn化
        TerrainNode _node = SpawnFromSetupInfo(rootNode, baseInfo, childInfo, lodLevel);

        // Depth-first: each child subtree is fully spawned before the next one, and each depth
        // adds one LOD level, matching how SetupTerrainSetupInfo built the tree.
        int lodNum = childInfo.children.Count;
        for (int lodCount = 0; lodCount < lodNum; lodCount++)
        {
            TerrainSetupInfo _childInfo = childInfo.children[lodCount];
            TerrainNode _childNode = this.RecSetup(rootNode, baseInfo, childInfo, _childInfo, heightMapResolution, lodLevel + 1);

            if (_node != null)
            {
                // ノードへ接続
                _node.nodeChildren.Add(_childNode);
                // 親のセット
                // 子が親を知りたいと思うときってのは親が子を知りたいと思うとき
                // 子は親のインスタンスを取得できるので取得するものとする。
            }
            _childNode.nodeParent = _node;
        }
        return _node;
    }

    TerrainSetupInfo SetupTerrainSetupInfo(TerrainBaseInfo baseInfo, string directoryPath, string alphamapDirectoryPath, string countryName, HeightmapParam heightmapParam, TerrainInfo parentTi, int lodX, int lodY, int nowLODLevel, PlacePosType posType, Rect parentOccRootRect)
    {
        TerrainSetupInfo _terrainSetupInfo = null;
        _terrainSetupInfo = CreateTerrainSetupInfo(directoryPath, alphamapDirectoryPath, countryName, parentTi, nowLODLevel, lodX, lodY, posType, parentOccRootRect);

        Vector2[] setUpIndexPos = {
									new Vector2( 0, 0 ), 
									new Vector2( 1, 0 ), 
									new Vector2( 0, 1 ), 
									new Vector2( 1, 1 )
								  };

        // Subdivision stops at maxLodLevel; with minLodLevel 2 and maxLodLevel 4 the tree has 1, 4
        // and 16 nodes on levels 2, 3 and 4.
        bool endTerrainLoadCondition = (nowLODLevel < baseInfo.maxLodLevel);
        
        if (endTerrainLoadCondition)
        {
            // PlacePosType values 0 to 3 index setUpIndexPos, so the enum order and the offset
            // table must stay aligned; ROOT lies after MAX and is never produced by this loop.
            for (int k = 0; k < (int)PlacePosType.MAX; ++k)
            {
                // A child's grid coordinates are double the parent's plus the offset; a parent at
                // (3, 1) has children at x 6 or 7 and y 2 or 3.
                int _lodX = (lodX * 2) + (int)setUpIndexPos[k].x;
                int _lodY = (lodY * 2) + (int)setUpIndexPos[k].y;

                TerrainSetupInfo _childSetupInfo = SetupTerrainSetupInfo(baseInfo, directoryPath, alphamapDirectoryPath, countryName, heightmapParam, _terrainSetupInfo.info, _lodX, _lodY, nowLODLevel + 1, (PlacePosType)k, _terrainSetupInfo.info.occupiesRootRect);
                _terrainSetupInfo.children.Add(_childSetupInfo);
            }
        }
        return _terrainSetupInfo;
    }

    TerrainSetupInfo SetupTerrainSetupInfoFromParent(TerrainBaseInfo parent)
    {
        TerrainInfo parentTi = new TerrainInfo();

        // ルートはタイル座標系かつ大体両端がルートグリッド座標はちょうど整数になっているので
        float rootWidth = 2.0f / Mathf.Pow(2.0f, (float)parent.minLodLevel);
        float rootHeight = 2.0f / Mathf.Pow(2.0f, (float)parent.minLodLevel);
        TerrainSetupInfo terrainSetupInfo = SetupTerrainSetupInfo(parent, parent.terrainParam.heightmapDir, parent.terrainParam.alphamapDir, parent.terrainParam.terrainName, parent.heightmapParam, parentTi, parent.heightmapParam.rootGridX, parent.heightmapParam.rootGridY, parent.minLodLevel, PlacePosType.ROOT, new Rect(0, 0, rootWidth, rootHeight));
        return terrainSetupInfo;
    }

    /// <summary>
    /// TerrainSetupInfoの生成
    /// </summary>
    TerrainSetupInfo CreateTerrainSetupInfo(string directoryPath, string materialDirectoryPath, string countryName, TerrainInfo parentTi, int lodLevel, int lodX, int lodY, PlacePosType posType, Rect parentOccRootRect)
    {
        TerrainSetupInfo terrainSetupInfo = new TerrainSetupInfo();
        terrainSetupInfo.info.setPath(directoryPath, countryName);
        // Only a parent info without a filename marks the new node as root.
        terrainSetupInfo.info.isRoot = (parentTi.filename == null);
        terrainSetupInfo.info.posX = lodX;
        terrainSetupInfo.info.posY = lodY;
        terrainSetupInfo.info.lodLevel = lodLevel;

        terrainSetupInfo.partType = TerrainSetupInfo.NodePartType.QUAD;

        Rect rootRect = parentOccRootRect;
        float rootWidthHalf = rootRect.width * 0.5f;
        float rootHeightHalf = rootRect.height * 0.5f;
        // Each quadrant takes half the parent rectangle's width and height; a parent of (0, 0, 1,
        // 1) gives RIGHT_BACK (0.5, 0.5, 0.5, 0.5).
        switch (posType)
        {
            case PlacePosType.LEFT_FRONT: terrainSetupInfo.info.occupiesRootRect = new Rect(rootRect.x, rootRect.y, rootWidthHalf, rootHeightHalf); break;
            case PlacePosType.LEFT_BACK: terrainSetupInfo.info.occupiesRootRect = new Rect(rootRect.x, rootRect.y + rootHeightHalf, rootWidthHalf, rootHeightHalf); break;
            case PlacePosType.RIGHT_FRONT: terrainSetupInfo.info.occupiesRootRect = new Rect(rootRect.x + rootWidthHalf, rootRect.y, rootWidthHalf, rootHeightHalf); break;
            case PlacePosType.RIGHT_BACK: terrainSetupInfo.info.occupiesRootRect = new Rect(rootRect.x + rootWidthHalf, rootRect.y + rootHeightHalf, rootWidthHalf, rootHeightHalf); break;
            case PlacePosType.ROOT: terrainSetupInfo.info.occupiesRootRect = new Rect(0, 0, 1.0f, 1.0f); break;
        }
        return terrainSetupInfo;
    }

    /// <summary>
    /// One quadtree node: its TerrainInfo, the transform set once its object is spawned, and its
    /// four children, or none at the deepest level.
    /// </summary>
    public class TerrainSetupInfo
    {
        public enum NodePartType
        {
            QUAD,
            FREE
        };
        public Vector3 euler;
        public NodePartType partType;
        [HideInInspector] public Transform trans;
        public TerrainInfo info = new TerrainInfo();
        public List<TerrainSetupInfo> children = new List<TerrainSetupInfo>();
    };

    public enum PlacePosType
    {
        LEFT_FRONT,
        RIGHT_FRONT,
        LEFT_BACK,
        RIGHT_BACK,
        MAX,
        ROOT,
    };
}
