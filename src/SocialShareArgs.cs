/*
 * Carries the content of a social share; the constructor sets every text field to an empty string
 * and leaves pictureSrc null.
 */
using UnityEngine;

public class SocialShareArgs
{
	public string linkUrl;
	public string title;
	public string message;
	public string caption;
	public string description;
	public string pictureUrl;
	public byte[] pictureSrc;

	public SocialShareArgs()
	{
		linkUrl = string.Empty;
		title = string.Empty;
		message = string.Empty;
		caption = string.Empty;
		description = string.Empty;
		pictureUrl = string.Empty;
		pictureSrc = null;
	}
}
