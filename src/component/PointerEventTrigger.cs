/*
 * Passes this object's pointer click, down and up events to three assignable delegates, skipping
 * any left unset; DateChooser sets only onClickHandler on its day cells.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace component
{
	public class PointerEventTrigger : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
	{
		/// <summary>
		/// Runs on a completed click, that is, a press and release on this object.
		/// </summary>
		public OnPointerEventHandler onClickHandler;

		public OnPointerEventHandler onPointerDownHandler;

		public OnPointerEventHandler onPointerUpHandler;

		public void OnPointerClick(PointerEventData eventData)	{
			if(onClickHandler != null) {
				onClickHandler(eventData);
			}
		}

		public void OnPointerDown(PointerEventData eventData)	{
			if(onPointerDownHandler != null) {
				onPointerDownHandler(eventData);
			}
		}

		public void OnPointerUp(PointerEventData eventData)	{
			if(onPointerUpHandler != null) {
				onPointerUpHandler(eventData);
			}
		}
	}
}
