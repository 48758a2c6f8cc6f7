using UnityEngine;

/// <summary>
/// EarthUI用シングルトン基底クラス
/// </summary>
/// <remarks>
/// The instance is made on first use: an object of T already in the scene is taken, else a
/// GameObject carrying T is created. isInstance tells whether one exists without making it.
/// </remarks>
public class EarthUISingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	/// <summary>実態</summary>
	private static T m_instance = null;

	/// <summary>
	/// インスタンスの取得（無ければ生成する）
	/// </summary>
	public static T instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = (T)FindObjectOfType(typeof(T));
				if (m_instance == null)
				{
					GameObject singletonObject = new GameObject("(singleton) " + typeof(T).ToString());
					m_instance = singletonObject.AddComponent<T>();
				}
			}
			return m_instance;
		}
	}

	/// <summary>
	/// インスタンスが存在しているか
	/// </summary>
	public static bool isInstance
	{
		get
		{
			return m_instance != null;
		}
	}

	protected virtual void Awake()
	{
		if (m_instance == null)
		{
			m_instance = GetComponent<T>();
		}
	}

	protected virtual void OnDestroy()
	{
		if (m_instance == this)
		{
			m_instance = null;
		}
	}
}
