/*
 * Keeps a float between a minimum and a maximum; plus and minus buttons change it by a step, and
 * the user can type it into an input field when inputable is set. Awake wires child objects by
 * name. The value setter clamps every assignment and writes the formatted number to the field.
 * Only user actions (button presses and finished edits) call onValueChanged. When a button object
 * carries a RepeatButton, holding it keeps stepping.
 */
using System;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace component {
    // 数值增加或减少的显示 如 "{minus} 1 { plus }"
    public class NumericStepper : MonoBehaviour {
        // 数值显示的格式
        private string _valueFormat = "{0}";

        /// <summary>
        /// Found by child name in Awake; "Button_minus" is wired to minus and "Button_plus" to
        /// plus.
        /// </summary>
        private Button minusButton;
        private Button plusButton;
        private RepeatButton minusRepeatButton;
        private RepeatButton plusRepeatButton;
        private InputField inputField;

        public bool restrictByStepSizeWhenInput = true;

        public OnValueChanged onValueChanged;
        private float _minValue = 1;
        private float _maxValue = 100;
        private float _stepSize = 1;

        private bool _inputable = false;

        void Awake() {
            // Only active children are searched, since includeInactive is not passed; a
            // Button_minus or Button_plus child without a RepeatButton needs a Button.
            Transform[] anchildren = GetComponentsInChildren<Transform> ();
            foreach (Transform t in anchildren) {
                string name = t.name;
                if (name == "Button_minus") {
                    minusRepeatButton = t.GetComponent<RepeatButton> ();
                    if (minusRepeatButton != null) {
                        minusRepeatButton.onMouseDownHandler += onMinusClick;
                    } else {
                        minusButton = t.GetComponent<Button> ()
                        ;
                        minusButton.onClick.AddListener (onMinusClick);
                    }
                } else if (name == "Button_plus") {
                    plusRepeatButton = t.GetComponent<RepeatButton> ();
                    if (plusRepeatButton != null) {
                        plusRepeatButton.onMouseDownHandler += onPlusClick;
                    } else {
                        plusButton = t.GetComponent<Button> ();
                        plusButton.onClick.AddListener (onPlusClick);
                    }
                } else if (name == "InputField") {
                    inputField = t.GetComponent<InputField> ();
                    inputField.onEndEdit.AddListener (onInputChange);
                    inputField.interactable = _inputable;
                    inputField.text = string.Format (_valueFormat, _value);
                }
            }
        }

        private void onMinusClick(RepeatButton aRepeatButton) {
            onMinusClick ();
        }

        private void onPlusClick(RepeatButton aRepeatButton) {
            onPlusClick ();
        }

        private void onInputChange(string a) {
            // Text that is not a number puts the field back to the value.
            float d;
            if (!float.TryParse (a, out d)) {
                value = _value;
                return;
            }
            if (restrictByStepSizeWhenInput) {
                // Snaps toward the minimum onto the step grid before clamping. Example: min 1,
                // step 5 and a typed 13 give (13 - 1) / 5 = 2.4, truncated to 2, so 1 + 2 * 5 =
                // 11.
                value = _minValue + _stepSize * (int)((d - _minValue) / _stepSize);
            } else {
                value = d;
            }
            // Called for every parsed edit, even when the value ends up unchanged.
            callback ();
        }

        private void onPlusClick() {
            // At the maximum a press does nothing and no callback fires; otherwise the setter
            // clamps the sum, so value 98, step 5 and max 100 land on 100.
            if (_value >= _maxValue) {
                return;
            }
            value += _stepSize;
            callback ();
        }

        private void onMinusClick() {
            if (_value <= _minValue) {
                return;
            }
            value -= _stepSize;
            callback ();
        }

        private void callback() {
            if (onValueChanged != null) {
                onValueChanged (_value);
            }
        }

        public string valueFormat {
            get {
                return _valueFormat;
            }
            set {
                _valueFormat = value;
                if (inputField != null) {
                    inputField.text = string.Format (_valueFormat, _value);
                }
            }
        }

        public bool inputable {
            get {
                return _inputable;
            }
            set {
                _inputable = value;
                if (inputField != null) {
                    inputField.interactable = value;
                }
            }
        }

        public float minValue {
            get { return _minValue; }
            set {
                _minValue = value;
                // A minimum above the maximum swaps the bounds: with 1..100, setting 150 gives
                // 100..150, and the value is raised to the new minimum.
                if (value > _maxValue) {
                    _minValue = _maxValue;
                    _maxValue = value;
                }
                if (_value < _minValue) {
                    this.value = _minValue;
                }
            }
        }

        public float maxValue {
            get {
                return _maxValue;
            }
            set {
                _maxValue = value;
                // Same swap for a maximum below the minimum: with 1..100, setting 0 gives 0..1,
                // and a value above 1 is lowered to 1.
                if (_maxValue < _minValue) {
                    _maxValue = _minValue;
                    _minValue = value;
                }
                if (_value > _maxValue) {
                    this.value = _maxValue;
                }
            }
        }

        public float stepSize {
            get {
                return _stepSize;
            }
            set {
                _stepSize = value;
            }
        }

        /// <summary>
        /// Starts at 1, the default minimum.
        /// </summary>
        private float _value = 1;

        public float value {
            get { return _value; }
            // Clamps into [minValue, maxValue] and refreshes the field text; it does not call
            // onValueChanged.
            set { 
                if (value < _minValue) {
                    _value = _minValue;
                } else if (value > _maxValue) {
                    _value = _maxValue;
                } else {
                    _value = value;
                }
                if (inputField != null) {
                    inputField.text = string.Format (valueFormat, _value);
                }
            }
        }
    }
}
