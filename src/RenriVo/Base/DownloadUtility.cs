/*
 * Downloads a profile image on a coroutine hosted by Main.instance and, when a usable texture
 * arrives, shows it on the given UITexture. A static counter shared by every download calls
 * Resources.UnloadUnusedAssets after every 30th texture received, whether or not that texture was
 * shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RenriVo.Controller;

namespace RenriVo.Base
{
	public class DownloadUtility
	{
		private const int _textureAssetUnloadCount = 30; // 몇 번의 다운로드마다 unload할지?
		/// <summary>
		/// Counts only downloads that produced a texture, so with 30 as the divisor the 30th, 60th
		/// and 90th such textures each trigger an unload, and failed downloads never advance it.
		/// </summary>
		private static int downloadtextureCount = 0;

		public static void DownloadProfileImageToUITexture(UITexture texture, string profileImageUrl)
		{
			Main.instance.StartCoroutine(DownloadProfileImageCoroutine(texture, profileImageUrl));
		}

		private static IEnumerator DownloadProfileImageCoroutine(UITexture uiTexture, string profileImageUrl)
		{
			// A null or empty URL ends the coroutine before any request is made.
			if (string.IsNullOrEmpty(profileImageUrl))
				yield break;

			using (WWW download = new WWW(profileImageUrl))
			{
				yield return download;

				if (download.error != null)
				{
					// 텍스쳐를 얻어 오는 중에 에러가 발생했다. 특별히 해 주는 일 없이 아무것도 반환하지 않는다.
				}
				else if (download.texture != null)
				{
					// The texture is applied only if both width and height differ from 8 and the
					// target still exists. For example, 64x64 is shown, while 8x64 or 64x8 is
					// skipped.
					if (download.texture.width != 8 && download.texture.height != 8 && uiTexture != null)
					{
						uiTexture.gameObject.SetActive(true);
						uiTexture.mainTexture = null;
						uiTexture.mainTexture = download.texture;
					}

					++downloadtextureCount;
					if ((downloadtextureCount % _textureAssetUnloadCount) == 0)
						Resources.UnloadUnusedAssets();
				}
			}
		}
	}
}
