/*
 * Downloads an image from a URL and puts it on a UITexture without blocking, by running the
 * request as a coroutine on Main.instance.
 */
using UnityEngine;

using System.Collections;

public class DownloadUtility
{
    public static void DownloadProfileImageToUITexture(UITexture texture, string profileImageUrl)
    {
        Main.instance.StartCoroutine(DownloadProfileImageCoroutine(texture, profileImageUrl));
    }

    private static IEnumerator DownloadProfileImageCoroutine(UITexture uiTexture, string profileImageUrl)
    {
        WWW download = new WWW(profileImageUrl);
        yield return download;

        // On error nothing is assigned, so the target keeps its current texture.
        if (download.error != null)
        {
        }
        else
        {
            if (download.texture != null)
            {
                // The texture is assigned only when neither side is 8 pixels and the target is not
                // null. The download is disposed only when a texture came back.
                if ((download.texture.width != 8) && (download.texture.height != 8) && (uiTexture != null))
                {
                    uiTexture.mainTexture = download.texture;
                }

                download.Dispose();
                download = null;
            }
        }
    }
}
