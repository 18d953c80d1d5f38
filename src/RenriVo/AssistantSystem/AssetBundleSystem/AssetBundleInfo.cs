/*
 * Describes one asset bundle by name, url, CRC, byte size and a local-loading flag. CopyTo copies
 * every field into another instance, and Deserialize fills them from a parsed JSON dictionary by
 * key. AssetBundleDownloadManager rewrites url in place with a full path.
 */
using System;
using System.Collections.Generic;

namespace RenriVo.AssistantSystem.AssetBundleSystem
{
    [Serializable]
    public class AssetBundleInfo
    {
        public string name;
        public string url;
        public uint crc;
        public long size;
        public bool loadingInLocal;

        public void CopyTo(AssetBundleInfo other)
        {
            other.name = name;
            other.url = url;
            other.crc = crc;
            other.size = size;
            other.loadingInLocal = loadingInLocal;
        }

        public void Deserialize(Dictionary<string, object> dic)
        {
            name = dic.GetString("name");
            url = dic.GetString("url");
            crc = dic.GetUint("crc");
            size = dic.GetLong("size");
            loadingInLocal = dic.GetBool("loadingInLocal");
        }
    }
}
