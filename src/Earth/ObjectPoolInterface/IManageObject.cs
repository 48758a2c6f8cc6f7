/*
 * Lets callers ask whether a managed object loaded or failed.
 */
namespace Earth.ObjectPoolInterface
{
    /// <summary>
    /// 通常のロードとObjectPoolを区別するためのインターフェース
    /// </summary>
	public interface IManageObject
	{		
		bool IsLoadedManageObject();
		
		bool IsErrorManageObject();
	}
}
