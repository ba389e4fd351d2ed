/*
 * Sizes this RectTransform so its content covers the parent rect without shrinking. Start reads
 * the content size from the Image sprite, the RawImage texture or the ContentWidth/ContentHeight
 * fields, chosen by Type. It passes that size and the parent's size to CoverSize and applies the
 * rounded result only on axes that differ.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BgUniformFill : MonoBehaviour
{
	private void Start()
	{
		RectTransform rectTransform = base.transform.parent as RectTransform;
		RectTransform rectTransform2 = base.transform as RectTransform;
		Vector2 vector;
		if (this.Type == BgUniformFill.SizeType.image)
		{
			vector = base.GetComponent<Image>().sprite.textureRect.size;
		}
		else if (this.Type == BgUniformFill.SizeType.rawImage)
		{
			RawImage component = base.GetComponent<RawImage>();
			vector = new Vector2((float)component.texture.width, (float)component.texture.height);
		}
		else
		{
			vector = new Vector2((float)this.ContentWidth, (float)this.ContentHeight);
		}
		float num;
		float num2;
		// All sizes are cut to whole numbers before scaling, so a parent 100.7 wide counts as 100.
		this.CoverSize((float)((int)vector.x), (float)((int)vector.y), (float)((int)rectTransform.rect.width), (float)((int)rectTransform.rect.height), out num, out num2);
		if (rectTransform2.rect.width != num)
		{
			rectTransform2.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Round(num));
		}
		if (rectTransform2.rect.height != num2)
		{
			rectTransform2.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Round(num2));
		}
	}

	/// <summary>
	/// Content at least as large as the area on both axes comes back unchanged. Otherwise the axis
	/// with the smaller content-to-area ratio is set to the area, and the other axis is divided by
	/// the same ratio and rounded up. For example, content 100x200 in a 200x200 area gives ratios
	/// 0.5 and 1, so the result is width 200 and height ceil(200/0.5)=400.
	/// </summary>
	public void CoverSize(float contentWidth, float contentHeight, float areaWidth, float areaHeight, out float width, out float height)
	{
		if (contentWidth < areaWidth || contentHeight < areaHeight)
		{
			if (contentWidth / areaWidth < contentHeight / areaHeight)
			{
				width = areaWidth;
				height = (float)Mathf.CeilToInt(contentHeight / (contentWidth / areaWidth));
			}
			else
			{
				height = areaHeight;
				width = (float)Mathf.CeilToInt(contentWidth / (contentHeight / areaHeight));
			}
		}
		else
		{
			height = contentHeight;
			width = contentWidth;
		}
	}

	public BgUniformFill.SizeType Type = BgUniformFill.SizeType.image;

	public int ContentWidth;

	public int ContentHeight;

	public enum SizeType
	{
		/// <summary>
		/// none takes the size from ContentWidth and ContentHeight instead of a component.
		/// </summary>
		none,
		image,
		rawImage
	}
}
