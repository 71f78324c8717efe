/// <summary>
/// Mutable pair of integer x and y values set by the constructor.
/// </summary>
public class IntVector2
{
	public int x;
	public int y;

	public IntVector2(int X, int Y)
	{
		x = X;
		y = Y;
	}
}
