/// <summary>
/// Base for loadable scene units: every virtual does nothing, and IsLoaded returns true.
/// </summary>
public class SubUnit : ObjectBase
{
	// コンストラクタ
	public SubUnit()
	{
	}

	public virtual void Clear()
	{
	}

	public virtual void Load()
	{
	}

	public virtual bool IsLoaded()
	{
		return true;
	}

	public virtual void Unload()
	{
	}
}
