using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Player.Replay
{
    /// <summary>
    /// Readable form of a path for replay debug output: each point's own text, joined by ';'.
    /// </summary>
    public static class Vector3ListExtension
    {
        public static string ToListString(this List<Vector3> list)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                    sb.Append(';');
                sb.Append(list[i].ToString());
            }
            return sb.ToString();
        }
    }
}
