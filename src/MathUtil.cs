/*
 * Static helpers for a Unity game: conversion between 0–1 ratios and 0–100 integers, direction and
 * angle helpers, piecewise linear lookups over float tables, mesh normal and tangent generation,
 * Bezier easing driven by the eBezier presets, and a ray test against mesh triangles. Raycasting
 * runs in two stages. A cheap test against the MeshRenderer's world bounds comes first, then a
 * per-triangle test in the mesh's local space keeps the nearest hit. CalculateMeshTangents writes
 * into the shared work_vertices buffer, which ResetableUtil allocates at scene start and releases
 * at scene end, so tangents can only be computed while a scene is active.
 */
using UnityEngine;

/// <summary>
/// 数値演算の共通計算式統合クラス
/// ・1〜100でなく0.01〜1.00で入力値を受け取る
/// </summary>
public class MathUtil : System.Object
{
	/// <summary>ベジェ曲線計算用定数</summary>
	private static readonly int[] PascalTriangle
		= { 1,
		1, 1,
		1, 2, 1,
		1, 3, 3, 1,
		1, 4, 6, 4, 1,
		1, 5, 10, 10, 5, 1,
		1, 6, 15, 20, 15, 6, 1,
		1, 7, 21, 35, 35, 21, 7, 1,
		1, 8, 28, 56, 70, 56, 28, 8, 1,
		1, 9, 36, 84, 126, 126, 84, 36, 9, 1,
		1, 10, 45, 120, 210, 252, 210, 120, 45, 10, 1,
		1, 11, 55, 165, 330, 462, 462, 330, 165, 55, 11, 1 };
	/// <summary>
	/// 0〜1を0〜100へ変換
	/// </summary>
	/// <param name="val"></param>
	public static int Convert01To0100( float val, bool ceil = true )
	{
		// The value is taken as the decimal it reads as, so float error such as 0.15f * 100 giving
		// 15.000001 neither rounds up nor truncates down. With ceil false the cast truncates toward
		// zero, so -0.015 gives -1 rather than -2.
		return ceil ? (int)System.Math.Ceiling( (decimal)val * 100 ) : (int)((decimal)val * 100);
	}

	/// <summary>
	/// 0〜100を0〜1へ変換
	/// </summary>
	/// <param name="val"></param>
	public static float Convert0100To01( int val )
	{
		// Inverse scaling of Convert01To0100: 50 gives 0.5f. Nothing is clamped, so 150 gives
		// 1.5f.
		return val * 0.01f;
	}

	/// <summary>
	/// 上ベクトルを算出
	/// </summary>
	/// <param name="v1"></param>
	/// <param name="v2"></param>
	public static Vector3 UpVector( Vector3 v1, Vector3 v2 )
	{
		// Unit direction from v2 to v1. If the two points coincide, Normalize leaves a zero
		// vector, and both UpVector and LeftVector then return zero.
		Vector3 vec = (v1 - v2);
		vec.Normalize();
		// The cross product is perpendicular to the axis. Rotating it 90 degrees about the axis
		// turns it into the third perpendicular, so this result, LeftVector's result and the axis
		// are mutually perpendicular. Its length is the sine of the angle between v1 and the axis,
		// not 1.
		return Quaternion.AngleAxis( 90.0f, vec ) * Vector3.Cross( v1.normalized, vec );
	}

	/// <summary>
	/// 左ベクトルを算出
	/// </summary>
	/// <param name="v1"></param>
	/// <param name="v2"></param>
	public static Vector3 LeftVector( Vector3 v1, Vector3 v2 )
	{
		Vector3 vec = (v1 - v2);
		vec.Normalize();
		// This is the same perpendicular that UpVector rotates. It is unit length only when v1 is
		// at right angles to the v2-to-v1 direction.
		return Vector3.Cross( v1.normalized, vec );
	}
	
	/// <summary>
	/// NorthWestHeightから角度を算出（主にBG向き取得用）
	/// </summary>
	public static float GetAngleFromNWH( Vector3 nwh1, Vector3 nwh2 )
    {
        // x is used as yaw about Y and y as pitch about X. The right-hand quaternion acts first,
        // so each forward vector is yawed, then pitched about the world X axis, and the angle
        // between the two directions comes back in degrees from 0 to 180.
        return GetAngle(
                Quaternion.Euler(new Vector3(nwh1.y, 0, 0)) *
                Quaternion.Euler(new Vector3(0, nwh1.x, 0)) *
                Vector3.forward,
                Quaternion.Euler(new Vector3(nwh2.y, 0, 0)) *
                Quaternion.Euler(new Vector3(0, nwh2.x, 0)) *
                Vector3.forward );
	}
	/// <summary>
	/// 2ベクトルから角度を算出
	/// </summary>
	/// <param name="v1"></param>
	/// <param name="v2"></param>
	public static float GetAngle( Vector3 v1, Vector3 v2 )
	{
		// Unsigned angle in degrees between 0 and 180; the direction of rotation is not kept.
		return Vector3.Angle( v1, v2);
	}
	
	public static bool IsNaN(Quaternion quat)
	{
		// True when any one of the four components is NaN.
		return float.IsNaN(quat.x) || float.IsNaN(quat.y) || float.IsNaN(quat.z) || float.IsNaN(quat.w);
	}
	
	/// <summary>
	/// Samples a piecewise linear curve through evenly spaced values, with time01 clamped to 0–1.
	/// With arr {0, 10, 20} and time01 0.75, rate is 1.5, segment 1 is chosen and the result is 10
	/// + (20 - 10) * 0.5 = 15.
	/// </summary>
	public static float Interpolation( float time01, params float[] arr ) {
		time01 = Mathf.Clamp01( time01 );
		if ( arr == null ) {
			return 0.0f;
		}
		int arr_length = arr.Length;
		if ( arr_length == 1 ) {
			return arr[0];
		}
		float rate = (arr_length-1) * time01;
		int rate_floor = Mathf.FloorToInt( rate );
		rate = Mathf.Repeat( rate, 1.0f );
		// At time01 1 the segment index equals the last index, so there is no next value to blend
		// toward and the last value is returned.
		if ( rate_floor >= arr_length-1 ) {
			return arr[arr_length-1];
		}
		return arr[rate_floor] + (arr[rate_floor+1]-arr[rate_floor])*rate;
	}
	
	/// <summary>
	/// 指定したフレームのoffset値を取得する
	/// </summary>
	/// <param name="time01">For update.変数に保存する必要は無し</param>
	/// <param name="arr"></param>
	/// <returns></returns>
	public static float StageOffset( float time01, params float[] arr ) {
		// Returns arr[k] - arr[k+1] for the segment k that time01 falls in, with no blending. With
		// arr {0, 10, 30} and time01 0.75, k is 1 and the result is -20.
		time01 = Mathf.Clamp01( time01 );
		if ( arr == null ) {
			return 0.0f;
		}
		int arr_length = arr.Length;
		if ( arr_length == 1 ) {
			return arr[0];
		}
		float rate = (arr_length-1) * time01;
		int rate_floor = Mathf.FloorToInt( rate );
		// At time01 1 the last segment's difference is reused rather than indexing past the end.
		if ( rate_floor >= arr_length-1 ) {
			return arr[arr_length-2]-arr[arr_length-1];
		}
		return arr[rate_floor]-arr[rate_floor+1];
	}
	
	/// <summary>
	/// 算出した法線を返却
	/// </summary>
	/// <param name="_vertices"></param>
	/// <param name="_triangles"></param>
	public static Vector3[] CalcNormal( Vector3[] _vertices, int[] _triangles )
	{
		// Each triangle's unnormalized cross product is added to its three vertices, so larger
		// triangles weigh more in a shared vertex's normal. Indices are read in groups of three.
		Vector3[] vertices = _vertices;
		int[] triangles = _triangles;
		int num_vertices = vertices.Length;
		int num_triangles = triangles.Length;
		Vector3[] normals = new Vector3[num_vertices];
		for (int i = 0; i < num_triangles; i += 3) {
			int i1 = i;
			int i2 = i + 1;
			int i3 = i + 2;
			Vector3 vec1 = vertices[triangles[i2]] - vertices[triangles[i1]];
			Vector3 vec2 = vertices[triangles[i3]] - vertices[triangles[i2]];
			// (v2 - v1) x (v3 - v2) equals (v2 - v1) x (v3 - v1), whose length is twice the
			// triangle's area.
			Vector3 cross = Vector3.Cross( vec1, vec2 );

			normals[triangles[i1]] += cross;
			normals[triangles[i2]] += cross;
			normals[triangles[i3]] += cross;
		}

		for (int i = 0; i < num_vertices; i++) {
			// Vertices that no triangle refers to keep a zero sum, and Normalize leaves them as
			// zero vectors.
			normals[i].Normalize();
		}
		return normals;
	}
	/// <summary>
	/// 法線、頂点、UV情報から接線情報を算出
	/// </summary>
	public static void CalculateMeshTangents( Mesh mesh )
	{
		// The mesh must have uv and normals with one entry per vertex, since both are indexed by
		// vertex.
		int[] triangles = mesh.triangles;
		Vector3[] vertices = mesh.vertices;
		Vector2[] uv = mesh.uv;
		Vector3[] normals = mesh.normals;
		int triangleCount = triangles.Length;
		int vertexCount = vertices.Length;
		
		// tan1 is the shared scratch buffer, not a new array. It must be allocated and at least as
		// long as the vertex count. Entries for vertices no triangle touches keep whatever an
		// earlier call left there.
		Vector3[] tan1 = work_vertices;
		
		Vector4[] tangents = new Vector4[vertexCount];
		for ( long a = 0; a < triangleCount; a += 3 ) {
			long i1 = triangles[a+0];
			long i2 = triangles[a+1];
			long i3 = triangles[a+2];

			Vector3 v1 = vertices[i1];
			Vector3 v2 = vertices[i2];
			Vector3 v3 = vertices[i3];

			Vector2 w1 = uv[i1];
			Vector2 w2 = uv[i2];
			Vector2 w3 = uv[i3];
			
			float x1 = v2.x - v1.x;
			float x2 = v3.x - v1.x;
			float y1 = v2.y - v1.y;
			float y2 = v3.y - v1.y;
			float z1 = v2.z - v1.z;
			float z2 = v3.z - v1.z;
			
			float s1 = w2.x - w1.x;
			float s2 = w3.x - w1.x;
			float t1 = w2.y - w1.y;
			float t2 = w3.y - w1.y;
			
			// Inverse of the UV-edge determinant. Solving the 2x2 system gives the object-space
			// direction in which u increases across this triangle.
			float r = 1.0f / (s1 * t2 - s2 * t1);
			Vector3 sdir = new Vector3( (t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r );
			// Each vertex keeps the direction of the last triangle that lists it; values are
			// assigned, not summed.
			tan1[i1] = tan1[i2] = tan1[i3] = sdir;
		}

		Vector3 tmp = default(Vector3);
		for ( long ind = 0; ind < vertexCount; ind++ ) {
			Vector3 n = normals[ind];
			Vector3 t = tan1[ind];
			tmp = t;
			// OrthoNormalize normalizes n and makes tmp a unit vector perpendicular to it,
			// removing the part of the tangent that lies along the normal.
			Vector3.OrthoNormalize( ref n, ref tmp );
			tangents[ind].x = tmp.x;
			tangents[ind].y = tmp.y;
			tangents[ind].z = tmp.z;
			// The w handedness sign is -1 for every vertex.
			tangents[ind].w = -1;
		}

		mesh.tangents = tangents;
	}
	
	/// <summary>
	/// 内部的には常に正の数で計算
	/// </summary>
	/// <param name="val"></param>
	/// <param name="offset"></param>
	/// <param name="min"></param>
	/// <param name="max"></param>
	/// <returns></returns>
	public static int RepeatInt( int val, int offset, int min, int max ) {
		// Wraps val + offset into the range min to max-1. Upward: val 8, offset 3, min 0, max 10
		// gives sum 11, and the result is 0 + 11 % 10 = 1. Downward: val 2, offset -5 gives sum -3
		// and margin 3; since 2 < 3 the result is 10 - 3 = 7.
		int sum = val+offset;
		if ( sum < min ) {
			int margin = Mathf.Abs(min-sum) % (max-min);
			if ( val-min < margin ) {
				return max - margin;
			} else {
				return val-margin;
			}
		} else if ( sum >= max ) {
			return min+(sum%max);
		}
		return sum;
	}
	/// <summary>
	/// ベジェ曲線の計算（y1 , y2 は0.0〜1.0の間で入力されることを想定）
	/// </summary>
	/// <param name="y1"></param>
	/// <param name="y2"></param>
	/// <param name="t"></param>
	/// <param name="n"></param>
	private static float GetBezier( float y1, float y2, float t, int n ) {
		// t is clamped to 0–1 by hand, matching Mathf.Clamp01.
		float work_t = 1.0f < t ? 1.0f : t < 0.0f ? 0.0f : t;
		float work_k = 1.0f - work_t;
		float work_sum = 0.0f;
		for ( int i = 0, index; i <= n; i++ ) {
			// The control value is 0 at the start and 1 at the end. Interior points in the first
			// half (i up to n/2) take y1 and the rest take y2; for n 3, i 1 uses y1 and i 2 uses
			// y2.
			int bezier_index = i == 0 ? 0 : i == n ? 3 : (i  <= (n>>1)) ?  1 : 2;
			// Row n of the flattened triangle starts at n(n+1)/2, so for n 3 the coefficients 1,
			// 3, 3, 1 begin at index 6. The table holds rows 0 to 11, so n must not exceed 11.
			index = ((1+n)*n>>1)+i;
			// Bernstein term: binomial coefficient times (1-t)^(n-i) times t^i times the control
			// value.
			work_sum += PascalTriangle[index]*
				Mathf.Pow( work_k, (float)(n-i) )*
				Mathf.Pow( work_t, (float)i )*
				new float[]{0,y1,y2,1}[bezier_index];
		}
		
		return work_sum;
	}
	
	/// <summary>
	/// 始点~終点までの始点に近いIN速度EasingInCubic、終点に近いbezierOutでEaseOutCubic
	/// 第二引数は100で割らない
	/// </summary>
	/// <param name="a1"></param>
	/// <param name="a2"></param>
	/// <param name="t"></param>
	public static float GetBezier( MathUtil.eBezier a1, MathUtil.eBezier a2, float t ) {
		float y1, y2;
		int n;
		
		// The defaults give a cubic with control values 0, 1/3, 2/3 and 1, which is nearly a
		// straight line. With NoAccel on both sides the result is therefore close to t itself.
		float y1_val = 0.333333f;
		float y2_val = 2.0f/3.0f;
		int n_val = 3;
		// a1 shapes the start. Slow presets set the first-half controls to 0 for an ease-in, and
		// Fast presets set them to 1 for a quick start. Higher numbers raise the degree to 5, 7, 9
		// or 11.
		switch( a1 ) {
			case eBezier.Slow5: y1_val = 0.0f; n_val = 11; break;
			case eBezier.Slow4: y1_val = 0.0f; n_val = 9; break;
			case eBezier.Slow3: y1_val = 0.0f; n_val = 7; break;
			case eBezier.Slow2: y1_val = 0.0f; n_val = 5; break;
			case eBezier.Slow1: y1_val = 0.0f; n_val = 3; break;
			case eBezier.Fast1: y1_val = 1.0f; n_val = 3; break;
			case eBezier.Fast2: y1_val = 1.0f; n_val = 5; break;
			case eBezier.Fast3: y1_val = 1.0f; n_val = 7; break;
			case eBezier.Fast4: y1_val = 1.0f; n_val = 9; break;
			case eBezier.Fast5: y1_val = 1.0f; n_val = 11; break;
		}
		// a2 shapes the end the same way. It runs after a1, so when both set a degree, a2's wins.
		// Slow1 with Fast3 gives y1 0, y2 0 and degree 7.
		switch( a2 ) {
			case eBezier.Slow5: y2_val = 1.0f; n_val = 11; break;
			case eBezier.Slow4: y2_val = 1.0f; n_val = 9; break;
			case eBezier.Slow3: y2_val = 1.0f; n_val = 7; break;
			case eBezier.Slow2: y2_val = 1.0f; n_val = 5; break;
			case eBezier.Slow1: y2_val = 1.0f; n_val = 3; break;
			case eBezier.Fast1: y2_val = 0.0f; n_val = 3; break;
			case eBezier.Fast2: y2_val = 0.0f; n_val = 5; break;
			case eBezier.Fast3: y2_val = 0.0f; n_val = 7; break;
			case eBezier.Fast4: y2_val = 0.0f; n_val = 9; break;
			case eBezier.Fast5: y2_val = 0.0f; n_val = 11; break;
		}
		y1 = y1_val;
		y2 = y2_val;
		n = n_val;
		return GetBezier( y1, y2, t, n );
	}
	
	/// <summary>
	/// from to をベジェ計算をしてLerp
	/// </summary>
	/// <param name="from"></param>
	/// <param name="to"></param>
	/// <param name="a1"></param>
	/// <param name="a2"></param>
	/// <param name="t"></param>
	public static float LerpBezier( float from, float to, MathUtil.eBezier a1, MathUtil.eBezier a2, float t )
	{
		// t is eased first, and the eased value becomes the Lerp factor; Mathf.Lerp clamps it to
		// 0–1.
		return Mathf.Lerp( from, to, GetBezier( a1, a2, t ) );
	}
	
	public static bool IsApproximatelyEqual0( float v )
	{
		// Inclusive tolerance of 0.0001 on the absolute value.
		return Mathf.Abs(v) <= 0.0001f;
	}
	
	public static bool IsApproximatelyEqual0( Vector3 v )
	{
		// Tests the vector's length, not each component, against the same 0.0001 tolerance.
		return v.magnitude <= 0.0001f;
	}
	
	/// <summary>
	/// The bounds check runs first, then the triangle test uses the index list of the MeshFilter's
	/// shared mesh. varts must be that mesh's vertices, in local space and in the same order.
	/// raycastHit is null whenever false is returned.
	/// </summary>
	public static bool RaycastMesh( Transform meshTrans, Ray ray, out NRaycastHit raycastHit, float distance, Vector3[] varts )
	{
		if ( MathUtil.RaycastToMeshRendererBounds( meshTrans, ray, distance ) ) {
			MeshFilter mf = meshTrans.GetComponent<MeshFilter>();
			if ( mf == null ) {
				raycastHit = null;
				return false;
			}
			Mesh m = mf.sharedMesh;
			if ( m == null ) {
				raycastHit = null;
				return false;
			}
			if ( MathUtil.RaycastToMesh( meshTrans, ray, out raycastHit, distance, varts, m.triangles ) ) {
				return true;
			}
		}
		raycastHit = null;
		return false;
	}
	
	/// <summary>
	/// Takes the triangle indices directly, so no MeshFilter is needed. A MeshRenderer is still
	/// required for the bounds check.
	/// </summary>
	public static bool RaycastMesh( Transform meshTrans, Ray ray, out NRaycastHit raycastHit, float distance, Vector3[] varts, int[] triangles ) {
		if ( MathUtil.RaycastToMeshRendererBounds( meshTrans, ray, distance ) ) {
			if ( MathUtil.RaycastToMesh( meshTrans, ray, out raycastHit, distance, varts, triangles ) ) {
				return true;
			}
		}
		raycastHit = null;
		return false;
	}
	
	public static bool RaycastBounds( Bounds bounds, Ray ray, float distance )
	{
		float d = 0.0f;
		if ( bounds.IntersectRay( ray, out d ) ) {
			// IntersectRay reports the distance to the box, and hits beyond the requested length
			// are rejected.
			if ( d <= distance ) {
				return true;
			}
		}
		return false;
	}
	
	private static bool RaycastToMeshRendererBounds( Transform meshTrans, Ray ray, float distance ) {
		MeshRenderer mr = meshTrans.GetComponent<MeshRenderer>();
		// An object without a MeshRenderer counts as a miss.
		if ( mr == null ) {
			return false;
		}
		return MathUtil.RaycastBounds( mr.bounds, ray, distance );
	}
	
	/// <summary>
	/// Treats the ray as a segment of length distance, tests it against each triangle, and keeps
	/// the nearest crossing.
	/// </summary>
	private static bool RaycastToMesh( Transform meshTrans, Ray ray, out NRaycastHit raycastHit, float distance, Vector3[] vertices, int[] triangles ) {
		NRaycastHit tmp_raycastHit = new NRaycastHit();
		
		Vector3 rayOrigin = ray.origin;
		Vector3 rayDirection = ray.direction;
		rayDirection.Normalize();

		Matrix4x4 localToWorldMatrix = meshTrans.localToWorldMatrix;
		Matrix4x4 worldToLocalMatrix = meshTrans.worldToLocalMatrix;
		
		// Both direction and origin go into local space. Because the mapping is linear, local
		// origin plus local direction times distance is the image of the same world segment, even
		// under scale.
		rayDirection = worldToLocalMatrix.MultiplyVector( rayDirection );
		rayOrigin = worldToLocalMatrix.MultiplyPoint( rayOrigin );

		Vector3 o = rayOrigin;
		Vector3 d = rayOrigin + rayDirection * distance;

		{
			Vector3 a;
			Vector3 n;
			Vector3 qr_o;
			Vector3 qr_d;
			Vector3 qr_point;
			Vector3 qr_a;
			Vector3 qr_b;
			Vector3 qr_c;
			int tl = triangles.Length;
			float best_local_sqr = float.MaxValue;
			for ( int i = 0; i < tl; i+=3 ) {
				int t1 = triangles[i];
				int t2 = triangles[i+1];
				int t3 = triangles[i+2];
				a = vertices[t1];
				n = Vector3.Cross( vertices[t2]-vertices[t1], vertices[t3]-vertices[t1] );
				
				qr_o= o-a;
				// Squared perpendicular distance from the origin to the triangle plane. It never
				// exceeds the squared distance along the ray, so planes beyond the best hit are skipped.
				float op_sqr = Mathf.Abs(Vector3.Dot( n, qr_o ));
				
				op_sqr = op_sqr*op_sqr;
				op_sqr /= n.sqrMagnitude;
				if ( !( op_sqr < best_local_sqr ) ) {
					continue;
				}
				
				qr_d = d-a;
				
				float naa = Vector3.Dot( n, qr_o );
				float nbb = Vector3.Dot( n, qr_d );
				// The endpoints' signed plane distances must differ in sign, or one must be zero,
				// for the segment to reach the plane.
				if ( !( naa * nbb <= 0.0f ) ) {
					continue;
				}
				
				float aa = Mathf.Abs(naa);
				float bb = Mathf.Abs(nbb);
				// Each endpoint is weighted by the other endpoint's distance. With aa 1 and bb 3
				// the point is 0.75 o + 0.25 d, a quarter of the way along.
				qr_point = (o * bb + d * aa) * ( 1.0f / ( aa + bb )  );
				
				qr_a = vertices[t1]-qr_point;
				qr_b = vertices[t2]-qr_point;
				qr_c = vertices[t3]-qr_point;
				
				float a1_n = Vector3.Dot( Vector3.Cross( qr_a, qr_b ), n );
				float a2_n = Vector3.Dot( Vector3.Cross( qr_b, qr_c ), n );
				float a3_n = Vector3.Dot( Vector3.Cross( qr_c, qr_a ), n );
				
				// The point is inside when all three sub-triangles face the same way relative to
				// n, which works for either winding order.
				if ( ( a1_n < 0.0f && a2_n < 0.0f && a3_n < 0.0f ) || ( 0 <= a1_n && 0 <= a2_n && 0 <= a3_n ) ) {
					float local_sqr = ( qr_point - o ).sqrMagnitude;
					if ( local_sqr < best_local_sqr ) {
						best_local_sqr = local_sqr;
						// The hit point is converted back to world space, while the nearest-hit
						// comparison stays in local units.
						qr_point = localToWorldMatrix.MultiplyPoint( qr_point );
						tmp_raycastHit.transform = meshTrans;
						tmp_raycastHit.point = qr_point;
						// Stored as distance along the ray.
						tmp_raycastHit.distance = distance * aa / ( aa + bb );
						tmp_raycastHit.intersect = true;
					}
				}
			}
		}// ポインティング終わり
		
		if ( tmp_raycastHit.intersect ) {
			raycastHit = tmp_raycastHit;
			return true;
		}
		raycastHit = null;
		return false;
	}

	public class ResetableUtil : Resetable {

        public override void OnStartScene_Impl()
        {
            // Allocates the shared scratch buffer for CalculateMeshTangents with 65 * 65 = 4225
            // entries at every scene start.
            work_vertices = new Vector3[65 * 65];
        }

        public override void OnEndScene_Impl()
        {
            // Drops the buffer at scene end, so CalculateMeshTangents needs an active scene.
            work_vertices = null;
        }
    }

    /// <summary>
    /// eBezier
    /// </summary>
    public enum eBezier
    {
        /// <summary>
        /// GetBezier has cases for the Slow and Fast values only; NoAccel matches none of them and
        /// keeps the default control values.
        /// </summary>
        Slow5,  // 超減速
		Slow4,	// 4次元
		Slow3,	// 3次元
		Slow2,	// 2次元
		Slow1,	// 減速
		NoAccel,	// 直線
		Fast1,	// 加速
		Fast2,	// 2次元
		Fast3,	// 3次元
		Fast4,	// 4次元
		Fast5,	// 超加速
    }

    /// <summary>
    /// Scratch tangent buffer shared by every CalculateMeshTangents call, set and cleared by
    /// ResetableUtil.
    /// </summary>
    public static Vector3[] work_vertices;
}
