/*
 * Integer 2D point whose vector constructors truncate toward zero, so (1.7, -1.7) becomes (1, -1)
 * and a Vector3's z is dropped.
 */
namespace Earth.Primitive
{
	public struct Point
	{
		public int x;
		public int y;
		public Point( int x, int y )
		{
			this.x = x;
			this.y = y;
		}

		public Point( UnityEngine.Vector2 pos )
		{
			x = (int)pos.x;
			y = (int)pos.y;
		}

		public Point( UnityEngine.Vector3 pos )
		{
			x = (int)pos.x;
			y = (int)pos.y;
		}
	}
}
