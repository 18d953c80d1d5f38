/*
 * Integer 2D vector with value equality, hashing, formatting and addition, plus a helper that
 * rounds a Vector2 to one.
 */
using UnityEngine;

namespace RenriVo.AssistantSystem.J;

public struct IntVector2 {
	public int x, y;
	public IntVector2(int p_x, int p_y) {
		x = p_x;
		y = p_y;
	}

	public override bool Equals(object obj) {
		if(obj is IntVector2) {
			return Equals((IntVector2) obj);
		} else {
			return false;
		}
	}

	public bool Equals(IntVector2 p_v2) {
		return x == p_v2.x && y == p_v2.y ? true : false;
	}

	public override int GetHashCode() {
		// For example, (1, 2) hashes to 10 + 22 = 32.
		return x * 10 + y * 11;
	}
	
	public override string ToString() {
		return string.Format("({0}, {1})", x, y);
	}

	// Operators
	public static IntVector2 operator+(IntVector2 a, IntVector2 b)
	{
		return new IntVector2(a.x + b.x, a.y + b.y);
	}		
}

public static class JVector {
	public static IntVector2 ToIntVector2(Vector2 p_vector2) {
		// Mathf.RoundToInt rounds .5 cases to the even integer, so (2.5, 3.5) becomes (2, 4).
		return new IntVector2(Mathf.RoundToInt(p_vector2.x), Mathf.RoundToInt(p_vector2.y));
	}
}
