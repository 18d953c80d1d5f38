/*
 * Converts positions to and from short invariant-culture text for replay metadata. A single
 * position becomes "x,z": both values are rounded to one decimal, z is negated and y is dropped. A
 * path joins these with ';'. Reading back sets y to 0 and negates z again, and text that does not
 * split into two parseable parts yields zeros instead of an exception.
 */
namespace Player.Replay
{
    using System.Collections.Generic;
    using System.Text;
    using UnityEngine;
    using System;

    /// <summary>
    /// 기존 리플레이 명령은 JSON 데이터가 파일 용량의 90%를 차지하는 문제가 있어서,
    /// 위치 정보(Vector3)를 별도의 serializer를 구현해 용량을 줄인다.
    /// </summary>
    public class ReplayCommandSerializer
    {
        const int printingASCIIChar = 37;
        const char delimiterVector = '!'; // x,y
        const char delimiterList = '#';
        const char charBackSlash = '\\';
        const char substituteCharForBackSlash = '$'; //must not collide with delimiters  -> & cannot be used!!!
        static readonly float tileSizeX;
        static readonly float tileSizeY;
        static readonly float offsetX;
        static readonly float offsetY;

        /// <summary>
        /// Runs on first use of any member of this class and reads the quarter map path finder
        /// through Main.instance, so that object must exist before any position is serialized.
        /// </summary>
        static ReplayCommandSerializer()
        {
            tileSizeX = RenriVo.Controller.Main.instance.quarterMapSubController.pathFinder.tileSizeX;
            tileSizeY = RenriVo.Controller.Main.instance.quarterMapSubController.pathFinder.tileSizeY;
            offsetX = RenriVo.Controller.Main.instance.quarterMapSubController.pathFinder.offsetX;
            offsetY = RenriVo.Controller.Main.instance.quarterMapSubController.pathFinder.offsetY;
        }

        private static char Encode(int value)
        {
            if (value == charBackSlash)
                return substituteCharForBackSlash;
            else
                return Convert.ToChar(value + printingASCIIChar);
        }
        private static int Decode(char value)
        {
            if (value == substituteCharForBackSlash)
                return Convert.ToInt32(charBackSlash);
            else
                return Convert.ToInt32(value - printingASCIIChar);
        }

        private static RenriVo.AssistantSystem.J.IntVector2 WorldPosToTilePos(Vector3 vec)
        {
            var res = new RenriVo.AssistantSystem.J.IntVector2();
            res.x = (int)((vec.x - offsetX) / tileSizeX);
            res.y = (int)((-vec.z - offsetY) / tileSizeY);
            return res;
        }
        private static Vector3 TilePostToWorldPos(RenriVo.AssistantSystem.J.IntVector2 tilePos)
        {
            var res = new Vector3();
            res.x = tilePos.x * tileSizeX + offsetX;
            res.y = 0;
            res.z = -(tilePos.y * tileSizeY + offsetY);
            return res;
        }

        /// <summary>
        /// Example: x = 1.26 and z = -3.04 round to 1.3 and -3, and negating z writes "1.3,3".
        /// </summary>
        public static string SerializeVector3(Vector3 vec)
        {
            string data = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", Math.Round(vec.x, 1), -Math.Round(vec.z, 1));
            return data;
        }
        public static Vector3 DeserializeVector3(string vecString)
        {
            var vec3 = new Vector3();
            // Empty parts are dropped, so ",5" leaves one part and the whole vector stays zero.
            var split = vecString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries); //split x,z
            if (split.Length == 2)
            {
                // A part that fails to parse leaves its coordinate at 0, because TryParse sets the
                // out value to 0 on failure.
                float.TryParse(split[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out vec3.x);
                float.TryParse(split[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out vec3.z);
                vec3.y = 0;
                // Example: "1.3,3" reads as x = 1.3 and z = 3, and z is then negated to -3.
                vec3.z = -vec3.z;
            }
            return vec3;
        }

        /// <summary>
        /// A null list and an empty list both give an empty string.
        /// </summary>
        public static string SerializeVector3List(List<Vector3> vecList)
        {
            if (vecList == null)
                return string.Empty;

            StringBuilder sb = new StringBuilder();

            var count = vecList.Count;
            for (int i = 0; i < count; i++)
            {
                sb.Append(SerializeVector3(vecList[i]));
                if (i != count - 1)
                    sb.Append(';');
            }

            return sb.ToString();
        }
        public static List<Vector3> DeserializeVector3List(string vecString)
        {
            var resList = new List<Vector3>();

            // Empty entries are removed, so an empty string reads as an empty list and stray ';'
            // characters are ignored.
            var list = vecString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in list)
            {
                Vector3 vec = ReplayCommandSerializer.DeserializeVector3(item);
                resList.Add(vec);
            }

            return resList;
        }
    }
}
