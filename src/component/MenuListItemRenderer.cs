/*
 * Shows a menu option's data as text in the first child Text, or a fixed label when the option has
 * no data, whether setData comes before or after Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using common;

namespace component
{	
	public class MenuListItemRenderer : MonoBehaviour, IItemRenderer
	{
		private Text m_text;
		private MenuListOption m_option;

		void Awake()
		{
			m_text = GetComponentInChildren<Text>();
			// Applies an option that setData stored before Awake had cached the Text.
			if(m_option != null) {
				if(m_option.optionData != null) {
					m_text.text = m_option.optionData.ToString();
				}else{
					m_text.text = "＋";
				}
			}
		}

		public void setData<T>(T d)
		{
			m_option = d as MenuListOption;
			if(m_text == null) return;
			if(m_option.optionData != null) {
				m_text.text = m_option.optionData.ToString();
			}else{
				m_text.text = "菜单";
			}
		}
	}
}
