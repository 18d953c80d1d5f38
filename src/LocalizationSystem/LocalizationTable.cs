/*
 * Loads the strings of one language into an array indexed by LocalizationType value and answers
 * lookups from it. Init takes the language code from the saved "LanguageCode" preference, or
 * derives one from the device language and country, then loads the text asset named
 * "Table/LocalizationTable_" plus that code. The single instance is fetched lazily from
 * TableManager. Destroy releases the asset and clears the cached instance. Until Init has filled
 * the array, GetString(LocalizationType) throws and the string overload returns an empty string.
 */
using UnityEngine;
using RenriVo.Base;
using RenriVo.Manager;
using RenriVo.Controller;

namespace LocalizationSystem
{

    public class LocalizationTable : Table
    {
        [Beebyte.Obfuscator.Skip]
        public enum LanguageCodeType
        {
            KOR,
            ENG,
            POR,
            GER,
            SPA,
            JPN,
            SCH,
            TCH,
            MAY,
            IND,
            THA,
            TUR,
            RUS,
            ITA,
            FRE,
            POL,
            SWE,
            VIE,
        };
        
        /// <summary>
        /// Null until instance is first read, and null again after Destroy.
        /// </summary>
        private static LocalizationTable _instance = null;

        /// <summary>
        /// Init replaces this with the parsed language code, and Destroy uses it to rebuild the
        /// resource path.
        /// </summary>
        public LanguageCodeType languageCode = LanguageCodeType.KOR;
        /// <summary>
        /// Entry k holds the text for LocalizationType value k, taken from table row k + 1.
        /// </summary>
        string[] _localizatedStrings;
        public static LocalizationTable instance
        {
            get
            {
                if ( _instance == null )
                {
                    _instance = TableManager.instance.GetTable<LocalizationTable>();
                }
                return _instance;
            }
        }
        
        public override bool Init()
        {
            //Parser 초기화
            EnumParser<LocalizationType>.Init();
            
            // An empty saved value means no language was chosen yet, so the device-derived code is
            // saved for later runs.
            string languageCodeString = PlayerPrefs.GetString("LanguageCode", string.Empty);
            
            if (string.IsNullOrEmpty(languageCodeString))
            {
                languageCodeString = GetSystemLanguageCode();
                PlayerPrefs.SetString("LanguageCode", languageCodeString);
            }
            
            try
            {
                // Enum.Parse is case sensitive here, so a stored "eng" fails and reaches the
                // catch, the same as a code that is not in the enum.
                languageCode = (LanguageCodeType)System.Enum.Parse(typeof(LanguageCodeType), languageCodeString);
            }
            catch
            {
                // The device code replaces the stored one. If it also fails to parse, that second
                // exception is not caught and leaves Init.
                languageCodeString = GetSystemLanguageCode();
                languageCode = (LanguageCodeType)System.Enum.Parse(typeof(LanguageCodeType), languageCodeString);
                //SIO 업데이트로 언어코드가 변경된 경우 기본 언어로 바꿔준다.
                PlayerPrefs.SetString("LanguageCode", languageCodeString);
            }
            
            TextAsset textAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/LocalizationTable_" + languageCodeString);
            
            if (textAsset == null)
            {
                // No array is built in this case, so it stays null on a first call.
                return false;
            }
            
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(textAsset.text);
            // Index of the column keyed by the language code; every row below is read from it.
            int languageIndex = table.GetKeyIndex(languageCodeString, true);
            
            // Fixed capacity; slots past the table's rows stay null, and GetString returns null
            // for them.
            _localizatedStrings = new string[5576];
            
            // Row 0 is skipped, so row i lands in slot i - 1. With 3 rows, only slots 0 and 1 are
            // filled.
            for (int i = 1; i < table.rowCount; ++i)
            {
                _localizatedStrings[i - 1] = table.GetValue(i, languageIndex);
            }
            
            return true;
        }

        /// <summary>
        /// Maps Application.systemLanguage to an enum name. Plain Chinese becomes SCH unless the
        /// country code is HK or TW, which gives TCH. Languages without a case give MAY when the
        /// country is MY, and otherwise the configured default code.
        /// </summary>
        string GetSystemLanguageCode()
        {
            string languageCode;

            //모든 지원 언어는 Simplified Chinese나 Traditional Chinese가 아닌 한 언어 코드로 셋팅한다.
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Korean:
                    languageCode = LanguageCodeType.KOR.ToString();
                    break;
                case SystemLanguage.English:
                    languageCode = LanguageCodeType.ENG.ToString();
                    break;
                case SystemLanguage.Portuguese:
                    languageCode = LanguageCodeType.POR.ToString();
                    break;
                case SystemLanguage.German:
                    languageCode = LanguageCodeType.GER.ToString();
                    break;
                case SystemLanguage.Spanish:
                    languageCode = LanguageCodeType.SPA.ToString();
                    break;
                case SystemLanguage.Japanese:
                    languageCode = LanguageCodeType.JPN.ToString();
                    break;

                case SystemLanguage.Chinese:
                {
                    languageCode = LanguageCodeType.SCH.ToString();

                    string contryCode = UnityPluginManager.instance.GetCountryCode();

                    //간체 중국어 기본 나라에서 해당 국가 코드라면 번체로 설정한다
                    if (contryCode == "HK" || contryCode == "TW")
                    {
                        languageCode = LanguageCodeType.TCH.ToString();
                    }
                }
                break;
                case SystemLanguage.ChineseSimplified:
                    languageCode = LanguageCodeType.SCH.ToString();
                    break;
                case SystemLanguage.ChineseTraditional:
                    languageCode = LanguageCodeType.TCH.ToString();
                    break;
                case SystemLanguage.Indonesian:
                    languageCode = LanguageCodeType.IND.ToString();
                    break;
                case SystemLanguage.Thai:
                    languageCode = LanguageCodeType.THA.ToString();
                    break;
                case SystemLanguage.Turkish:
                    languageCode = LanguageCodeType.TUR.ToString();
                    break;
                case SystemLanguage.Russian:
                    languageCode = LanguageCodeType.RUS.ToString();
                    break;
                case SystemLanguage.Italian:
                    languageCode = LanguageCodeType.ITA.ToString();
                    break;
                case SystemLanguage.French:
                    languageCode = LanguageCodeType.FRE.ToString();
                    break;
                case SystemLanguage.Polish:
                    languageCode = LanguageCodeType.POL.ToString();
                    break;
                case SystemLanguage.Vietnamese:
                    languageCode = LanguageCodeType.VIE.ToString();
                    break;
                case SystemLanguage.Swedish:
                    languageCode = LanguageCodeType.SWE.ToString();
                    break;
                default:
                    {
                        string countryCode = UnityPluginManager.instance.GetCountryCode();
                        if (countryCode == "MY")
                        {
                            languageCode = LanguageCodeType.MAY.ToString();
                        }
                        else
                        {
                            // The configured default is converted with ToString and must still
                            // match an enum name for Init to parse it.
                            languageCode = RenriVo.AssistantSystem.J.JWWW.instance.myIni.defaultLanguageCode.ToString();
                        }
                    }
                    break;
            }

            return languageCode;
        }

        public override void Destroy()
        {
            if (ResourceManager.instance != null)
            {
                // Rebuilds the path Init loaded, as long as the stored code was the enum name.
                ResourceManager.instance.RemoveResource<TextAsset>("Table/LocalizationTable_" + languageCode.ToString());
            }

            // The next read of instance fetches the table from TableManager again.
            _instance = null;
        }

        /// <summary>
        /// Returns an empty string for a null or empty id and on any failure, whether the id names
        /// no LocalizationType or the lookup itself throws.
        /// </summary>
        public string GetString(string localizationId)
        {
            if (string.IsNullOrEmpty(localizationId) == true)
            {
                return string.Empty; ;
            }

            try
            {
                LocalizationType localizationType = EnumParser<LocalizationType>.Parse(localizationId);
                return GetString(localizationType);
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// There is no range check: a value at or past the array length throws, and a slot past the
        /// table's rows returns null.
        /// </summary>
        public string GetString(LocalizationType localizationType)
        {
            return _localizatedStrings[(int)localizationType];
        }
    }


}
