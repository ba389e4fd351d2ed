/*
 * Lays out a number or short digit string as a row of sprites, one child SpriteRenderer per
 * character, each sprite chosen by index from the sprites array. Awake uses the first child
 * renderer as a template and records its local position as the pivot and half its sprite width.
 * SetIntData turns an int into text and SetStringData maps each character to a sprite index.
 * SetData then assigns the sprites, clones more renderers as needed, hides leftovers, totals the
 * row width and places the row relative to the pivot. Awake must run before SetData, because the
 * renderer list is built there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace component
{
	public class SpriteSheet : MonoBehaviour
	{
		/// <summary>
		/// Sprite index used for a character equal to Sign.Positive(); digit characters use indices
		/// 0 to 9 directly.
		/// </summary>
		public int PositiveSymbolIndex = 10;

		public int NegativeSymbolIndex = 11;

		/// <summary>
		/// Renderers in display order: element 0 is the template and the rest are clones. The
		/// hiding loops stop at the first inactive one, so active renderers are expected to form a
		/// leading run.
		/// </summary>
		private List<SpriteRenderer> spriteRenderers;

		private Vector3 m_pivot;

		public float gap;

		public Sprite[] sprites;

		private float m_width;

		private int m_iUseCount;

		private float m_halfWidth;

		public void SetSprites(Sprite[] ss)
		{
			if (ss != null)
			{
				sprites = ss;
			}
		}

		public void SetSpritesByPath(string s)
		{
			sprites = ResourceUtils.getSpriteFromFreePath(s);
		}

		private void Awake()
		{
			spriteRenderers = new List<SpriteRenderer>();
			// Needs a child SpriteRenderer that has a sprite, since the next two lines read its
			// transform and sprite bounds.
			spriteRenderers.Add(GetComponentInChildren<SpriteRenderer>());
			m_pivot = spriteRenderers[0].transform.localPosition;
			m_halfWidth = spriteRenderers[0].sprite.bounds.size.x / 2f;
		}

		public void SetData(int[] vs, AlignType sat = AlignType.LEFT)
		{
			int i;
			m_width = 0f;
			for (i = 0; i < vs.Length; i++)
			{
				SpriteRenderer spriteRenderer;
				if (spriteRenderers.Count <= i)
				{
					spriteRenderer = UnityEngine.Object.Instantiate(spriteRenderers[0]);
					spriteRenderer.transform.SetParent(base.transform, false);
					spriteRenderers.Add(spriteRenderer);
				}
				else
				{
					spriteRenderer = spriteRenderers[i];
				}
				if (!spriteRenderer.gameObject.activeSelf)
				{
					spriteRenderer.gameObject.SetActive(true);
				}
				int index = vs[i];
				spriteRenderer.sprite = sprites[index];
				m_width += spriteRenderer.sprite.bounds.size.x;
			}
			// Starts at the first unused renderer and hides leftovers until it reaches one that is
			// already inactive.
			for (; i < spriteRenderers.Count; i++)
			{
				SpriteRenderer spriteRenderer2 = spriteRenderers[i];
				if (!spriteRenderer2.gameObject.activeSelf)
				{
					break;
				}
				spriteRenderer2.gameObject.SetActive(false);
			}
			// Example: three sprites 0.5 wide with gap 0.1 give 1.5 + 2 × 0.1 = 1.7.
			m_width += (vs.Length - 1) * gap;
			m_iUseCount = vs.Length;
			switch (sat)
			{
			case AlignType.LEFT:
				SetAlignLeft();
				break;
			case AlignType.CENTER:
				SetAlignCenter();
				break;
			default:
				SetAlignRight();
				break;
			}
		}

		public void SetStringData(string s, AlignType sat = AlignType.LEFT)
		{
			int i = 0;
			int[] array = new int[s.Length];
			for (; i < s.Length; i++)
			{
				string text = s.Substring(i, 1);
				int result;
				// Digits map to their own value. A character matching neither sign keeps the array
				// default 0 and shows sprites[0].
				if (int.TryParse(text, out result))
				{
					array[i] = result;
				}
				else if (text == Sign.Positive())
				{
					array[i] = PositiveSymbolIndex;
				}
				else if (text == Sign.Negative())
				{
					array[i] = NegativeSymbolIndex;
				}
			}
			SetData(array, sat);
		}

		public void SetIntData(int i, AlignType sat = AlignType.LEFT, bool useSymbol = false)
		{
			string text = i.ToString();
			// With useSymbol, positive values gain the Sign.Positive() prefix and negative values
			// keep the minus from ToString. Without it the minus is cut, so -25 shows as 25.
			if (useSymbol)
			{
				if (i > 0)
				{
					text = Sign.Positive() + text;
				}
			}
			else if (i < 0)
			{
				text = text.Substring(1);
			}
			SetStringData(text, sat);
		}

		private void SetAlignLeft()
		{
			Vector3 localPosition = new Vector3(m_pivot.x, m_pivot.y, 0f);
			for (int j = 0; j < m_iUseCount; j++)
			{
				SpriteRenderer spriteRenderer = spriteRenderers[j];
				spriteRenderer.transform.localPosition = localPosition;
				localPosition.x += spriteRenderer.sprite.bounds.size.x + gap;
			}
		}

		private void SetAlignCenter()
		{
			float num = 0f;
			for (int i = 0; i < m_iUseCount; i++)
			{
				SpriteRenderer spriteRenderer = spriteRenderers[i];
				// Example: widths 0.5, gap 0.1, m_width 1.7, m_halfWidth 0.25 and pivot x 0 give x
				// = -0.6, 0.0 and 0.6.
				spriteRenderer.transform.localPosition = new Vector3(num - m_width / 2f + m_pivot.x + m_halfWidth, m_pivot.y, 0f);
				num += spriteRenderer.sprite.bounds.size.x + gap;
			}
		}

		private void SetAlignRight()
		{
			// With the same numbers the first sprite starts at 0.25 - 1.7 = -1.45, then -0.85 and
			// -0.25.
			Vector3 localPosition = new Vector3(m_pivot.x + m_halfWidth - m_width, m_pivot.y, 0f);
			for (int i = 0; i < m_iUseCount; i++)
			{
				SpriteRenderer spriteRenderer = spriteRenderers[i];
				spriteRenderer.transform.localPosition = localPosition;
				localPosition.x += spriteRenderer.sprite.bounds.size.x + gap;
			}
		}

		public void HideData()
		{
			if (spriteRenderers != null)
			{
				for (int i = 0; i < spriteRenderers.Count; i++)
				{
					SpriteRenderer spriteRenderer = spriteRenderers[i];
					if (!spriteRenderer.gameObject.activeSelf)
					{
						break;
					}
					spriteRenderer.gameObject.SetActive(false);
				}
			}
		}
	}
}
