/*
 * Runs a row of UI Toggles as tabs with one selected index. The selected label is bold in
 * selectedColor and the others are normal in normalColor. Awake hooks ValueChanged to each child
 * toggle and measures the step between the first two. Setting TabNames clones the last toggle
 * along that step as needed, hides extras and writes the labels. A toggle change reaches
 * ValueChanged, which sets Selected from the first toggle that is on. The Selected setter then
 * calls SelectValueChanged, which switches and restyles tabs under _selectLock.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace component
{
	public class Tabbar : MonoBehaviour
	{
		/// <summary>
		/// Receives (new index, old index). Only ValueChanged invokes it, so setting Selected from
		/// code does not, and it fires even when the index stays the same.
		/// </summary>
		public OnSelectedChanged onSelectedChanged;

		private Vector3 m_offset;

		/// <summary>
		/// False until Awake ends. Before then Refresh and SelectValueChanged do nothing, and Awake
		/// applies any TabNames set earlier.
		/// </summary>
		private bool m_toggleCompleted;

		private bool m_hasTextChild;

		private int m_iTabCount;

		private Toggle m_lastTab;

		/// <summary>
		/// Set while SelectValueChanged changes isOn, so ValueChanged ignores the toggle events
		/// this causes.
		/// </summary>
		private bool _selectLock;

		private int _Selected;

		private string[] _TabNames;

		private List<Toggle> m_toggleGroup = new List<Toggle>();

		public Color normalColor = Color.black;

		public Color selectedColor = Color.white;

		private void Awake()
		{
			Toggle[] componentsInChildren = GetComponentsInChildren<Toggle>();
			foreach (Toggle toggle in componentsInChildren)
			{
				toggle.onValueChanged.AddListener(ValueChanged);
				m_toggleGroup.Add(toggle);
			}
			// Needs at least two child toggles. Only the larger axis of their spacing is kept:
			// (120, 3, 0) becomes (120, 0, 0).
			m_offset = m_toggleGroup[1].transform.localPosition - m_toggleGroup[0].transform.localPosition;
			if (Mathf.Abs(m_offset.x) > Mathf.Abs(m_offset.y))
			{
				m_offset.y = 0f;
			}
			else
			{
				m_offset.x = 0f;
			}
			m_hasTextChild = m_toggleGroup[0].transform.GetComponentInChildren<Text>() != null;
			m_toggleCompleted = true;
			if (_TabNames != null)
			{
				Refresh();
			}
			else
			{
				m_iTabCount = m_toggleGroup.Count;
			}
		}

		private void ValueChanged(bool value)
		{
			if (_selectLock)
			{
				return;
			}
			int oldSelected = Selected;
			for (int i = 0; i < m_toggleGroup.Count; i++)
			{
				Toggle toggle = m_toggleGroup[i];
				// Hidden tabs follow the shown ones, so the scan stops at the first inactive
				// toggle.
				if (!toggle.gameObject.activeSelf)
				{
					break;
				}
				if (toggle.isOn)
				{
					Selected = i;
					if (onSelectedChanged != null)
					{
						onSelectedChanged.Invoke(Selected, oldSelected);
					}
					return;
				}
			}
			// With no tab on, selection falls back to tab 0 without invoking onSelectedChanged.
			Selected = 0;
		}

		public int Selected
		{
			get
			{
				return _Selected;
			}
			set
			{
				if (value == _Selected)
				{
					return;
				}
				// Negative values become 0 here; values past the tab count are reset to 0 in
				// SelectValueChanged.
				if (value < 0)
				{
					value = 0;
				}
				_Selected = value;
				SelectValueChanged();
			}
		}

		public string[] TabNames
		{
			get
			{
				return _TabNames;
			}
			set
			{
				_TabNames = value;
				// A null array fails at value.Length.
				m_iTabCount = value.Length;
				Refresh();
			}
		}

		private void Refresh()
		{
			if (!m_toggleCompleted || _TabNames == null)
			{
				return;
			}
			Toggle toggle = m_toggleGroup[m_toggleGroup.Count - 1];
			while (m_toggleGroup.Count < _TabNames.Length)
			{
				Toggle toggle2 = Object.Instantiate(toggle);
				toggle2.transform.SetParent(toggle.transform.parent, false);
				toggle2.transform.localPosition = toggle.transform.localPosition + m_offset;
				toggle2.onValueChanged.AddListener(ValueChanged);
				toggle = toggle2;
				m_toggleGroup.Add(toggle2);
			}
			if (m_toggleGroup.Count > _TabNames.Length)
			{
				for (int i = _TabNames.Length; i < m_toggleGroup.Count; i++)
				{
					Toggle toggle3 = m_toggleGroup[i];
					if (toggle3.gameObject.activeSelf)
					{
						toggle3.gameObject.SetActive(false);
					}
				}
			}
			for (int j = 0; j < _TabNames.Length; j++)
			{
				Toggle toggle4 = m_toggleGroup[j];
				if (!toggle4.gameObject.activeSelf)
				{
					toggle4.gameObject.SetActive(true);
				}
				Text componentInChildren = toggle4.transform.GetComponentInChildren<Text>();
				if (componentInChildren == null)
				{
					// A toggle without a Text child ends the loop, so later tabs are neither
					// activated nor labelled.
					break;
				}
				componentInChildren.text = _TabNames[j];
				if (componentInChildren.fontStyle != FontStyle.Normal)
				{
					componentInChildren.fontStyle = FontStyle.Normal;
				}
				if (componentInChildren.color != normalColor)
				{
					componentInChildren.color = normalColor;
				}
			}
			// Reapplies selection because the loop reset every label to the normal style.
			SelectValueChanged();
		}

		private void SelectValueChanged()
		{
			if (!m_toggleCompleted)
			{
				return;
			}
			_selectLock = true;
			// Example: with tab 4 selected and TabNames cut to three names, selection returns to
			// tab 0.
			if (_Selected >= m_iTabCount)
			{
				_Selected = 0;
			}
			if (m_lastTab != null)
			{
				if (m_lastTab.isOn)
				{
					m_lastTab.isOn = false;
				}
				Text componentInChildren = m_lastTab.transform.GetComponentInChildren<Text>();
				if (componentInChildren != null)
				{
					componentInChildren.fontStyle = FontStyle.Normal;
					componentInChildren.color = normalColor;
				}
			}
			m_lastTab = m_toggleGroup[Selected];
			if (!m_lastTab.isOn)
			{
				m_lastTab.isOn = true;
			}
			Text componentInChildren2 = m_lastTab.transform.GetComponentInChildren<Text>();
			if (componentInChildren2 != null)
			{
				componentInChildren2.fontStyle = FontStyle.Bold;
				componentInChildren2.color = selectedColor;
			}
			_selectLock = false;
		}
	}
}
