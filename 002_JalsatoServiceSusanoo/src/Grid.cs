/*
 * Maps a world position to integer grid cells by rounding x and y up, so (2.3, -1.7) becomes (3,
 * -1).
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo
{
public struct Grid
{
	public int x;
	public int y;
	
	static public Grid ToGrid(Vector3 position)
	{
		return new Grid(){
			x = Mathf.CeilToInt(position.x),
			y = Mathf.CeilToInt(position.y)
		};
	}
	public override string ToString()
	{
		return "("+x+","+y+")";
	}
}
}
