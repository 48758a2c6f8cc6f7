/*
 * Places and draws terrain objects for one terrain root node: tree instances drawn here, and
 * night-light points handed to NightLightObjectMng. Initialize turns each prototype prefab into a
 * mesh and material pair, builds one GenTrigger per LOD level, then runs GenerateObjectInstance.
 * That coroutine reads inst.bin, puts each instance on the bent planet surface and files it into a
 * GenPointData cell keyed by the terrain node under it. It then freezes every cell's list into an
 * array and collects the cells in genPoints. Each frame MyUpdate switches the manager on or off by
 * view volume and LOD, updates cell range flags, recomputes per-instance range for at most two
 * cells and fades alpha, and Draw issues one DrawMesh per visible instance. The static camera and
 * frustum fields on GenPointData are shared by all cells and are written by MyUpdate before any
 * cell reads them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using NTerrain.Param;
using NTerrain.Param.Edit;

public partial class TerrainObjectMng : MonoBehaviour
{
    //リファレンス共通退避
    private TerrainBaseInfo baseInfo { get { return rootNode.baseInfo; } }

    // 親ノード
    private TerrainRootNode rootNode;

    // 配置ポイント地帯の配列
    List<GenPointData> genPoints = new List<GenPointData>();

    /// <summary>
    /// These arrays are indexed by prototype index, the same value as ObjInst.protIndex. An entry
    /// stays null when its prefab fails to load, has no main texture or finds no shader.
    /// </summary>
    GameObject[]    modelInstances;
    Mesh[]          meshes;
    Material[]      materials;

    int prefabCount;

    /// <summary>
    /// Round-robin cursor into genPoints, so CalcDistance work is spread across frames.
    /// </summary>
    int procIndex;
    /// <summary>
    /// Alternates between 0 and 1 to choose which index parity of cells fades this frame.
    /// </summary>
    int updateCount;

    /// <summary>
    /// Set true only when a generation pass reaches its end; ForceClear sets it back to false.
    /// </summary>
    public bool isGenerated { get; private set; }

    /// <summary>
    /// isInitialized becomes true after Initialize's generation pass finishes. isGenerate is true
    /// while ReInitialize's pass runs. Either state makes MyUpdate and Draw return early.
    /// </summary>
    bool isInitialized;
    bool isGenerate;
    public bool isDraw = true;

    /// <summary>
    /// Set by SafeDestroy. It is checked at each yield point of an interruptible generation pass,
    /// and ForceClear resets it.
    /// </summary>
    public bool isInterruption { get; set; }

    /// <summary>
    /// Number of thinned-in tree candidates handled before generation yields a frame.
    /// </summary>
    private readonly int CREATE_NUM = 75;
    
    bool isActive;          // 実際に描画されているかどうか

    bool isOldInstData;

    /// <summary>
    /// Global display switch read by Draw; reset to true on scene start.
    /// </summary>
    public static bool DispSwitch = true;

    //drawcall optimize
    //描画を最適化するためにtreeの各マテリアルのrotAndAlphaプロパティの参照IDをキャッシュしとく
    public static int rotAndAlphaPropertyID = 0;
    /// <summary>
    /// Filled by Initialize through Shader.PropertyToID and reset to 0 on scene start, so they must
    /// not be used before Initialize runs.
    /// </summary>
    public static int colorPropertyID = 0;

    // 木のインスタンスデータを有するトリガー操作クラス
    public class GenTrigger{
        public int lodLevel;
        public int splitNum;            // 各レンジを何分割して判定するか
        public GenPointData[,] pointData;
        public GenTrigger( int lod ){
            lodLevel = lod;
            // Each LOD level is split into 2^lod cells per side, so lod 4 gives a 16x16 pointData
            // grid.
            splitNum = (int)Mathf.Pow(2,lodLevel);
            pointData = new GenPointData[splitNum,splitNum];
        }
        /// <summary>
        /// These usingMemory constants are the rough per-object sizes summed by the GetUsingMemory
        /// methods.
        /// </summary>
        public static readonly int usingMemory = 9;
        public void Clear(){
            // GenPointDataの中身は全部描画管理下にあるので、ここではこの配列を空にするだけ。
            // 完全に消して作り直すには描画管理破棄、描画管理インスタンス破棄の他に上記を要するので
            // 処理が複雑になるのよりは、少々の無駄は許容した。
            pointData = new GenPointData[splitNum,splitNum];
        }
        /// <summary>
        /// The first instance that falls in a cell creates that cell's GenPointData from that
        /// call's pos, rad and dist. Later calls for the same cell only append the instance and
        /// ignore their own pos, rad and dist.
        /// </summary>
        public void Add( Vector3 pos, float rad, float dist, int x, int y, ObjInst inst ){

            if( pointData[x,y] == null ){
                pointData[x,y] = new GenPointData( pos, rad, dist );
            }
            pointData[x,y].Add( inst );
        }
        public int GetUsingMemory(){
            int targetSize = 0;
            for( int i=0; i<splitNum; i++ ){
                for( int j=0; j<splitNum; j++ ){
                    if( pointData[i,j] != null ){
                        targetSize += pointData[i,j].GetUsingMemory();
                    }
                }
            }
            return usingMemory + targetSize;
        }
    }
    
    GenTrigger[] genTriggers;           // LOD毎にトリガーを保持する

    // 配置データ
    public struct ObjInst{
        public byte	protIndex;
        public bool isInRange;
        public Matrix4x4 fixedWorldMatrix;
        /// <summary>
        /// x and y hold sin and cos of the instance's Y rotation. z is the fade alpha, kept between
        /// 0 and 1 and sent to the shader through matBlock.
        /// </summary>
        public Vector3 rotAndAlpha;
        public Color32 color;
        public MaterialPropertyBlock matBlock;
        public static readonly int usingMemory = 86;
    }
    
    // 配置データのポイント
    public class GenPointData{
        
        public void Clear(){

        }

        public Vector3 position;
        public float radius;
        /// <summary>
        /// list is filled during generation. ListFixed copies it to array and drops it. Update,
        /// CalcDistance, Invisible and OnDeactivate read only array, so they need ListFixed to have
        /// run.
        /// </summary>
        public ObjInst[] array;
        public List<ObjInst> list = new List<ObjInst>();
        /// <summary>
        /// Stored squared so range tests can compare against sqrMagnitude without a square root.
        /// </summary>
        float drawSqrDistance = 1f;
        /// <summary>
        /// Cell-level flag. MyUpdate sets it, and only cells with it set get CalcDistance, Update
        /// and Draw work.
        /// </summary>
        public bool isInRange = false;

        public GenPointData( Vector3 pos, float rad, float dist ){
            position = pos;
            isInRange = false;
            radius = rad;
            drawSqrDistance = dist * dist;
        }

        //Resetable追加:OnStartSceneで初期化すべき変数
        public static Vector3 camPos = Vector3.zero;
        /// <summary>
        /// MyUpdate writes the midpoint between the camera and the screen center here, not the
        /// screen center itself.
        /// </summary>
        public static Vector3 camCenter = Vector3.zero;
        /// <summary>
        /// Normals and distances of the left, right and bottom view planes, written by MyUpdate
        /// with a margin added to each distance.
        /// </summary>
        public static Vector3 lplane_vector;
        public static Vector3 rplane_vector;
        public static Vector3 bplane_vector;
        public static float lplane_d;
        public static float rplane_d;
        public static float bplane_d;
        public static float alphaDelta = 0f;


        public static readonly int usingMemory = 30;

        /// <summary>
        /// Puts the shared static camera, plane and fade values back to zero when a scene starts.
        /// </summary>
        public class ResetableUtil : Resetable{

            public override void OnStartScene_Impl()
            {
                camPos = Vector3.zero;
                camCenter = Vector3.zero;
                lplane_vector = Vector3.zero;
                rplane_vector = Vector3.zero;
                bplane_vector = Vector3.zero;
                lplane_d = 0f;
                rplane_d = 0f;
                bplane_d = 0f;
                alphaDelta = 0f;
            }

            public override void OnEndScene_Impl()
            {
            }
        }

        /// <summary>
        /// Fades alpha up for in-range instances and down for others. Example: alphaDelta is 2.5
        /// times deltaTime, but each cell updates only every other frame. At 60 fps that is about
        /// 0.042 per call, so a full fade takes about 24 calls, or 48 frames, about 0.8 s.
        /// </summary>
        public void Update() {

            //for文の外でキャッシュしておくことで毎フレーム参照を取りに行くコストを削減
            int instCount = array.Length;
            float oldValue = 0f;
            
            for (int i = 0; i < instCount; i++){
                // Instances that are out of range and already fully faded need no work.
                if( array[i].isInRange == false &&
                    array[i].rotAndAlpha.z <= 0f){
                    continue;
                }
                oldValue = array[i].rotAndAlpha.z;
                if (array[i].isInRange) {
                    array[i].rotAndAlpha.z += alphaDelta;
                    if (array[i].rotAndAlpha.z > 1.0f) {
                        array[i].rotAndAlpha.z = 1.0f;
                    }
                }
                else {
                    array[i].rotAndAlpha.z -= alphaDelta;
                    if (array[i].rotAndAlpha.z < 0.0f) {
                        array[i].rotAndAlpha.z = 0.0f;
                    }
                }

                // The property block is rebuilt only when alpha actually changed. Clear removes
                // both properties, so the color is added again along with rotAndAlpha.
                if (oldValue != array[i].rotAndAlpha.z){
                    array[i].matBlock.Clear();
                    array[i].matBlock.AddVector(rotAndAlphaPropertyID, array[i].rotAndAlpha);
                    array[i].matBlock.AddColor(colorPropertyID, array[i].color);
                }
            }
        }

        /// <summary>
        /// Sets each instance's isInRange flag. The threshold is scaled by the square of the
        /// distance scale: dist 100 with scale 1.5 gives 150 units, compared as 22500.
        /// </summary>
        public void CalcDistance() {
            int instCount = array.Length;
            float sqrDistance = drawSqrDistance * GraphicsUtil.terrainObjDistanceScale * GraphicsUtil.terrainObjDistanceScale;

            for( int i=0; i<instCount; i++ ){

                // Column 3 of the TRS matrix is the instance's world position.
                Vector3 pos = array[i].fixedWorldMatrix.GetColumn(3);

                // An instance behind the left, right or bottom plane, even with the margin, is
                // hidden at once with alpha 0 and does not fade out.
                if( Vector3.Dot(lplane_vector,pos) >= -lplane_d &&
                    Vector3.Dot(rplane_vector,pos) >= -rplane_d &&
                    Vector3.Dot(bplane_vector,pos) >= -bplane_d ){
                }
                else{
                    array[i].isInRange = false;
                    array[i].rotAndAlpha.z = 0.0f;                    
                    continue;
                }
                
                // Inside the view planes, an instance counts as in range if it is close enough to
                // the camera or to the stored midpoint.
                if( (pos - camPos).sqrMagnitude <= sqrDistance || (pos - camCenter).sqrMagnitude <= sqrDistance){
                    array[i].isInRange = true;
                    continue;
                }
                array[i].isInRange = false;
            }
        }

        /// <summary>
        /// Hides every instance at once. OnDeactivate below does the same, and neither one clears
        /// the cell's own flag.
        /// </summary>
        public void Invisible() {

            int instCount = array.Length;

            for( int i=0; i<instCount; i++ ){
                array[i].isInRange = false;
                array[i].rotAndAlpha.z = 0.0f;
            }
            
        }

        public void OnDeactivate() {

            int instCount = array.Length;

            for( int i=0; i<instCount; i++ ){
                array[i].isInRange = false;
                array[i].rotAndAlpha.z = 0.0f;
            }
        }

        public void Add( ObjInst inst ){
            list.Add( inst );
        }

        // listをarrayへ移行し、それに関わる余分なメモリを削除
        public void ListFixed(){
            array = list.ToArray();
            list = null;
        }
        
        /// <summary>
        /// Returns 0 while array is still null, that is before ListFixed.
        /// </summary>
        public int GetUsingMemory(){
            int targetSize = 0;
             
            if( array != null )
            {
                targetSize = usingMemory + array.Length * ObjInst.usingMemory;
            }
            return targetSize;
        }

    }

    #region インスタンスデータ生成

    /// <summary>
    /// An interruption only counts when the caller enabled it.
    /// </summary>
    private bool CheckInterruption( bool isEnableInterruption )
    {
        if (isEnableInterruption) {
            if (isInterruption) {
                return true;
            }
        }

        return false;
    }

    // 配置数の後に1本ずつ、ObjInstParamの並び（位置XYZ、幅、高さ、カラーRGBA、Y回転）で並ぶ（リトルエンディアン）
    private const int INST_DATA_SIZE = 4 * 3 + 4 + 4 + 4 + 4;

    /// <summary>
    /// Builds a little-endian int from four bytes; for example 0x01,0x02,0x00,0x00 gives 0x0201 =
    /// 513.
    /// </summary>
    private static int ReadInt( byte[] pd, int ofs ){
        return pd[ofs + 3] << 24 | pd[ofs + 2] << 16 | pd[ofs + 1] << 8 | pd[ofs];
    }

    /// <summary>
    /// Reinterprets the int's bits as an IEEE float rather than converting the value.
    /// </summary>
    private static float ReadFloat( byte[] pd, int ofs ){
        return System.BitConverter.Int32BitsToSingle( ReadInt( pd, ofs ) );
    }

    // 先頭4バイト（配置数）に続くインスタンスデータを読む
    private void ReadInstData( byte[] pd, TreeInstanceParam.ObjInstParam[] instParams ){
        // Record i starts after the 4-byte count at 4 + 28*i, so i = 2 starts at 60. The buffer
        // must hold at least count full records, because nothing is bounds-checked.
        int ofs = 4;
        for( int i=0; i<instParams.Length; i++ ){
            TreeInstanceParam.ObjInstParam inst;
            inst.position = new Vector3( ReadFloat( pd, ofs ), ReadFloat( pd, ofs + 4 ), ReadFloat( pd, ofs + 8 ) );
            inst.widthScale = ReadFloat( pd, ofs + 12 );
            inst.heightScale = ReadFloat( pd, ofs + 16 );
            inst.color = new Color32( pd[ofs + 20], pd[ofs + 21], pd[ofs + 22], pd[ofs + 23] );
            inst.rotY = ReadFloat( pd, ofs + 24 );
            instParams[i] = inst;
            ofs += INST_DATA_SIZE;
        }
    }

    /// <summary>
    /// Restores the display switch and clears the cached shader property IDs on scene start.
    /// </summary>
    public class ResetableUtil : Resetable{

        public override void OnStartScene_Impl()
        {
            TerrainObjectMng.DispSwitch = true;
            //その他Resetable追加
            rotAndAlphaPropertyID = 0;
            colorPropertyID = 0;
        }

        public override void OnEndScene_Impl()
        {
        }
    }

    // トリガー機能用のインスタンス位置情報の生成
    public IEnumerator GenerateObjectInstance( bool isEnableInterruption, bool generateNightLightInstance ){

        // 夜景ライトの生成中は中断させない
        if( generateNightLightInstance ){
            // The night-light pass always runs to the end, because interruption is forced off
            // here.
            isEnableInterruption = false;
        }

        string path = baseInfo.paramFilepath + "inst.bin";
        ExternalRequest unit = SingletonMonoBehaviour<ExternalMng>.instance.LoadAssetWWW( path, 10, eLOAD_PATH.EXTERNAL );

        // Polls the request once per frame until it has loaded.
        while( !unit.IsLoaded() ){
            yield return new WaitForEndOfFrame();
        }

        // ForceClear resets isGenerate, isGenerated and isInterruption and sends the release
        // message, so an aborted pass leaves no partial state flagged as done.
        if( CheckInterruption( isEnableInterruption ) || unit.bytes == null ){
            SingletonMonoBehaviour<ExternalMng>.instance.Unload( unit );
            ForceClear();
            yield break;
        }

        // 先頭4バイトが配置数（リトルエンディアン）
        byte[] pd = unit.bytes;
        TreeInstanceParam.ObjInstHeader header = default(TreeInstanceParam.ObjInstHeader);
        // The instance count uses the same little-endian layout that ReadInt reads.
        header.objCount = pd[3] << 24 | pd[2] << 16 | pd[1] << 8 | pd[0];

        if( header.objCount <= 0 ){
            SingletonMonoBehaviour<ExternalMng>.instance.Unload( unit );
            ForceClear();
            yield break;
        }

        int maxCount = header.objCount;
        TreeInstanceParam.ObjInstParam[] instParams = new TreeInstanceParam.ObjInstParam[maxCount];
        // Every record is copied into instParams before the request is unloaded, so the byte
        // buffer is not needed after this point.
        ReadInstData( pd, instParams );
        SingletonMonoBehaviour<ExternalMng>.instance.Unload( unit );

        Quaternion rot = Quaternion.Euler( -90f, 0f, 0f );
        // offsetLodLevel 2 gives 4, so the per-mesh X and Z sizes are divided by 4.
        int powOfsLevel = (int)Mathf.Pow( 2, baseInfo.heightmapParam.offsetLodLevel );
        float radius_rate = SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius_rate;
        Vector3 terrainTrueSize = new Vector3( baseInfo.meshSizeX / powOfsLevel, baseInfo.trueSizeY, baseInfo.meshSizeZ / powOfsLevel );
        Vector3 vtxBaseDeg = AppTerrainUtil.GetVtxBaseDegree( terrainTrueSize.x, terrainTrueSize.z, 0, AppTerrainUtil.MeshAnchor.CENTER_MIDDLE );
        // The layer radius is halved before it is passed to GetBendMollweideVtxPos.
        float radius = rootNode.GetLayerParam().radius * 0.5f;

        yield return new WaitForEndOfFrame();

        if( CheckInterruption( isEnableInterruption ) ){
            ForceClear();
            yield break;
        }

        int counter = 0;
        int density = GraphicsUtil.terrainObjDensity;
        int densityCount = 0;
        Vector3 rootPosition = rootNode.treeParent.position;
        Quaternion rootRotation = rootNode.treeParent.rotation;

        for( int i=0; i<maxCount; i++ ){

            TreeInstanceParam.ObjInstParam instParam = instParams[i];

            // カラーのアルファにプロトタイプ番号が入っている
            byte protIndex = instParam.color.a;
            // The color's alpha byte doubles as the prototype index, so it must be below the
            // number of prototypes.
            var prototype = baseInfo.treePrototypeParam.prototypes[protIndex];

            // The night-light pass keeps only night-light prototypes, and only when night lights
            // are enabled. The tree pass keeps only the other prototypes.
            if( generateNightLightInstance ){
                if( !prototype.isNightLight || !GraphicsUtil.enableNightLight ){
                    continue;
                }
            }
            else if( prototype.isNightLight ){
                continue;
            }

            int drawLod = prototype.lodLevel;

            Vector3 treePos;
            // The file's Y is height, so X and Z map to the surface coordinates. The height is
            // centered on 0.5: a Y of 0.75 with trueSizeY 200 gives a height of 50.
            treePos.x = terrainTrueSize.x * instParam.position.x;
            treePos.y = terrainTrueSize.z * instParam.position.z;
            treePos.z = terrainTrueSize.y * (instParam.position.y - 0.5f);
            float treeHeight = treePos.z;

            // The surface point is computed at zero height. The height is added after rotation,
            // through localPosition.
            Vector3 position = AppTerrainUtil.GetBendMollweideVtxPos( vtxBaseDeg.x + treePos.x, vtxBaseDeg.z + treePos.y, 0f, radius );
            Vector3 localPosition = new Vector3( 0f, treeHeight, 0f );

            // widthScaleとheightScaleは、モデルが何倍のスケールで出力されているか
            Vector3 localScale = new Vector3( instParam.widthScale, instParam.heightScale, instParam.widthScale ) * baseInfo.bunchInfo.scale;

            Vector3 joint1Position = rootPosition + rootRotation * position;
            // LookRotation faces the world origin, and the -90 degree X turn maps local +Y to
            // local -Z. The instance's up axis therefore points away from the origin, and
            // joint2Position lies treeHeight further out along it.
            Quaternion rotation = Quaternion.LookRotation( -joint1Position ) * rot;
            Vector3 joint2Position = joint1Position + rotation * localPosition;

            if( prototype.isNightLight ){
                if( GraphicsUtil.enableNightLight ){
                    SingletonMonoBehaviour<NightLightObjectMng>.instance.AddInst( joint2Position, instParam.widthScale );
                }
            }
            else{
                // 密度設定に応じて間引く
                if( (densityCount++) % 10 >= density ){
                    continue;
                }

                int lod = prototype.lodLevel;
                // Only prototype LODs between minLodLevel and dispMaxLodLevel are placed. The LOD
                // must also be below genTriggers.Length, which is maxLodLevel+1.
                if( lod >= baseInfo.minLodLevel && lod <= baseInfo.dispMaxLodLevel ){

                    // The node lookup uses surface coordinates scaled by radius_rate, not the bent
                    // 3D position.
                    Vector2 pos2d = new Vector2( terrainTrueSize.x * instParam.position.x * radius_rate, terrainTrueSize.z * instParam.position.z * radius_rate );
                    TerrainNode node = rootNode.GetNodeFromPosition( lod, pos2d );

                    if( node != null ){
                        Matrix4x4 joint2Mtx = Matrix4x4.TRS( joint2Position, rotation, localScale );
                        // The instance's own draw distance uses drawLod, while the cell's trigger
                        // radius passed below uses drawLod - 1.
                        float dist = AppTerrainUtil.GetTreeDrawDistanceFromLOD( drawLod );

                        ObjInst newInst = new ObjInst();
                        newInst.protIndex = protIndex;
                        newInst.isInRange = false;
                        newInst.fixedWorldMatrix = joint2Mtx;
                        newInst.color = instParam.color;
                        newInst.rotAndAlpha.x = Mathf.Sin( instParam.rotY );
                        newInst.rotAndAlpha.y = Mathf.Cos( instParam.rotY );
                        newInst.rotAndAlpha.z = 0f;
                        newInst.matBlock = new MaterialPropertyBlock();

                        // The cell is chosen by the node's grid coordinates within this LOD's
                        // trigger. The node's mesh center becomes the cell position when the cell
                        // is created.
                        genTriggers[lod].Add( node.meshCenter.worldPosition, AppTerrainUtil.GetTreeDrawDistanceFromLOD( drawLod - 1 ), dist, node.info.posX, node.info.posY, newInst );
                    }
                }

                // 一定数ごとにフレームを跨ぐ
                counter++;
                // Candidates that pass thinning count toward the yield here even when no node was
                // found for them.
                if( counter % CREATE_NUM == 0 ){
                    counter = 0;
                    yield return new WaitForEndOfFrame();

                    if( CheckInterruption( isEnableInterruption ) ){
                        ForceClear();
                        yield break;
                    }
                }
            }
        }

        // トリガー機能用のインスタンス展開
        genPoints.Clear();
        // Every non-empty cell of every LOD is frozen and listed. After the night-light pass, the
        // triggers are still empty, so genPoints stays empty.
        for( int i=0; i<genTriggers.Length; i++ ){
            int split = genTriggers[i].splitNum;
            for( int x=0; x<split; x++ ){
                for( int z=0; z<split; z++ ){
                    GenPointData point = genTriggers[i].pointData[x,z];
                    if( point != null ){
                        point.ListFixed();
                        genPoints.Add( point );
                    }
                }
            }
        }

        // The night-light mesh is rebuilt once, after all of its points have been added.
        if( generateNightLightInstance && GraphicsUtil.enableNightLight ){
            SingletonMonoBehaviour<NightLightObjectMng>.instance.UpdateMeshRequest();
        }

        isGenerate = false;
        isGenerated = true;
    }

    /// <summary>
    /// Turning off hides every in-range cell right away. Turning on only sets the flag, and cells
    /// come back through MyUpdate's range checks.
    /// </summary>
    void SetActive( bool enable ){
        isActive = enable;
        if( isActive == false ){
            DeactivateAllInstances();
        }
    }

    /// <summary>
    /// Every frame does this in order: activation, cell range flags, then writing the shared static
    /// values, CalcDistance on up to two cells, and the alpha fade. CalcDistance and Update read
    /// the statics, so the statics must be written first.
    /// </summary>
    public void MyUpdate() {

        //暴発対策
        if (!isInitialized)
        {
            return;
        }

        if (isGenerate)
        {
            return;
        }

        if (!isDraw)
        {
            return;
        }

        // Active means the root node is in the view volume and its LOD is at least the threshold.
        // Leaving either condition deactivates.
        if (isActive) {
            if( rootNode.isInViewVolume==false ||
                rootNode.GetLODLevel() < ConstParam.TERRAIN_OBJECT_ACTIVE_LOD_LEVEL ){
                SetActive(false);
            }
        }
        else{
            if( rootNode.isInViewVolume==true &&
                rootNode.GetLODLevel() >= ConstParam.TERRAIN_OBJECT_ACTIVE_LOD_LEVEL ){
                SetActive(true);
            }
        }
        
        if( isActive == false ){
            return;
        }
        
        int pointCount = genPoints.Count;

        //キャッシュ変数追加
        Vector3 camPos = AppTerrainUtil.camPos;
        Vector3 camCenter = AppTerrainUtil.camCenter;
        // The midpoint is used both for the cell tests below and, through GenPointData.camCenter,
        // for the per-instance tests.
        Vector3 camMiddle = (camPos + camCenter) * 0.5f;
        GenPointData.camPos = camPos;
        GenPointData.camCenter = camMiddle;

        for (int i = 0; i < pointCount; i++){
            
            // 以前は画面外だったのに再び表示されるようになった

            bool frontInRange = genPoints[i].isInRange;
            // A coarse view-volume test with 0.75 of the cell radius runs first. Only cells that
            // pass it get the distance test from camera, midpoint and screen center.
            bool isInRangePos = AppTerrainUtil.IsInViewVolumeSimple( genPoints[i].position , genPoints[i].radius*0.75f );
            bool isInRangeCam = false;
            if (isInRangePos) {

                float sqrRange = genPoints[i].radius*genPoints[i].radius;   
                Vector3 pos = genPoints[i].position;
                
                // NOTE: make a judgement at three viewpoint position
                //  - camera position
                //  - midpoint between camera position and center of screen
                //  - center of screen
                
                if( (pos - camPos).sqrMagnitude <= sqrRange ||
                    (pos - camMiddle).sqrMagnitude <= sqrRange ||
                    (pos - camCenter).sqrMagnitude <= sqrRange ){
                    
                    isInRangeCam = true;
                }
            }
            
            if (frontInRange == false &&
                isInRangeCam == true) {
                
                genPoints[i].isInRange = true;
            }

            // A cell leaving range hides its instances at once. The break stops the scan, so at
            // most one cell leaves per frame and later cells wait until the next frame.
            if (frontInRange == true &&
                isInRangeCam == false) {

                genPoints[i].isInRange = false;
                genPoints[i].Invisible();
                break;
            }
            
        }
        
        //画面から外れたかどうか
        //毎フレーム、2ポイント校正することにしよう
        
        {
            //軽量化用: カメラ視錐台判定の判定平面メンバを事前に取り出しておく
            GenPointData.lplane_vector = AppTerrainUtil.plane_left.normal;
            GenPointData.rplane_vector = AppTerrainUtil.plane_right.normal;
            GenPointData.bplane_vector = AppTerrainUtil.plane_bottom.normal;

            // The margin grows with the planet radius rate and widens each plane distance.
            // Instances just past the left, right or bottom edge are then not hidden.
            float mergin = 0.25f * SingletonMonoBehaviour<Scene>.instance.GetPlanetRadiusRate();

            GenPointData.lplane_d = AppTerrainUtil.plane_left.distance + mergin;
            GenPointData.rplane_d = AppTerrainUtil.plane_right.distance + mergin;
            GenPointData.bplane_d = AppTerrainUtil.plane_bottom.distance + mergin;

            // The fade speed is 2.5 per second of frame time, applied by each cell every other
            // frame.
            GenPointData.alphaDelta = Time.deltaTime * 2.5f;
		}

        // This runs CalcDistance on at most two in-range cells, checking each cell at most once,
        // and resumes from procIndex next frame. Example: with 10 cells, procIndex 8 and only
        // cells 9 and 2 in range, it processes 9, then 2, and stops with procIndex 3.
        int processed = 0;
        int loopCount = 0;

        if (procIndex >= pointCount)
            procIndex = 0;
        while (processed < 2 && loopCount < pointCount){
            
            if( genPoints[procIndex].isInRange == true ){
                genPoints[procIndex].CalcDistance();
                processed++;
            }

            loopCount++;

            procIndex++;
            // procIndex wraps to stay below pointCount; an index left past the end after genPoints
            // shrinks is reset before the loop runs.
            if (procIndex >= pointCount)
                procIndex = 0;
        }

        // Even-indexed cells fade when updateCount is 0 and odd-indexed cells when it is 1.
        for (int i = 0; i < pointCount; i++){
            if (genPoints[i].isInRange == true ){
                if (i % 2 == updateCount){
                    genPoints[i].Update();
                }
            }
        }
        
        updateCount++;
        if (updateCount >= 2){
            updateCount = 0;
        }
    }

    public void Draw() {

        if (isInitialized == false || isGenerate == true || !isActive )
        {
            return;
        }

        if (isDraw == false)
        {
            return;
        }

        if( DispSwitch==false ){
            return;
        }

        // Objects are drawn on the terrain_tree layer.
        int layer = LayerMask.NameToLayer("terrain_tree");
        
        int pointCount = genPoints.Count;
        
        for (int i = 0; i < pointCount; i++){
            if (genPoints[i].isInRange == false){
                continue;
            }

            int arrayLen = genPoints[i].array.Length;
            ObjInst[] dataArray = genPoints[i].array;

            for( int j=0; j<arrayLen; j++ ){
                // Fully faded instances cost no draw call.
                if (dataArray[j].rotAndAlpha.z <= 0.0f)
                {
                    continue;
                }
                // Prototypes left without a mesh or material by Initialize are skipped here.
                if (meshes[dataArray[j].protIndex] == null || materials[dataArray[j].protIndex] == null)
                {
                    continue;
                }

				//drawCall削減
               
				if (!Environment.UseObjShadow)
				{
					// When object shadows are off, the instance mesh itself casts shadows and does
					// not receive them.
					Graphics.DrawMesh(
						 meshes[dataArray[j].protIndex],
						 dataArray[j].fixedWorldMatrix,
						 materials[dataArray[j].protIndex],
						 layer, null, 0,
						 dataArray[j].matBlock, true, false
						 );
				}
                else
                {
					// Otherwise the mesh is drawn without cast shadows, and a separate shadow
					// polygon is drawn for prototypes that ask for a drop shadow.
					Graphics.DrawMesh(
	                     meshes[dataArray[j].protIndex],
	                     dataArray[j].fixedWorldMatrix,
	                     materials[dataArray[j].protIndex],
	                     layer, null, 0,
	                     dataArray[j].matBlock, false, false  // no shadow
	                     );

					//影
					var prototypeInst = baseInfo.treePrototypeParam.prototypes[dataArray[j].protIndex];

					TreeBaseParam.TreeBaseParamValue treeBaseParamValue = prototypeInst.treeBaseParamValue;
					if (treeBaseParamValue == null)
						continue;
					if (!TreeBaseParam.IsDropShadow(treeBaseParamValue))
					{
						continue;
					}

					// The shadow polygon is raised 1 unit and stretched by shadowSizeX and
					// shadowSizeY on the local X and Z axes. Composing it with the instance matrix
					// makes it follow the instance's position, rotation and scale.
					Matrix4x4 shadowBaseMat = Matrix4x4.TRS(new Vector3(0.0f, 1.0f, 0.0f), Quaternion.identity, new Vector3(treeBaseParamValue.shadowSizeX, 1, treeBaseParamValue.shadowSizeY));
                    shadowBaseMat = dataArray[j].fixedWorldMatrix*shadowBaseMat;
					Graphics.DrawMesh(
						SingletonMonoBehaviour<TerrainUpdater>.instance.shadowPolygon,
						 shadowBaseMat,
						 SingletonMonoBehaviour<TerrainUpdater>.instance.shadowMaterial,
						 layer, null, 0, null, true, false
						 );
				}
            }
        }
    }

    void DeleteModel(ObjInst inst) {
        inst.isInRange = false;
        inst.rotAndAlpha.z = 0.0f;
    }

    /// <summary>
    /// Hides only cells currently in range and clears their flag, so MyUpdate's checks must set it
    /// again before they draw.
    /// </summary>
    void DeactivateAllInstances(){
        int pointCount = genPoints.Count;
        for (int i = 0; i < pointCount; i++){
            if (genPoints[i].isInRange){
                genPoints[i].OnDeactivate();
                genPoints[i].isInRange = false;
            }
        }
    }
    
    /// <summary>
    /// Any early exit leaves isInitialized false, so MyUpdate, Draw and IsReadyGenerate treat the
    /// manager as unusable.
    /// </summary>
    public IEnumerator Initialize( TerrainRootNode _rootNode ) {
        
        isInitialized = false;

        rootNode = _rootNode;

        if (baseInfo.treePrototypeParam == null)
        {
            yield break;
        }
        if (baseInfo.treePrototypeParam.prototypes == null)
        {
            yield break;
        }
        prefabCount = baseInfo.treePrototypeParam.prototypes.Length;
        if (prefabCount <= 0)
        {
            yield break;
        }

        modelInstances = new GameObject[prefabCount];
        meshes = new Mesh[prefabCount];
        materials = new Material[prefabCount];

        for(int i = 0; i < prefabCount; i++){

			string path = baseInfo.treePrototypeParam.prototypes[i].prefabFilepath;

            var prefab = (GameObject)Resources.Load(path, typeof(GameObject));

            if (prefab == null) {
                continue;
            }

            // The hidden instance is only a source for the mesh and material used by
            // Graphics.DrawMesh; its own renderer stays disabled.
            modelInstances[i] = (GameObject)Instantiate(prefab, Vector3.zero,Quaternion.identity);

            modelInstances[i].SetActive(false);

            //描画無効
            modelInstances[i].renderer.enabled = false;

            //影射無効
            modelInstances[i].renderer.receiveShadows = false;
            modelInstances[i].renderer.castShadows = false;
            
            // Prototypes whose prefab material has no main texture get no mesh or material entry;
            // their instances are skipped in Draw.
            if (prefab.renderer.material.mainTexture != null)
            {
                //prefabのマテリアルとテクスチャを複製、throughシェーダを設定
                Texture tex = prefab.renderer.material.mainTexture;
                // The prototype's "_NoShadow" shader variant is used when it exists, and the base
                // shader otherwise.
                Shader shader = Shader.Find(baseInfo.treePrototypeParam.prototypes[i].shaderName + "_NoShadow");
                if (shader == null)
                {
                    shader = Shader.Find(baseInfo.treePrototypeParam.prototypes[i].shaderName);
                }

                if (shader != null)
                {
                    modelInstances[i].renderer.material = new Material(shader); //使用するシェーダを設定
                    modelInstances[i].renderer.material.mainTexture = tex;      //使用するテクスチャを設定

                    // The prefab path is also the key for the tree parameters. They are written to
                    // the sharedMaterial, which at this point is the new material just assigned.
                    SetupMaterialProperty(path, modelInstances[i]);

                    //メッシュの親設定
                    modelInstances[i].transform.parent = rootNode.treeParent;

                    //modelInstancesの代替として使える専用マテリアル＆メッシュの参照
                    meshes[i] = modelInstances[i].GetComponent<MeshFilter>().sharedMesh;
                    // Only readable meshes get new normals and optimization. UploadMeshData(true)
                    // then frees the CPU copy and leaves the mesh unreadable.
                    if (meshes[i].isReadable)
                    {
                        meshes[i].RecalculateNormals();
                        meshes[i].Optimize();
                        meshes[i].UploadMeshData(true);
                    }
                    materials[i] = modelInstances[i].renderer.sharedMaterial;
                }
            }
            else
            {
                //テクスチャが取れないのはおかしい、初期化失敗というおか
                DestroyObject(modelInstances[i]);
                modelInstances[i] = null;
            }
        }

        //LOD毎にトリガーを用意する
        genTriggers = new GenTrigger[ baseInfo.maxLodLevel+1 ];
        for( var i=0; i<genTriggers.Length; i++ ){
            genTriggers[i] = new GenTrigger(i);
        }

        //drawcall optimize
        rotAndAlphaPropertyID = Shader.PropertyToID("_RotAndAlpha");
        colorPropertyID = Shader.PropertyToID("_Color");

        // Initialize runs only the uninterruptible night-light pass. Tree instances are created
        // later by ReInitialize.
        yield return SingletonMonoBehaviour<TerrainUpdater>.instance.StartCoroutine( GenerateObjectInstance(false,true) );

        isInitialized = true;
    }

    /// <summary>
    /// Runs only when initialized and not already generating. isGenerate blocks MyUpdate and Draw
    /// during the interruptible tree pass, and rootNode is notified afterwards.
    /// </summary>
    public IEnumerator ReInitialize(){

        if( IsReadyGenerate() == true ){
            ForceClear();

            isGenerate = true;
            isGenerated = false;
            yield return SingletonMonoBehaviour<TerrainUpdater>.instance.StartCoroutine(GenerateObjectInstance(true, false));
            rootNode.SendLoadMessage( this );
        }
    }

    //再生成いいか
    public bool IsReadyGenerate(){
        // Regeneration needs a finished Initialize and no generation pass in progress.
        return isInitialized && !isGenerate;
    }

    /// <summary>
    /// A running pass notices the flag at its next check and clears itself. An already generated
    /// set is cleared now.
    /// </summary>
    public void SafeDestroy(){
        
        isInterruption = true;
        
        if( isGenerated ){
            ForceClear();
        }
    }

    /// <summary>
    /// The prototype checks mirror Initialize's early exits. In those cases genTriggers was never
    /// created, so the trigger loop must not run.
    /// </summary>
    void ForceClear(){
        isGenerate = false;
        isGenerated = false;
        isInterruption = false;

        rootNode.SendReleaseMessage( this );

        //トリガー機能の消去
        if (baseInfo.treePrototypeParam == null)
        {
            return;
        }
        if (baseInfo.treePrototypeParam.prototypes == null)
        {
            return;
        }
        prefabCount = baseInfo.treePrototypeParam.prototypes.Length;
        if (prefabCount <= 0)
        {
            return;
        }
        for (int i = 0,iMax=this.genTriggers.Length; i < iMax; i++)
        {
            genTriggers[i].Clear();
        }

        //インスタンス機能の消去
        genPoints.Clear();
    }

    public void Clear()
    {
        if (IsReadyGenerate())
        {
            ForceClear();
        }
    }

    /// <summary>
    /// Looks up tree parameters by prefab path. When found, it writes the crossing and wind values
    /// into the material; otherwise the material keeps its defaults.
    /// </summary>
    void SetupMaterialProperty( string name, GameObject go ){
        
        Renderer r = go.renderer;

        //Param設定
        // アニメーション用のデータを設定
        var param = SingletonMonoBehaviour<TerrainUpdater>.instance.terrainSetup.GetTreeBaseParam(name);
        if (param != null)
        {
            r.sharedMaterial.SetFloat("_CrossDetectOffset", param.CrossDetectOffset);
            r.sharedMaterial.SetFloat("_CrossDetectScale", param.CrossDetectScale);
            r.sharedMaterial.SetFloat("_WindPower", param.WindPower);
            r.sharedMaterial.SetFloat("_WindInterval", param.WindInterval);
        }	
    }

    #endregion



 
    /// <summary>
    /// トリガーが保持するポイントデータのおおまかなメモリ使用量を返す
    /// </summary>
    public int GetTreeInstancesUsingMemory()
    {
        // Reports 0 unless the manager is initialized and not generating.
        int targetSize = 0;

        if( IsReadyGenerate() == true ){
            if( genTriggers != null )
            {
                for (int i = 0, iMax = genTriggers.Length; i < iMax; i++)
                {
                    targetSize += genTriggers[i].GetUsingMemory();
                }
            }
        }
        return targetSize;
    }
}
