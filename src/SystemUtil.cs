/*
 * Static helpers shared across scenes: OS detection cached in a static field, GC request flags
 * that the Run methods raise, report and log text files, Unity asset teardown, an Android
 * clipboard call, and shallow collection copies. ResetableUtil clears the OS cache and every GC
 * flag at scene start, so requests never carry over into the next scene. The teardown helpers find
 * renderers, materials, textures, meshes and animation clips on a GameObject and all pass them to
 * Destroy, which calls DestroyImmediate with asset destruction allowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// System共通処理
/// </summary>
public class SystemUtil
{
	/// <summary>
	/// Reset管理クラス
	/// </summary>
	public class ResetableUtil : Resetable
	{
		/// <summary>
		/// シーン開始時に呼ばれるソース
		/// </summary>
		override public void OnStartScene_Impl()
		{
            // Clearing the cache makes the os property detect the platform again on its next read,
            // and every pending GC request is dropped.
            m_osKind = eOSKind.Unkwnown;
            gcSoundOff = false;
            gcUUA = false;
            gcLevel = 0;
		}
		/// <summary>
		/// シーン終了時に呼ばれるソース
		/// </summary>
		override public void OnEndScene_Impl()
		{
            // Only the OS cache is cleared at scene end; GC flags stay set until the next scene
            // start.
            m_osKind = eOSKind.Unkwnown;
		}

	}

    /// <summary>
    /// Written into the hardware line of every report; reports show this default until some caller
    /// assigns a real model.
    /// </summary>
    public static string cacheDeviceModel = "Unknown device";

	private static string _cachePersistenrDataPath = null;
	public static string cachePersistenrDataPath
	{
		get
		{
			// Application.persistentDataPath is read once on first access; later reads return the
			// cached string.
			if (_cachePersistenrDataPath == null)
				_cachePersistenrDataPath = Application.persistentDataPath;
			return _cachePersistenrDataPath;

		}
	}


    public enum ReportType
    {
        Crash,
        FileNotFound,
        Other
    }

	static private eOSKind m_osKind = eOSKind.Unkwnown;

	public static eOSKind os
	{
		get
		{
			// Detection runs only while the cache is Unknown; a system name matching none of the
			// four checks leaves it Unknown, so detection repeats on every read. Android is
			// checked first, then iPhone, Mac and Windows.
			if (m_osKind == eOSKind.Unkwnown)
			{
				string osName = SystemInfo.operatingSystem;
				if (osName.Contains("Android"))
				{
					m_osKind = eOSKind.Android;
				}
				else if (osName.Contains("iPhone"))
				{
					m_osKind = eOSKind.iPhone;
				}
				else if (osName.Contains("Mac"))
				{
					m_osKind = eOSKind.Mac;
				}
				else if (osName.Contains("Windows"))
				{
					m_osKind = eOSKind.Windows;
				}
			}
			return m_osKind;
		}
	}

	public static bool IsOS(eOSKind osKind)
	{
		return os == osKind;
	}

	/// <summary>
	/// 端末情報か？
	/// </summary>
	/// <returns>The hardware string.</returns>
	public static string getHardwareString()
	{
		return SystemInfo.deviceModel;
    }




    /// <summary>
    /// サウンドは再生しない
    /// </summary>
    public static void GC_SoundOff()
    {
        // Only sets the flag; like the other GC flags it stays set until ResetableUtil clears it
        // at scene start.
        gcSoundOff = true;
    }



    /// <summary>
    /// フルガーベージコレクター
    /// </summary>
    public static void RunFullGC()
    {
        // Sets both gcUUA and level 2, while RunGC sets level 2 without gcUUA.
        gcUUA = true;
        gcLevel = 2;
    }

    /// <summary>
    /// ガーベージコレクター
    /// </summary>
    public static void RunGC()
    {
        gcLevel = 2;
    }


    /// <summary>
    /// 一定数までガーベージコレクター
    /// </summary>
    public static void RunRegularlyGC()
    {
        gcUUA = true;
        // The level is only raised from 0 to 1, so a pending level 2 is never lowered; after
        // RunGC, a call here leaves gcLevel at 2 and only sets gcUUA.
        if (gcLevel == 0)
        {
            gcLevel = 1;
        }
    }

    /// <summary>
    /// ライトガーベージコレクター
    /// </summary>
    public static void RunLightGC()
    {
        if (gcLevel == 0)
        {
            gcLevel = 1;
        }
    }



    public static bool gcSoundOff = false;
    public static bool gcUUA = false;
    /// <summary>
    /// 0 means nothing requested; the Run methods raise it to 1 or 2 and only the scene-start reset
    /// returns it to 0.
    /// </summary>
    public static byte gcLevel = 0;




	/// <summary>
	/// レポート出力
	/// </summary>
    public static void OutputReport(ReportType reportType, string strProblem, string userData = null)
	{
		System.DateTime date = System.DateTime.Now;

        // The name is timestamped to the second, so two reports within the same second append to
        // one file.
        string filename = "_log/report/"+GetDateString(date)+".txt";
        // The enum name, such as "Crash", becomes the title line of the block.
        string others = GetReportString(reportType.ToString(), date, strProblem, userData);
		// レポートファイル
        LocalFileUtil.AppendToFile(filename, eLOAD_PATH.COMMON, others, true);
	}

	/// <summary>
	/// レポート文字
	/// </summary>
    private static string GetReportString(string title, System.DateTime date, string strProblem, string userData = null)
	{
        string others = string.Empty;

		others += "---------------------------------------------\n";
		others += title + "\n";
		others += "hardware:" + cacheDeviceModel + "\n";
		others += "date:" + GetDateString(date) + "\n";
		others += "problem:" + strProblem + "\n";

        // The information line is left out when userData is null or empty.
        if (!string.IsNullOrEmpty(userData))
		    others += "information:" + userData + "\n";

		others += "---------------------------------------------\n";

		return others;
	}

    /// <summary>
    /// 日付文字
    /// </summary>
    private static string GetDateString(System.DateTime date)
    {
		return date.ToString("yyyyMMdd_HHmmss");
    }

	/// <summary>
	/// invalidシェーダー置換
	/// </summary>
	public static void ReplaceInvalidShader(GameObject go)
	{
        Material[] materialList = GetAllMaterial(go);
        // Null comes back only for a null object; an object without renderers gives an empty array
        // and the loop does nothing.
        if (materialList == null)
            return;

		for (int i = 0, max = materialList.Length; i < max; i++)
		{
			Material mat = materialList[i];
            ReplaceInvalidShader(mat);
		}
	}

    public static Material ReplaceInvalidShader(Material mat)
    {
        if(mat == null)
            return mat;
        string strName = mat.name;
        // A material named "Foo@" gets the shader returned by Shader.Find("Foo"); every "@" is
        // removed before the lookup.
        if (strName.Contains("@"))
        {
            Shader shader = Shader.Find(strName.Replace("@", string.Empty));
            mat.shader = shader;
        }
        return mat;
    }


    /// <summary>
    /// ゲームオブジェクトのマテリアルを取得
    /// </summary>
    public static Material[] GetAllMaterial(GameObject go)
    {
        if (go == null)
            return null;

        List<Material> matList = new List<Material>();
        // Inactive children are included, renderers are visited last to first, and null entries
        // inside sharedMaterials are kept in the result.
        Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
        for (int i = renderers.Length - 1; i >= 0; i--)
        {
            Renderer r = renderers[i];
            Material[] materials = r.sharedMaterials;
            if (materials != null)
            {
                matList.AddRange(materials);
            }
        }
        return matList.ToArray();
    }

    /// <summary>
    /// Only a GameObject is searched; any other object or a null list returns at once. Null
    /// materials are skipped, and a shader used by several materials is added once per material.
    /// </summary>
    public static void AddShaders(List<Shader> shaders, UnityEngine.Object obj)
    {
        if (shaders == null)
            return;
        GameObject go = obj as GameObject;
        if (go == null)
            return;

        Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
        for (int i = renderers.Length - 1; i >= 0; i--)
        {
            Renderer r = renderers[i];
            Material[] materials = r.sharedMaterials;
            if (materials != null)
            {
                for (int j = materials.Length - 1; j >= 0; j--)
                {
                    Material mat = materials[j];
                    if (mat != null)
                    {
                        shaders.Add(mat.shader);
                    }
                }
            }
        }
    }



    /// <summary>
    /// ゲームオブジェクトのアセットを解放
    /// </summary>
    static public void ReleaseGameObjectAsset(GameObject go, bool shallow = true)
    {
        if (go == null)
            return;

        Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
        for (int i = 0, max = renderers.Length; i < max; i++)
        {
            Renderer r = renderers[i];
            Material[] materials = r.sharedMaterials;
            if (materials != null)
            {
                int materialCnt = materials.Length;
                // Shallow mode destroys only the materials; deep mode also destroys each
                // material's textures through RemoveDependenciesMaterial and then the meshes.
                if (shallow)
                {
                    for (int j = 0; j < materialCnt; j++)
                    {
                        SystemUtil.Destroy(materials[j], true);
                        materials[j] = null;
                        r.sharedMaterials[j] = null;
                    }
                }
                else
                {
                    for (int j = 0; j < materialCnt; j++)
                    {
                        RemoveDependenciesMaterial(materials[j]);
                        materials[j] = null;
                        r.sharedMaterials[j] = null;
                    }
                }
            }
            // In deep mode the mesh of a MeshFilter or SkinnedMeshRenderer on the same object as
            // the renderer is destroyed too.
            if (!shallow)
            {
                MeshFilter mf = r.GetComponent<MeshFilter>();
                if (mf != null)
                {
                    SystemUtil.Destroy(mf.sharedMesh, true);
                }
                SkinnedMeshRenderer smr = r.GetComponent<SkinnedMeshRenderer>();
                if (smr != null)
                {
                    SystemUtil.Destroy(smr.sharedMesh, true);
                }
            }
        }
    }

    static private string[] COMMON_SHADER_TEXTURES = { "_MainTex", "_BumpMap", "_NormalMap", "_NightTex" };
    static private string[] SWAMP_SHADER_TEXTURES = { "_MainTex1", "_MainTex2" };

    static public void RemoveDependenciesMaterial(UnityEngine.Material mat)
    {
        if (mat == null)
            return;

        string[] texNames = COMMON_SHADER_TEXTURES;
        // A material that has "_MainTex1" is treated as the two-texture set and its mainTexture is
        // not destroyed separately; any other material loses mainTexture first and is then checked
        // for the four common names.
        if (mat.HasProperty(SWAMP_SHADER_TEXTURES[0]))
            texNames = SWAMP_SHADER_TEXTURES;
        else
        {
            if (mat.mainTexture != null)
                SystemUtil.Destroy(mat.mainTexture, true);
        }

        for (int i = 0, imax = texNames.Length; i < imax; ++i)
        {
            if (mat.HasProperty(texNames[i]))
            {
                UnityEngine.Texture texture = mat.GetTexture(texNames[i]);
                // A texture destroyed earlier in this method compares equal to null under Unity's
                // equality, so it is skipped rather than destroyed again.
                if (texture != null)
                {
                    SystemUtil.Destroy(texture, true);
                }
            }
        }

        // The material goes last, after its textures have been read from it.
        SystemUtil.Destroy(mat, true);
    }

    /// <summary>
    /// ゲームオブジェクトのAnimationClipを解放
    /// </summary>
    public static void DestroyAnimationClips(GameObject go)
    {
        if (go == null)
            return;

        UnityEngine.Animator[] anims = go.GetComponentsInChildren<UnityEngine.Animator>(true);
        if (anims != null)
        {
            for (int i = anims.Length - 1; i >= 0; i--)
            {
                UnityEngine.Animator anim = anims[i];
                if (anim != null)
                {
                    UnityEngine.RuntimeAnimatorController controller = anim.runtimeAnimatorController;
                    if (controller != null)
                    {
                        // A temporary override controller is built on the real one only to list
                        // its clips; every original clip is destroyed, then the temporary
                        // controller and the real one.
                        UnityEngine.AnimatorOverrideController overrideController = new UnityEngine.AnimatorOverrideController();
                        overrideController.runtimeAnimatorController = controller;
                        UnityEngine.AnimationClipPair[] pairs = overrideController.clips;
                        if (pairs != null)
                        {
                            for (int j = pairs.Length - 1; j >= 0; j--)
                            {
                                SystemUtil.Destroy(pairs[j].originalClip, true);
                            }
                        }
                        SystemUtil.Destroy(overrideController, true);
                        SystemUtil.Destroy(controller, true);
                    }
                }
            }
        }
    }

    /// <summary>メモリ上にキャッシュを置けるか.
    /// 「今のところ置けない」（ハードによってはOK）</summary>
    public static bool CanUseCacheOnMemory()
    {
        // Always false for now.
        return false;
    }

    /// <summary>
    /// キャッシュのサイズ取得（UI表記用）
    /// </summary>
    /// <param name="cacheSize"></param>
    public static void GetCacheSizeUI(out long cacheSize)
    {
		// Always reports zero.
		cacheSize = 0;
    }

    /// <summary>
    /// 時間情報付きファイル名をつくる
    /// </summary>
    public static string GetFileNameWithDateTime(string filename, string ext)
    {
        DateTime now = DateTime.Now;
        // The result is the name, an underscore, an eight-digit date, an underscore, a six-digit
        // time, a dot and ext; ext must not contain its own leading dot.
        return string.Format("{0}_{1:0000}{2:00}{3:00}_{4:00}{5:00}{6:00}.{7}",
                             filename, now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, ext);
    }

	/// <summary>
	/// ファイルに文字列を追加書き出し
	/// </summary>
	public static void LogToFile(string filepath, string log)
	{
        // After the text comes the stack trace of the calling point and a blank line, so each
        // entry shows where it was logged.
        LocalFileUtil.AppendToFile(filepath, log + "\n" + System.Environment.StackTrace + "\n\n");
	}

    /// <summary>
    /// ファイルに文字列を追加書き出し
    /// </summary>
    public static void LogToFile(string filename, eLOAD_PATH path, string log)
    {
		string filepath = ExternalUtil.CreateFullpath(filename, path, false);
        LogToFile(filepath, log);
    }

	// ファイル名指定でファイル作成実行 モードも指定する場合
	public static void CreateTextFile(string filepath, string output, FileMode mode = FileMode.OpenOrCreate)
	{
		string ext = ".txt";
        // ".txt" is always added to the path. With OpenOrCreate an existing file is written from
        // the start, and its old bytes beyond the new text are cut off.
        using (FileStream fstream = new FileStream(filepath + ext, mode, FileAccess.Write))
        {
			using (StreamWriter fwriter = new StreamWriter(fstream))
			{
				//書き込むテキスト
				fwriter.WriteLine(output);
				fwriter.Flush();
				// Flush must come first so that Position counts all the text written.
				fstream.SetLength(fstream.Position);
				fwriter.Close();
			}
		}
	}

    /// <summary>
    /// アセットも含めたDestroy関数
    /// </summary>
    public static void Destroy(UnityEngine.Object obj, bool allowDestroyingAssets = false)
    {
        NGUITools.DestroyImmediate(obj, allowDestroyingAssets);
    }

	/// <summary>
	/// アンドロイドのクリップボードに書き込み
	/// </summary>
	public static void setSystemClipBoard(string txt)
	{
		// Null is turned into an empty string before it is passed to Java.
		if (string.IsNullOrEmpty(txt))
			txt = string.Empty;

		// The Activity is looked up once and cached; if the lookup throws, the call returns
		// without copying and the next call tries the lookup again.
		if (androidActivity == null)
		{
			try
			{
				using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) 
				{
					androidActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
				}
			}
			catch (System.Exception)
			{
				return;
			}
		}

		// The text and the cached Activity go to a static SetClipBoard method on an app-specific
		// Java class.
		using (AndroidJavaClass fullClass = new AndroidJavaClass("com.lanritix.hoshinodq.SystemFullScreen"))
		{
			fullClass.CallStatic("SetClipBoard", androidActivity, txt);
		}
	}
	
	private static AndroidJavaObject androidActivity = null;

    /// <summary>
    /// 指定レイヤー以下をレイヤー変更
    /// </summary>
    /// <param name="trans"></param>
    /// <param name="layer"></param>
    public static void ChangeLayer(UnityEngine.Transform trans, int layer)
    {
        if (trans == null)
            return;

        trans.gameObject.layer = layer;

        // Recurses depth first over the whole subtree, visiting children last to first.
        for (int cnt = trans.childCount - 1; 0 <= cnt; --cnt)
        {
            ChangeLayer(trans.GetChild(cnt), layer);
        }
    }








	// ディクショナリーのコピー
	public static Dictionary<T1 ,T2> CloneDictionary<T1, T2>(Dictionary<T1, T2> src)
	{
        // A shallow copy: keys and values are the same references, and the new dictionary uses the
        // default comparer rather than the source's.
        Dictionary<T1, T2> ret = new Dictionary<T1, T2>();
        foreach (var pair in src)
        {
            ret.Add(pair.Key, pair.Value);
        }
        return ret;
	}

	// ListのClone
    public static List<T> CloneList<T>(List<T> src)
	{
        // A shallow copy; the elements are shared with the source.
        return new List<T>(src);
	}

    public static T[] CloneList<T>(T[] src)
    {
        // Array.Clone is shallow as well.
        return (T[])src.Clone();
    }


}
