/*
 * Shows a message window from a prefab and reports which button closed it. Create instantiates the
 * prefab, which runs Awake to find the child controls by name and wire up their buttons. It then
 * moves the window onto the tip layer and calls Init, which sets the text, flags and close handler
 * through the property setters. Each setter stores its value and pushes it to the control once
 * Awake has cached it, and Awake copies across anything stored earlier, so either order works. A
 * button click destroys the window and passes the handler that button's flag, with CHECK added
 * when the checkbox is shown and ticked.
 */
using UnityEngine;
using UnityEngine.UI;
using common;

namespace component
{
	public class Alert : MonoBehaviour
	{
		/// <summary>
		/// Init adds to this delegate with +=, and it is called once per button click.
		/// </summary>
		private AlertCloseHandler mCloseHandler = null;

		/// <summary>
		/// By default OK and Cancel are shown. Instantiate runs Awake on an active prefab, so the
		/// controls are already cached when Init writes through the setters.
		/// </summary>
		public static Alert Create(string textContent, AlertCloseHandler closeHandler = null, int flags = OK|CANCEL)
		{
			var content = GameObject.Instantiate(Resources.Load<GameObject>("prefab/component/alertWindow"), Vector3.zero, Quaternion.identity);
			var alert = content.GetComponent<Alert>();
			LayerManager.GetInstance().MoveToLayer(content.transform, LayerType.LAYER_TIP);
			alert.Init(textContent, closeHandler, flags);
			return alert;
		}

		/// <summary>
		/// Bit flags. The lower four pick which buttons show, CHECK shows the checkbox, and
		/// NONMODAL hides the modal backdrop. They combine with |, so OK|CHECK is 0x0011, and the
		/// same values are passed back to the close handler.
		/// </summary>
		public const int OK = 0x0001;
		public const int CANCEL = 0x0002;
		public const int YES = 0x0004;
		public const int NO = 0x0008;
		public const int CHECK = 0x0010;
		public const int NONMODAL = 0x0020;

		private int mFlags = OK | CANCEL;

		private Text mContentTextControl;
		private GameObject mModalControl;
		private Text mTitleTextControl;
		private Text mOkLabelControl;
		private Text mCancelLabelControl;
		private Text mYesLabelControl;
		private Text mNoLabelControl;
		private Button mOkButtonControl;
		private Button mCancelButtonControl;
		private Button mNoButtonControl;
		private Button mYesButtonControl;
		private Toggle mCheckToggleControl;

		/// <summary>
		/// Every visible button uses this vertical position, which Awake reads from the OK button.
		/// </summary>
		private float mButtonY;

		private string mContentText;
		private string mTitleText;
		private string mOkLabel;
		private string mCancelLabel;
		private string mYesLabel;
		private string mNoLabel;
		/// <summary>
		/// Starts ticked. Awake pushes it to the toggle, and the toggle's change event writes it
		/// back.
		/// </summary>
		private bool mCheck = true;

		public string contentText {
			get {
				return mContentText;
			}
			set {
				mContentText = value;
				if(mContentTextControl != null) {
					mContentTextControl.text = value;
				}
			}
		}

		public string titleText {
			get {
				return mTitleText;
			}
			set {
				mTitleText = value;
				if(mTitleTextControl != null) {
					mTitleTextControl.text = value;
				}
			}
		}

		public string okLabel {
			get {
				return mOkLabel;
			}
			set {
				mOkLabel = value;
				if(mOkLabelControl != null) {
					mOkLabelControl.text = value;
				}
			}
		}

		public string cancelLabel {
			get {
				return mCancelLabel;
			}
			set {
				mCancelLabel = value;
				if(mCancelLabelControl != null) {
					mCancelLabelControl.text = value;
				}
			}
		}

		public string yesLabel {
			get {
				return mYesLabel;
			}
			set {
				mYesLabel = value;
				if(mYesLabelControl != null) {
					mYesLabelControl.text = value;
				}
			}
		}

		public string noLabel {
			get {
				return mNoLabel;
			}
			set {
				mNoLabel = value;
				if(mNoLabelControl != null) {
					mNoLabelControl.text = value;
				}
			}
		}

		public bool check {
			get {
				return mCheck;
			}
			set {
				mCheck = value;
				if(mCheckToggleControl != null) {
					mCheckToggleControl.isOn = value;
				}
			}
		}

		/// <summary>
		/// Setting the flags lays the buttons out again at once if Awake has already run.
		/// </summary>
		public int buttonFlags {
			get {
				return mFlags;
			}
			set {
				mFlags = value;
				RefreshFlags ();
			}
		}

		private void RefreshFlags()
		{
			// Before Awake caches the controls there is nothing to lay out, and Awake calls this
			// method again itself.
			if(mOkButtonControl == null) return;

			int count = 0;

			bool showOK = (mFlags & Alert.OK) == Alert.OK;
			bool showCancel = (mFlags & Alert.CANCEL) == Alert.CANCEL;
			bool showYes = (mFlags & Alert.YES) == Alert.YES;
			bool showNo = (mFlags & Alert.NO) == Alert.NO;
			bool showNonModal = (mFlags & Alert.NONMODAL) == Alert.NONMODAL;
			bool showCheckbox = (mFlags & Alert.CHECK) == Alert.CHECK;

			mOkButtonControl.gameObject.SetActive(showOK);
			mCancelButtonControl.gameObject.SetActive(showCancel);
			mYesButtonControl.gameObject.SetActive(showYes);
			mNoButtonControl.gameObject.SetActive(showNo);
			mModalControl.SetActive(!showNonModal);
			mCheckToggleControl.gameObject.SetActive(showCheckbox);

			if(showOK) count++;
			if(showCancel) count++;
			if(showYes) count++;
			if(showNo) count++;

			// With no button flag set, every button stays hidden and none of them is moved.
			if(count == 0) return;

			// Buttons sit side by side, centred on x = 0, with a gap of 40, or 10 when all four
			// show. Each slot is btnWid + space wide, and a button's x is the centre of its slot
			// minus half the total width. Example: two buttons 100 wide give slots of 140 and a
			// total of 280, so x = 70 - 140 = -70 and 210 - 140 = 70.
			int space = count > 3 ? 10 : 40;
			int i = 0;
			float btnWid = (mOkButtonControl.transform as RectTransform).rect.width;
			float fullWidth = ((btnWid + space) * count);

			// Slots are filled in the order OK, Yes, Cancel, No, whatever the order of the flag
			// bits.
			if(showOK) {
				mOkButtonControl.transform.localPosition = new Vector3((btnWid + space) * (i + 0.5f) - (fullWidth / 2), mButtonY, 0);
				i++;
			}
 			if(showYes) {
				mYesButtonControl.transform.localPosition = new Vector3((btnWid + space) * (i +0.5f) - (fullWidth / 2), mButtonY, 0);
				i++;
			}
			if(showCancel) {
				mCancelButtonControl.transform.localPosition = new Vector3((btnWid + space) * (i +0.5f) - (fullWidth / 2), mButtonY, 0);
				i++;
			}
			if(showNo) {
				mNoButtonControl.transform.localPosition = new Vector3((btnWid + space) * (i +0.5f) - (fullWidth / 2), mButtonY, 0);
				i++;
			}
		}

		void Awake()
		{
			// Inactive children are included so that hidden buttons are still found. The prefab
			// must contain every control named here, because the lines after the loop use them
			// directly.
			foreach(var trans in GetComponentsInChildren<Transform>(true)) {
				var objName = trans.name;
				switch(objName) {
				case "modal":
					mModalControl = trans.gameObject;
					break;
				case "content":
					mContentTextControl = trans.GetComponent<Text>();
					break;
				case "title":
					mTitleTextControl = trans.GetComponent<Text>();
					break;
				case "okLabel":
					mOkLabelControl = trans.GetComponent<Text>();
					break;
				case "cancelLabel":
					mCancelLabelControl = trans.GetComponent<Text>();
					break;
				case "btnOK":
					mOkButtonControl = trans.GetComponent<Button>();
					mOkButtonControl.onClick.AddListener(Alert_OnOkButtonClicked);
					break;
				case "btnCancel":
					mCancelButtonControl = trans.GetComponent<Button>();
					mCancelButtonControl.onClick.AddListener(Alert_OnCancelButtonClicked);
					break;
				case "yesLabel":
					mYesLabelControl = trans.GetComponent<Text>();
					break;
				case "noLabel":
					mNoLabelControl = trans.GetComponent<Text>();
					break;
				case "btnYes":
					mYesButtonControl = trans.GetComponent<Button>();
					mYesButtonControl.onClick.AddListener(Alert_OnYesButtonClicked);
					break;
				case "btnNo":
					mNoButtonControl = trans.GetComponent<Button>();
					mNoButtonControl.onClick.AddListener(Alert_OnNoButtonClicked);
					break;
				case "checkbox":
					mCheckToggleControl = trans.GetComponent<Toggle>();
					mCheckToggleControl.onValueChanged.AddListener(Alert_OnCheckChanged);
					break;

				}
			}

			mButtonY = mOkButtonControl.transform.localPosition.y;

			// Copies values set before Awake ran and skips nulls, so the prefab's own texts stay
			// in place.
			if(mContentText != null) {
				mContentTextControl.text = mContentText;
			}
			if(mTitleText != null) {
				mTitleTextControl.text = mTitleText;
			}
			if(mOkLabel != null) {
				mOkLabelControl.text = mOkLabel;
			}
			if(mCancelLabel != null) {
				mCancelLabelControl.text = mCancelLabel;
			}
			if(mYesLabel != null) {
				mYesLabelControl.text = mYesLabel;
			}
			if(mNoLabel != null) {
				mNoLabelControl.text = mNoLabel;
			}
			// Pushes the stored check state to the toggle only when the two differ.
			if(mCheckToggleControl.isOn != mCheck) {
				mCheckToggleControl.isOn = mCheck;
			}

			RefreshFlags();	
		}

		private void Alert_OnCheckChanged(bool evt) {
			mCheck = evt;
		}

		private void Init(string contentText, AlertCloseHandler closeHandler, int flags)
		{
			this.contentText = contentText;
			buttonFlags = flags;
			if(closeHandler != null) {
				mCloseHandler += closeHandler;
			}
		}

		/// <summary>
		/// Evaluates to CHECK only when the checkbox is shown and ticked, and to 0 otherwise, so it
		/// can be ORed into any button's result.
		/// </summary>
		private int checkedFlag {
			get {
				int checkflag = 0;
				if((mFlags & Alert.CHECK) == Alert.CHECK) {
					checkflag = check ? Alert.CHECK : 0;
				}
				return checkflag;
			}
		}

		private void Alert_OnOkButtonClicked()
		{
			// Unity defers Destroy until after the current update, so the handler still runs while
			// this component is intact.
			Close();
			if(mCloseHandler != null) {
				mCloseHandler(Alert.OK | checkedFlag);
			}
		}

		private void Alert_OnCancelButtonClicked()
		{
			Close();
			if(mCloseHandler != null) {
				mCloseHandler(Alert.CANCEL | checkedFlag);
			}
		}

		private void Alert_OnYesButtonClicked()
		{
			Close();
			if(mCloseHandler != null) {
				mCloseHandler(Alert.YES | checkedFlag);
			}
		}

		private void Alert_OnNoButtonClicked()
		{
			Close();
			if(mCloseHandler != null) {
				mCloseHandler(Alert.NO | checkedFlag);
			}
		}

		void Start ()
		{
		}

		public void Close()
		{
			Destroy(this.gameObject);
		}

		/// <summary>
		/// Receives one button flag, possibly ORed with CHECK, for example YES|CHECK.
		/// </summary>
		public delegate void AlertCloseHandler(int flags);

	}
}
