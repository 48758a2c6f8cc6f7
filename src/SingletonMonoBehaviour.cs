/*
 * Gives each component type T one shared instance: the first one to wake registers itself, and
 * otherwise the instance property finds one in the scene or creates a named GameObject holding a
 * new T. Each closed generic type has its own static fields.
 */
using UnityEngine;
using System.Reflection;


/// <summary>
/// シングルトン基底クラス
/// </summary>
public class SingletonMonoBehaviour<T> : ExMonoBehaviour 
	where T : MonoBehaviour
{
	/// <summary>実態</summary>
	private static T _instance;

	// ロック用オブジェクト
	private static System.Object _lock = new System.Object();

	/// <summary>
	/// アプリケーションケ終了済みフラグ
	/// </summary>
	private static bool forceDestroy = false;


    protected virtual void Awake()
    {
        if (SingletonMonoBehaviour<T>._instance == null)
        {
            SingletonMonoBehaviour<T>._instance = this.gameObject.GetComponent<T>();
        }
    }

    public static T instance
    {
        get
        {
			// When nothing is registered, the scene is searched; if more than one T exists, the
			// one found is returned, and if none exists a GameObject named "(singleton) " plus the
			// type name is created.
			lock(_lock){
				if (SingletonMonoBehaviour<T>._instance == null)
				{
					//FindObjectOfType 子コンポーネント含め、シーン上にある指定のコンポーネントを取得  
					// タイプ名取得
					SingletonMonoBehaviour<T>._instance = (T)FindObjectOfType(typeof(T));

					//調べたコンポーネント数が1つ以上（＝すでに生成されている）
					if (FindObjectsOfType(typeof(T)).Length > 1)
					{
						return SingletonMonoBehaviour<T>._instance;
					}

					//生成されていない場合
					if (SingletonMonoBehaviour<T>._instance == null)
					{

						//GameObjectとして新規作成
						GameObject _singleton = new GameObject();
						//ＧＯコンポーネントの追加
						SingletonMonoBehaviour<T>._instance = _singleton.AddComponent<T>();
						//ＧＯの名前の設定
						_singleton.name = "(singleton) " + typeof(T).ToString();
					}
				}
				return SingletonMonoBehaviour<T>._instance;
			}
        }
    }

    /// <summary>
    /// 削除された時の処理
    /// </summary>
    public virtual void OnDestroy()
    {
        if (forceDestroy)
        {
            // インスタンス保持から開放
            forceDestroy = false;
        }
        // Cleared whenever any component of this type is destroyed, so the next access searches or
        // creates again.
        SingletonMonoBehaviour<T>._instance = null;
    }

	/// <summary>強制破棄</summary>
	[Obfuscation(Exclude = true)]
	public void ForceDestroy()
	{
		// Destroying the instance's GameObject triggers OnDestroy, which resets this flag and the
		// stored instance.
		forceDestroy = true;
		if (_instance != null)
		{
			Destroy(_instance.gameObject);
		}
	}

    /// <summary>
    /// 生成済み判定
    /// </summary>
    /// <returns></returns>
    public static bool IsInstance()
    {
        if (SingletonMonoBehaviour<T>._instance != null)
        {
            return true;
        }
        return false;
    }
};
