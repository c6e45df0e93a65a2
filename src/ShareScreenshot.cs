/*
 * Subclasses OnClickHandler with an OnClick override that has an empty body.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class ShareScreenshot : OnClickHandler
{
	protected override void OnClick()
	{

	}
}
