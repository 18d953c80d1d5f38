using System.Collections.Generic;

namespace Player.Component.Utilities {
	/// <summary>
	/// Cell offsets around a centre cell, nearest first: entry 0 is (0, 0), and the first
	/// N entries cover about a disc of area N, so a search of radius r walks r * r * pi entries.
	/// Offsets reach HALF_SIZE cells in each direction, the side of the tracking grid.
	/// </summary>
	public static class DeltaCache {
		const int HALF_SIZE = 44;

		public static readonly int[] CacheX;
		public static readonly int[] CacheY;

		static DeltaCache() {
			var offsets = new List<int[]>((2 * HALF_SIZE + 1) * (2 * HALF_SIZE + 1));
			for (int y = -HALF_SIZE; y <= HALF_SIZE; y++) {
				for (int x = -HALF_SIZE; x <= HALF_SIZE; x++) {
					offsets.Add(new int[] { x, y });
				}
			}

			// Ties in distance are ordered by row, then column, so the order is the same on every
			// device and replays see the same cells.
			offsets.Sort((a, b) => {
				int da = a[0] * a[0] + a[1] * a[1];
				int db = b[0] * b[0] + b[1] * b[1];
				if (da != db) return da.CompareTo(db);
				if (a[1] != b[1]) return a[1].CompareTo(b[1]);
				return a[0].CompareTo(b[0]);
			});

			CacheX = new int[offsets.Count];
			CacheY = new int[offsets.Count];
			for (int i = 0; i < offsets.Count; i++) {
				CacheX[i] = offsets[i][0];
				CacheY[i] = offsets[i][1];
			}
		}
	}
}
