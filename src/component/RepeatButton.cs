/*
 * Calls onMouseDownHandler once when pressed, and again while held: first after mouseDownDuration
 * seconds, then every mouseDownInterval seconds. Start hooks pointer down, up and exit through an
 * EventTrigger. A press starts a TimerUtils timer whose ticks advance the hold time. Release,
 * exit, disabling, revoke or clearing evaluable stop that timer.
 */
namespace component {
    using System.Collections.Generic;

    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;

    using common;

    // 可以重复触发按下事件（自动重复触发mousedown事件）的按钮
    public class RepeatButton : MonoBehaviour {
        public OnMouseDownHandler onMouseDownHandler;

        public float mouseDownDuration = 0.5f;
        public float mouseDownInterval = 0.1f;
        /// <summary>
        /// When above zero, a press within this many seconds of the last accepted press does not
        /// make the immediate call.
        /// </summary>
        public float mouseDownIgnoreDuration;
        private float lastMouseDownTime = 0;

        private bool _evaluable = true;

        /// <summary>
        /// Zero means no timer is running.
        /// </summary>
        private int mouseDownTimerID = 0;
        private float mouseDownTime = 0;

        public bool evaluable {
            get {
                return _evaluable;
            }
            set {
                _evaluable = value;
                if (!value) {
                    cancelMouseDownRepeat ();
                }
            }
        }

        void Start() {
            EventTrigger.Entry click = new EventTrigger.Entry ();
            click.eventID = EventTriggerType.PointerDown;
            click.callback.AddListener (onMouseDownEvent);

            EventTrigger.Entry click2 = new EventTrigger.Entry ();
            click2.eventID = EventTriggerType.PointerUp;
            click2.callback.AddListener (onMouseUpEvent);

            EventTrigger.Entry click3 = new EventTrigger.Entry ();
            click3.eventID = EventTriggerType.PointerExit;
            click3.callback.AddListener (onMouseUpEvent);

            // Reuses an existing EventTrigger and appends to its entries; pointer exit is handled
            // like release, so dragging off the button stops the repeat.
            EventTrigger trigger = gameObject.GetComponent<EventTrigger> ();
            if (trigger == null) {
                trigger = gameObject.AddComponent<EventTrigger> ();
            }
            if (trigger.triggers == null) {
                trigger.triggers = new List<EventTrigger.Entry> ();
            }
            trigger.triggers.Add (click);
            trigger.triggers.Add (click2);
            trigger.triggers.Add (click3);
        }

        public void revoke() {
            cancelMouseDownRepeat ();
        }

        private void onMouseUpEvent(BaseEventData aEventData) {
            cancelMouseDownRepeat ();
        }

        private void onMouseDownEvent(BaseEventData aEventData) {
            mouseDownTime = 0;
            // The repeat timer starts before the ignore check, so a press ignored for coming too
            // soon still repeats if held.
            if (evaluable) {
                beginMouseDownRepeat ();
            }
            if (mouseDownIgnoreDuration > 0) {
                if (Time.time - lastMouseDownTime < mouseDownIgnoreDuration) {
                    return;
                }
            }
            lastMouseDownTime = Time.time;
            if (onMouseDownHandler != null) {
                onMouseDownHandler (this);
            }
        }

        private void beginMouseDownRepeat() {
            if (mouseDownTimerID == 0) {
                // Starts only when none is running, so a second press does not create a second
                // timer.
                mouseDownTimerID = TimerUtils.getInstance ().StartTimer (float.MaxValue, null, mousingCountUpdateHandler, Time.fixedDeltaTime);
            }
        }

        private void cancelMouseDownRepeat() {
            if (mouseDownTimerID > 0) {
                TimerUtils.getInstance ().StopTimer (mouseDownTimerID);
                mouseDownTimerID = 0;
            }
        }

        private void mousingCountUpdateHandler(float aLeftSeconds) {
            float oldMouseDownTime = mouseDownTime;
            // Each tick adds fixedDeltaTime, the interval passed to StartTimer, so the hold time
            // counts one interval per tick.
            mouseDownTime += Time.fixedDeltaTime;
            // Example with duration 0.5, interval 0.1 and ticks of 0.02: the first repeat fires on
            // the tick that crosses 0.5, then one more each time (time - 0.5) / 0.1 passes a whole
            // number, near 0.6, 0.7 and so on.
            if (oldMouseDownTime < mouseDownDuration && mouseDownTime >= mouseDownDuration) {
                if (onMouseDownHandler != null) {
                    onMouseDownHandler (this);
                }
            } else if (oldMouseDownTime > mouseDownDuration) {
                int oldMouseDownBeats = (int)((oldMouseDownTime - mouseDownDuration) / mouseDownInterval);
                int currentMouseDownBeats = (int)((mouseDownTime - mouseDownDuration) / mouseDownInterval);
                if (oldMouseDownBeats < currentMouseDownBeats) {
                    if (onMouseDownHandler != null) {
                        onMouseDownHandler (this);
                    }
                }
            }
        }

        void OnDisable() {
            cancelMouseDownRepeat ();
        }
    }
}
