/*
 * Shared terrain helpers on a planet of the cached radius: building mesh index buffers, projecting
 * latitude and longitude through Mollweide onto a bent sphere, frustum culling and raycasts that
 * find ground height. PrepareFrustomCulling must run each frame before IsInViewVolume,
 * IsInViewVolumeSimple or IsInSight, because it fills the static planes and camera positions they
 * read. The two index buffers are built once and shared until ResetableUtil clears them at scene
 * start or end. Bending and raycasts depend on AppConstParam.EARTH_LATEST_RADIUS_CACHE, so
 * CacheLatestRadius should run before them when the layer radius changes.
 */
using UnityEngine;
public static class AppTerrainUtil
{
	/// <summary>
	/// Written by PrepareFrustomCulling; while still default(Plane), every distance is 0, so any
	/// sphere with positive radius passes the culling tests.
	/// </summary>
	public static Plane plane_left, plane_right, plane_top, plane_bottom;
	private static Plane plane_near, plane_far;
	public static Vector3 camPos = Vector3.zero;
	public static Vector3 camLookSurfacePos = Vector3.zero;
	public static Vector3 camTarget = Vector3.zero;
	public static Vector3 camCenter = Vector3.zero;
	public static Vector3 preCamPos = Vector3.zero;
    /// <summary>
    /// Starts true so the first frame counts as a camera move.
    /// </summary>
    public static bool isCameraMoved = true;
    /// <summary>
    /// Built on first request and returned by reference to every caller, so writing into the array
    /// changes it for all meshes that use it.
    /// </summary>
    public static int[] triangles = null;
    public static int[] simple_triangles = null;

    public static TerrainRootNode terrainForMoveLimit = null;

	public static void CacheLatestRadius()
	{
		// Copies the live layer radius into the snapshot that BendVtxPos, InverseBendVtxPos, the
		// raycasts and draw distances use.
		AppConstParam.EARTH_LATEST_RADIUS_CACHE = AppConstParam.EARTH_LATEST_RADIUS;
	}

    private static GameObject _TerrainSystem = null;

	public static bool IsTerrainActive()
	{
        // Once the object is found, its activeSelf is reported; until then GameObject.Find, which
        // only finds active objects, is retried on every call.
        if (_TerrainSystem != null)
        {
            return _TerrainSystem.activeSelf;
        }
        else
        {
            _TerrainSystem = GameObject.Find("TerrainSystem");
            return _TerrainSystem != null;
        }
	}

	public static void SetTerrainForMoveLimit(TerrainRootNode terrain)
	{
		terrainForMoveLimit = terrain;
	}

	public static TerrainRootNode GetTerrainForMoveLimit(int index)
	{
		return terrainForMoveLimit;
	}

    /// <summary>
    /// メッシュの基準位置
    /// </summary>
    public enum MeshAnchor
    {
        CENTER_MIDDLE,
    }

    /// <summary>
    /// Offset of the first vertex of a root mesh whose full size is sizeX x sizeZ split into
    /// 2^offsetLodLevel chunks per side; CENTER_MIDDLE puts the middle of one chunk at 0.
    /// </summary>
    public static Vector3 GetVtxBaseDegree(float sizeX, float sizeZ, int offsetLodLevel, MeshAnchor anchor)
    {
        // For sizeX 100, sizeZ 100 and offsetLodLevel 2 there are 4 chunks per side of size 25,
        // giving (-12.5, 0, -12.5).
        float chunkNum = Mathf.Pow(2.0f, (float)offsetLodLevel);
        float trueSizeX = sizeX / chunkNum;
        float trueSizeZ = sizeZ / chunkNum;
        switch (anchor)
        {
            case MeshAnchor.CENTER_MIDDLE:
            default:
                return new Vector3(-trueSizeX * 0.5f, 0.0f, -trueSizeZ * 0.5f);
        }
    }

    /// <summary>
    /// Largest value held by bitNum bits, e.g. 16 gives 65535.
    /// </summary>
    public static int GetBitMaxValue(int bitNum)
    {
        // The shift is done on a long so that bitNum 31 still gives 2147483647 without overflowing
        // before the subtraction.
        return (int)((1L << bitNum) - 1);
    }

    /// <summary>
    /// Narrows the texture's scale and offset to the part rect of a width x height map, so the
    /// tile shows only its own piece of the whole map.
    /// </summary>
    public static void SplitMaterialCorrect(ref Material mat, string texName, Rect rect, int width, int height)
    {
        Vector2 scale = mat.GetTextureScale(texName);
        Vector2 offset = mat.GetTextureOffset(texName);
        Vector2 partScale = new Vector2(rect.width / width, rect.height / height);
        Vector2 partOffset = new Vector2(rect.x / width, rect.y / height);
        // The offset must be computed from the old scale before the scale is overwritten on the
        // next line. For rect (256, 0, 256, 256) on a 1024 x 512 map with scale (1, 1) and offset
        // (0, 0), the result is offset (0.25, 0) and scale (0.25, 0.5).
        mat.SetTextureOffset(texName, new Vector2(offset.x + scale.x * partOffset.x, offset.y + scale.y * partOffset.y));
        mat.SetTextureScale(texName, new Vector2(scale.x * partScale.x, scale.y * partScale.y));
    }

    /// <summary>
    /// 8 quads per side, which is a 9 x 9 vertex grid.
    /// </summary>
    static readonly int simpleVNum = 8;
    /// <summary>
    /// Builds a 64 x 64 quad grid over 65 x 65 row-major vertices, 24576 indices in all, and caches
    /// it in triangles.
    /// </summary>
    public static int[] GetIndices()
    {
        if (triangles != null)
        {
            return triangles;
        }

        int vnum = 64 + 1;
        int hnum = 64 + 1;

        triangles = new int[(vnum - 1) * (hnum - 1) * 2 * 3];

        for (int j = 0; j < hnum - 1; j++)
        {
            int offset = j * (vnum - 1) * 6;
            int idxBase = j * vnum;
            for (int i = 0; i < vnum - 1; i++)
            {
                int index = offset + (i * 6);

                // Each quad is split along the diagonal from idxBase to idxBase + vnum + 1; for
                // the first quad this gives triangles (0, 66, 1) and (0, 65, 66).
                triangles[index] = idxBase;
                triangles[index + 1] = idxBase + vnum + 1;
                triangles[index + 2] = idxBase + 1;

                triangles[index + 3] = idxBase;
                triangles[index + 4] = idxBase + vnum;
                triangles[index + 5] = idxBase + vnum + 1;
                // Each row restarts at j * vnum, so the last vertex of a row never begins a quad.
                idxBase++;
            }
        }
        return triangles;
    }

    /// <summary>
    /// Same layout as GetIndices on an 8 x 8 quad grid (384 indices), cached in simple_triangles.
    /// </summary>
    public static int[] GetSimpleIndices()
    {
        if (simple_triangles != null)
        {
            return simple_triangles;
        }

        int vnum = simpleVNum + 1;
        int hnum = simpleVNum + 1;

        simple_triangles = new int[(vnum - 1) * (hnum - 1) * 2 * 3];

        for (int j = 0; j < hnum - 1; j++)
        {
            int offset = j * (vnum - 1) * 6;
            int idxBase = j * vnum;
            for (int i = 0; i < vnum - 1; i++)
            {
                int index = offset + (i * 6);

                simple_triangles[index] = idxBase;
                simple_triangles[index + 1] = idxBase + vnum + 1;
                simple_triangles[index + 2] = idxBase + 1;

                simple_triangles[index + 3] = idxBase;
                simple_triangles[index + 4] = idxBase + vnum;
                simple_triangles[index + 5] = idxBase + vnum + 1;
                idxBase++;
            }
        }
        return simple_triangles;
    }

    /// <summary>
    /// Builds a fresh, uncached 64 x 64 buffer. counterTriangles must hold at least 4096 flags in
    /// row-major quad order; a true flag moves the split to the other diagonal, so the first quad
    /// becomes (0, 65, 1) and (1, 65, 66).
    /// </summary>
    public static int[] GetIndices(bool[] counterTriangles)
    {
        int vnum = 64 + 1;
        int hnum = 64 + 1;

        int[] triangles = new int[(vnum - 1) * (hnum - 1) * 2 * 3];

        for (int j = 0; j < hnum - 1; j++)
        {
            int offset = j * (vnum - 1) * 6;
            int idxBase = j * vnum;
            int locaId = j * (vnum - 1);
            for (int i = 0; i < vnum - 1; i++)
            {
                int index = offset + (i * 6);

                if (!counterTriangles[locaId + i])
                {
                    triangles[index] = idxBase;
                    triangles[index + 1] = idxBase + vnum + 1;
                    triangles[index + 2] = idxBase + 1;

                    triangles[index + 3] = idxBase;
                    triangles[index + 4] = idxBase + vnum;
                    triangles[index + 5] = idxBase + vnum + 1;
                }
                else
                {
                    triangles[index] = idxBase;
                    triangles[index + 1] = idxBase + vnum;
                    triangles[index + 2] = idxBase + 1;

                    triangles[index + 3] = idxBase + 1;
                    triangles[index + 4] = idxBase + vnum;
                    triangles[index + 5] = idxBase + vnum + 1;
                }

                idxBase++;
            }
        }

        return triangles;
    }

	/// <summary>
	/// Records camera positions and rebuilds the six frustum planes. With no main camera it returns
	/// early and keeps the previous planes.
	/// </summary>
	public static void PrepareFrustomCulling()
	{
		//カメラ情報
		GameObject camObj = GameObject.Find("/CamJoint/CamJoint");
		Camera cam = Camera.main;
		if(cam == null)
		{
			return;
		}
		// The old position is saved before it is overwritten so that isCameraMoved compares this
		// call with the last one.
		preCamPos = camPos;
		camPos		= cam.transform.position;
		camLookSurfacePos = camObj.transform.position;
		// Both the look-at point and the target take the joint object's position.
		camTarget	= camObj.transform.position;

		// 自動カメラ用
		camCenter = (camPos + camTarget) * 0.5f;

		isCameraMoved = camPos != preCamPos;

		// The far plane is pulled in as the camera nears the origin. At a distance of 300,
		// camLenPow is 0.5 and a far clip of 1000 becomes 750. At 600 the full far clip is used,
		// and beyond 600 camLenPow is negative, so far exceeds the clip plane.
		float camLenPow = 1f - camPos.magnitude / 600f;
		float near = cam.nearClipPlane;
		float far = cam.farClipPlane - cam.farClipPlane * camLenPow * 0.5f;
		// The values 0 and 1 also serve as the bottom and top viewport coordinates in the corner
		// points below.
		float left = 0.0f;
		float right = 1.0f;

		// va to vd are the near corners (top-left, top-right, bottom-left, bottom-right); ve to vh
		// are the same corners at the far distance.
		Vector3 va = cam.ViewportToWorldPoint(new Vector3(left, right, near));
		Vector3 vb = cam.ViewportToWorldPoint(new Vector3(right, right, near));
		Vector3 vc = cam.ViewportToWorldPoint(new Vector3(left, left, near));
		Vector3 vd = cam.ViewportToWorldPoint(new Vector3(right, left, near));
		Vector3 ve = cam.ViewportToWorldPoint(new Vector3(left, right, far));
		Vector3 vf = cam.ViewportToWorldPoint(new Vector3(right, right, far));
		Vector3 vg = cam.ViewportToWorldPoint(new Vector3(left, left, far));
		Vector3 vh = cam.ViewportToWorldPoint(new Vector3(right, left, far));

		// The point order fixes each plane's normal, and IsInViewVolume counts the positive side
		// as inside, so reordering the points flips that plane's test.
		plane_left.Set3Points(va, ve, vg);
		plane_right.Set3Points(vb, vh, vf);
		plane_top.Set3Points(va, vf, ve);
		plane_bottom.Set3Points(vc, vg, vh);
		plane_near.Set3Points(va, vc, vd);
		plane_far.Set3Points(ve, vh, vg);
	}

	/// <summary>
	/// Sphere test: the sphere is rejected as soon as it lies entirely behind one plane, and a
	/// distance of exactly -radius counts as outside.
	/// </summary>
	public static bool IsInViewVolume(Vector3 position, float radius)
	{
		if(plane_left.GetDistanceToPoint(position) <= -radius)
		{
			return false;
		}
		if(plane_right.GetDistanceToPoint(position) <= -radius)
		{
			return false;
		}
		if(plane_top.GetDistanceToPoint(position) <= -radius)
		{
			return false;
		}
		if(plane_bottom.GetDistanceToPoint(position) <= -radius)
		{
			return false;
		}
		if(plane_near.GetDistanceToPoint(position) <= -radius)
		{
			return false;
		}
		if(plane_far.GetDistanceToPoint(position) <= -radius)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Tests only the side planes, so spheres above, below, too near or too far still pass.
	/// </summary>
	public static bool IsInViewVolumeSimple(Vector3 position, float radius)
	{
		if(plane_left.GetDistanceToPoint(position) <= -radius)
		{
			return false;
		}
		if(plane_right.GetDistanceToPoint(position) <= -radius)
		{
			return false;
		}
		return true;
	}

    /// <summary>
    /// Compares directions from the world origin: the point is in sight when its direction is
    /// within about 104.5 degrees (dot -0.25) of the camera's direction.
    /// </summary>
    public static bool IsInSight(Vector3 position)
    {
        var cam = camPos;
        cam.Normalize();
        position.Normalize();
        return Vector3.Dot(cam, position) >= -0.25f;
    }

    /// <summary>
    /// Indexed by LOD 0 to 4; any other lod throws. Scaled by the radius factor, so LOD 1 with a
    /// cached radius of 150 gives 45.
    /// </summary>
    static readonly float[] DRAW_DISTANCE = new float[] { 90f, 30f, 20f, 12.5f, 5f};
    public static float GetTreeDrawDistanceFromLOD(int lod)
    {
        return DRAW_DISTANCE[lod] * AppConstParam.EARTH_RADIUS_SCALE_FACTOR;
    }

    // レイ判定用マスク
    private static readonly int raycastTerrainLayerMask = 1 << 8 | 1 << 15;
    /// <summary>
    /// Layer 8 is in both masks: a physics hit on it stops the ray but adds no node.
    /// </summary>
    private static readonly int raycastTerrainIgnoreLayerMask = 1 << 8;

    public static bool RaycastTerrain(Ray ray, float rayLength, out NRaycastHit raycastHit, bool isFast = false)
    {
        //線レイキャスト
        int layerMask = raycastTerrainLayerMask;
        int layerIgnoreMask = raycastTerrainIgnoreLayerMask;

        // Candidate nodes come from TerrainUpdater; the physics hit's root node is appended and
        // the same list is then sorted in place.
        var list = SingletonMonoBehaviour<TerrainUpdater>.instance.GetRaycastInsideNode(ray, rayLength);
        RaycastHit rch;
        if (Physics.Raycast(ray, out rch, rayLength, layerMask))
        {
            int hitLayer = 1 << rch.transform.gameObject.layer; //ヒットしたレイヤー
            //無視フラグ
            if ((hitLayer & layerIgnoreMask) == 0)
            {
                // Expects the hit collider to sit three levels below the TerrainRootNode;
                // otherwise GetComponent finds none and nothing is added.
                Transform rootTerrainNode = rch.transform.parent.parent.parent;
                TerrainRootNode node = rootTerrainNode.GetComponent<TerrainRootNode>();
                if (node != null)
                {
                    list.Add(node);
                }
            }
        }
      
        list.Sort((x, y)=>{
            // The difference is truncated to int, so nodes whose distances differ by less than 1
            // (2.3 and 2.9) compare as equal.
            return (int)(x.distance2Camera - y.distance2Camera);
        });

        int count = list.Count;
        // The first node in camera-distance order that reports a hit wins, even if a later node's
        // hit lies nearer along the ray.
        for (int i=0; i<count; ++i)
        {
            TerrainRootNode node = list[i];
            NRaycastHit rch2;
            if (isFast)
            {
                if (node.RaycastFast(ray, out rch2, rayLength))
                {
                    raycastHit = rch2;
                    return true;
                }
            }
            else
            {
                if (node.Raycast(ray, out rch2, rayLength))
                {
                    raycastHit = rch2;
                    return true;
                }
            }
            
        }
       

        // On a miss the out value is null.
        raycastHit = null;
        return false;
    }

    public static bool RaycastTerrain(float nl, float wl, out NRaycastHit raycastHit, bool isFast = false)
    {
        // The ray starts twice the radius out along the latitude and longitude direction and
        // points at the centre; with a radius of 100 it starts 200 units out and is long enough to
        // reach the centre.
        float rl = AppConstParam.EARTH_LATEST_RADIUS_CACHE * 2.0f;      // レイキャストの高さ (地球半径×2)
        Vector3 nv = EarthUtil.NWH2XYZ(new Vector3(nl, wl, 1.0f)).normalized;
        Vector3 vRayPos = nv * rl;
        Ray ray = new Ray(vRayPos, -nv);
        return RaycastTerrain(ray, rl, out raycastHit, isFast);
    }

    public static bool GetTerrainHeight(float nl, float wl, out float height, bool isFast = false)
    {
        height = 0.0f;

        NRaycastHit rch;
        if (RaycastTerrain(nl, wl, out rch, isFast))
        {
            // Height is relative to the cached radius: a hit at distance 103 with radius 100 gives
            // 3. On a miss, height stays 0 and false is returned.
            height = rch.point.magnitude - AppConstParam.EARTH_LATEST_RADIUS_CACHE;
            return true;
        }

        return false;
    }

	public static Vector3 GetBendMollweideVtxPos(float lon, float lat, float vtxHeight, float radius)
	{
		// Bend GridMesh
		Vector3 pos = GetMollweideVtxPos(lon, lat, vtxHeight, radius);
		pos = BendVtxPos(pos);
		return pos;
	}

	public static Vector3 GetMollweideVtxPos(float lon, float lat, float vtxHeight, float radius)
	{
		// Mollweideに変換
		float v = lat;
		float a  = 0.0f;
		float x0 = 0.0f;

		// Two Newton steps from 0 solve sin(2x0) + 2x0 = pi * sin(lat) for the auxiliary angle x0.
		// Latitude 0 gives b = 0, so x0 stays 0.
		for (int i = 0; i < 2; i++) {
			
			a = Mathf.Sin(x0 * 2.0f) + x0 * 2.0f;
			float b = Mathf.Sin(v * Mathf.Deg2Rad) * Mathf.PI;
			float c = 2.0f * Mathf.Cos(x0 * 2.0f) + 2.0f;
			x0 -= (a - b) / c;
		}

		// Latitude drives x and longitude drives y. With radius 100, latitude 0 and longitude 90,
		// the result is (0, 180, vtxHeight).
		Vector3 wPos = new Vector3(
			radius * Mathf.PI * 0.5f * Mathf.Sin(x0),
			lon * Mathf.Cos(x0) * (radius * 2.0f / 100.0f),
			vtxHeight);

		return wPos;
	}

    /// <summary>
    /// Undoes GetMollweideVtxPos, returning longitude in x and latitude in degrees in y. x beyond
    /// radius * pi / 2 makes Asin return NaN. Input (0, 180) with radius 100 gives (90, 0).
    /// </summary>
    public static Vector2 InverseMollweide(float x, float y, float radius)
    {

        float sin = 0;
        Vector2 latlon = Vector2.zero;

        sin = Mathf.Asin((x / radius) / (1.5707963267948966192313216916398f));
        latlon.x = (y / Mathf.Cos(sin)) / (radius * 2.0f / 100.0f);

        float c = ((sin - sin) * (2.0f * Mathf.Cos(sin*2.0f) + 2.0f));
        float a = Mathf.Sin(sin * 2) + sin * 2;
        float b = a + c;
        latlon.y = (Mathf.Asin(b / 3.1415926535897931f)) * 57.295776484054930f;

        return latlon;
    }

	/// <summary>
	/// Treats x and y as arc lengths on a sphere of the cached radius, converts them to degrees and
	/// rotates the forward vector. The sphere is then shifted to centre (0, 0, radius), with -z
	/// added along z rather than along the radius. With radius 100, (0, 0, 0) maps to (0, 0, 0).
	/// </summary>
	public static Vector3 BendVtxPos(Vector3 vtx)
	{
		float radius = AppConstParam.EARTH_LATEST_RADIUS_CACHE;
		float coeffA = 1.0f / radius * 57.295776484054930f;
		float coeffB = 1.0f / radius * 57.295776484054930f;

		// 頂点の方向
		float rotX	= vtx.x * coeffA;
		float rotY	= vtx.y * coeffB + 180.0f;
		float hig	= -vtx.z;
		vtx = radius * (Quaternion.Euler(rotX, rotY, 0) * Vector3.forward);
		vtx.z += hig + radius;
		return vtx;
	}

	/// <summary>
	/// Converts a bent point back to arc lengths. The ±180 correction undoes the 180-degree yaw
	/// added in BendVtxPos. The returned z is the input z minus the radius, not the original
	/// height.
	/// </summary>
	public static Vector3 InverseBendVtxPos(Vector3 vtx)
	{
		float radius = AppConstParam.EARTH_LATEST_RADIUS_CACHE;
		float coeffA = 1.0f / radius * 57.295776484054930f;
		float coeffB = 1.0f / radius * 57.295776484054930f;
		vtx.z -= radius;
		Quaternion rot = Quaternion.LookRotation(vtx);
		vtx.x = rot.eulerAngles.x;
		vtx.y = rot.eulerAngles.y;
		EarthUtil.Revision180(ref vtx);
		float revision = vtx.y >= 0.0f ? -180.0f : 180.0f;
		vtx.x = vtx.x / coeffA;
		vtx.y = (vtx.y + revision) / coeffB;
		return vtx;
	}

    /// <summary>
    /// Builds a 9 x 9 vertex bent grid covering the node's area, with the UVs spanning 0 to 1 and
    /// the shared simple index layout.
    /// </summary>
    public static Mesh CreatePlaneMeshForPaperLand(TerrainNode node)
    {
        TerrainInfo info = node.info;
        TerrainBaseInfo baseInfo = node.baseInfo;
        TerrainLevelInfo levelInfo = node.levelInfo;

        // 分割数を決定
        int vnum = simpleVNum + 1;           // 横方向分割数
        int hnum = simpleVNum + 1;           // 縦方向分割数

        // メッシュ作成用のパラメータを作成
        float meshSizeX = baseInfo.meshSizeX;
        float meshSizeZ = baseInfo.meshSizeZ;
        Rect area = info.GetOccupiesRootTrueRect(baseInfo.heightmapParam.offsetLodLevel);
        Vector2 xyMin = new Vector2(area.xMin * meshSizeX, area.yMin * meshSizeX);

        // Scaling by vnum / (vnum - 1) turns a width / 9 step into width / 8, so vertex 8 lands on
        // the far edge; a width of 90 gives steps of 11.25.
        Vector2 oneDiviceSize = new Vector2(levelInfo.terrainWidth / vnum, levelInfo.terrainLength / vnum);
        oneDiviceSize *= vnum / (vnum - 1.0f);

        Mesh mesh = new Mesh();
        mesh.name = "haribotty";

        // Marks the mesh as frequently updated, a buffer-usage hint to Unity.
        mesh.MarkDynamic();

        Vector3[] vertices = new Vector3[vnum * hnum];
        Vector2[] uv = new Vector2[vnum * hnum];
        int[] indices = new int[(vnum - 1) * (hnum - 1) * 2 * 3];

        // The offset of the mesh vertex from the upper left corner of the root node.
        Vector3 vtxOffset = GetVtxBaseDegree(meshSizeX, meshSizeZ, baseInfo.heightmapParam.offsetLodLevel, MeshAnchor.CENTER_MIDDLE);

        // メッシュのUVオフセット値を作成
        float uDiff = 1.0f / (vnum - 1);
        float vDiff = 1.0f / (hnum - 1);

        // LOD地平線エリアの四隅の座標を算出
        float xMin = vtxOffset.x + xyMin.x;
        float zMin = vtxOffset.z + xyMin.y;

        // The projection uses half the live layer radius, while BendVtxPos reads the cached
        // radius.
        float radius = AppConstParam.EARTH_LATEST_RADIUS * 0.5f;

        for (int j = 0; j < hnum; j++)
        {
            int dOffset = j * vnum;
            float v = j * vDiff;

            for (int i = 0; i < vnum; i++)
            {
                int index = dOffset + i;

                vertices[index] = BendVtxPos(
                    GetMollweideVtxPos(
                        xMin + oneDiviceSize.x * i,
                        zMin + oneDiviceSize.y * j,
                        0.0f,
                        radius)
                );

                // UV
                uv[index] = new Vector2(i * uDiff, v);
            }
        }

        //Copy Triangles
        System.Array.Copy(GetSimpleIndices(), indices, indices.Length);

        // Mesh Setup
        mesh.vertices = vertices;
        mesh.triangles = indices;
        mesh.uv = uv;

        return mesh;
    }

    public class ResetableUtil : Resetable
    {
        /// <summary>
        /// Clears all cached state, including planes and index buffers, so everything is rebuilt
        /// for the new scene.
        /// </summary>
        public override void OnStartScene_Impl()
        {
            AppTerrainUtil.plane_left = default(Plane);
            AppTerrainUtil.plane_right = default(Plane);
            AppTerrainUtil.plane_top = default(Plane);
            AppTerrainUtil.plane_bottom = default(Plane);
            AppTerrainUtil.plane_near = default(Plane);
            AppTerrainUtil.plane_far = default(Plane);
            AppTerrainUtil.camPos = Vector3.zero;
            AppTerrainUtil.camLookSurfacePos = Vector3.zero;
            AppTerrainUtil.camTarget = Vector3.zero;
            AppTerrainUtil.camCenter = Vector3.zero;
            AppTerrainUtil.preCamPos = Vector3.zero;
            AppTerrainUtil.isCameraMoved = true;
            AppTerrainUtil.triangles = null;
            AppTerrainUtil.simple_triangles = null;
            AppTerrainUtil.terrainForMoveLimit = null;
            AppTerrainUtil._TerrainSystem = null;
        }

        /// <summary>
        /// Clears the same state except the frustum planes.
        /// </summary>
        public override void OnEndScene_Impl()
        {
            AppTerrainUtil.camPos = Vector3.zero;
            AppTerrainUtil.camLookSurfacePos = Vector3.zero;
            AppTerrainUtil.camTarget = Vector3.zero;
            AppTerrainUtil.camCenter = Vector3.zero;
            AppTerrainUtil.preCamPos = Vector3.zero;
            AppTerrainUtil.isCameraMoved = true;
            AppTerrainUtil.triangles = null;
            AppTerrainUtil.simple_triangles = null;
            AppTerrainUtil.terrainForMoveLimit = null;
            AppTerrainUtil._TerrainSystem = null;
        }
    }
}
