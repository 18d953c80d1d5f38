/*
 * Builds a settings object by reflection: Load starts from a MyIni holding the field defaults,
 * then, for each usable line, finds the public instance field named before the first '=' and
 * converts the text after it to that field's type. A missing resource gives the defaults with a
 * logged error. An unknown name is logged and skipped, but a value that cannot be converted throws
 * out of Load, so no settings are returned.
 */
using System;
using System.Globalization;
using System.Reflection;

using UnityEngine;

using LocalizationSystem;

namespace RenriVo.AssistantSystem.J
{
    public partial class JWWW
    {
        /// <summary>
        /// The program's settings. They ship with it as the text resource "MyIni": one "name = value"
        /// line per field below (an enum by its member name); empty lines and lines starting with '#'
        /// or ';' are skipped, and a field that is not given keeps its default.
        /// </summary>
        public class MyIni
        {
            public enum MarketType
            {
                EDITOR,
                GOOGLE_GLOBAL,
                APPSTORE_GLOBAL,
                FACEBOOK_CANVAS,
                WINDOWS_STORE,
                GLOBAL,
                GOOGLE_KAKAO,
            }

            /// <summary>
            /// Where the server message is read (see ServerMessage); it names the game server.
            /// </summary>
            public string serverInfoURL = string.Empty;
            public LocalizationTable.LanguageCodeType defaultLanguageCode;
            public bool useStatistic;
            public bool useGuestId;
            public string guestId = string.Empty;

            public bool downloadAssets;
            public string assetRVDUrl = string.Empty;
            public bool clearDownloadCache;
            public string replayUrl = string.Empty;

            public bool displayLogs;
            public bool lowSpec;

            public string bundleId = string.Empty;
            public string bundleVersion = string.Empty;
            public MarketType marketType = MarketType.EDITOR;

            public int cacheSizeForAndroid = 320;
            public int cacheSizeForApple = 220;
            public int cacheSizeForWeb = 500;
            public int cacheSizeForWSA;

            public static MyIni Load()
            {
                MyIni ini = new MyIni();
                TextAsset asset = Resources.Load("MyIni", typeof(TextAsset)) as TextAsset;
                if (asset == null)
                {
                    Debug.LogError("JWWW: the settings resource MyIni is missing; defaults are used.");
                    return ini;
                }

                foreach (string rawLine in asset.text.Split('\n'))
                {
                    // Trim also strips the '\r' that splitting on '\n' leaves at the end of CRLF
                    // lines, so files with Windows line endings read the same.
                    string line = rawLine.Trim();
                    int equals = line.IndexOf('=');
                    if (line.Length == 0 || line[0] == '#' || line[0] == ';' || equals < 0)
                    {
                        continue;
                    }

                    // Only the first '=' splits the line, so a value such as a URL with a query
                    // may itself contain '='. The name must match the field exactly, case
                    // included.
                    string name = line.Substring(0, equals).Trim();
                    string value = line.Substring(equals + 1).Trim();
                    FieldInfo field = typeof(MyIni).GetField(name, BindingFlags.Public | BindingFlags.Instance);
                    if (field == null)
                    {
                        Debug.LogError("JWWW: MyIni has no setting " + name);
                        continue;
                    }

                    if (field.FieldType.IsEnum)
                    {
                        // Enum.Parse matches member names case-sensitively and also accepts a
                        // number; for example, marketType = GLOBAL sets MarketType.GLOBAL.
                        field.SetValue(ini, Enum.Parse(field.FieldType, value));
                    }
                    else
                    {
                        // This handles string, int and bool fields, for example cacheSizeForWeb =
                        // 600 or lowSpec = true. A later line for the same field overwrites an
                        // earlier one.
                        field.SetValue(ini, Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
                    }
                }
                return ini;
            }
        }
    }
}
