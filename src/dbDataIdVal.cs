/// <summary>
/// 汎用 ID - Int 値.
/// </summary>
public class entityIdVal : ObjectBase
{
	public string	id;
	public int		val;

	public entityIdVal()
	{
		this.id		= null;
		this.val	= 0;
	}

	public entityIdVal(string id, int val)
	{
		this.id		= id;
		this.val	= val;
	}
}

/// <summary>
/// 汎用 ID - float 値.
/// </summary>
public class entityIdFloat : ObjectBase
{
	public string	id;
	public float	val;

	public entityIdFloat()
	{
		this.id		= null;
		this.val	= 0;
	}

	public entityIdFloat(string id, float val)
	{
		this.id		= id;
		this.val	= val;
	}
}
