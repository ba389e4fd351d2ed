/*
 * Drives a pager with previous, next, first and last buttons and a page label, keeping a
 * zero-based currentPage within a page count set by setPage. Button handlers move the page, then
 * callback refreshes the label and button states and reports the page through onPageChange.
 * setPage and the property setters refresh the display without reporting. UI updates are skipped
 * until Awake has found the children, and Awake then draws whatever state was set before it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace component {
    public class PageButtonView : MonoBehaviour {
        public delegate void OnPageChange(int currentPage);
        public OnPageChange onPageChange;

        private Button pageUpButton;
        private Button pageDownButton;
        private Button pageFirstButton;
        private Button pageLastButton;
        private Text pageText;

        private string _pageFormat = "{0}/{1}";
        /// <summary>
        /// Page count, kept at least 1 by setPage.
        /// </summary>
        private int _totalpage = 1;
        private bool _rewindable = false;

        private bool inited = false;

        public int currentPage { get; private set; }

        void Awake() {
            // Inactive children are included. updateUI uses Button_plus, Button_minus and
            // Page_text directly, while the first and last buttons are checked for null.
            Transform[] anchildren = GetComponentsInChildren<Transform> (true);
            foreach (Transform t in anchildren) {
                string name = t.name;
                if (name == "Button_plus") {
                    // Button_plus moves to the previous page (onPageUp) and Button_minus to the
                    // next (onPageDown).
                    pageUpButton = t.GetComponent<Button> ();
                    pageUpButton.onClick.AddListener (onPageUp);
                } else if (name == "Button_minus") {
                    pageDownButton = t.GetComponent<Button> ();
                    pageDownButton.onClick.AddListener (onPageDown);
                } else if (name == "Button_first") {
                    pageFirstButton = t.GetComponent<Button> ();
                    pageFirstButton.onClick.AddListener (onPageFirst);
                } else if (name == "Button_last") {
                    pageLastButton = t.GetComponent<Button> ();
                    pageLastButton.onClick.AddListener (onPageLast);
                } else if (name == "Page_text") {
                    pageText = t.GetComponent<Text> ();
                }
            }

            inited = true;

            updateUI ();
        }

        private void onPageLast() {
            // Reports the page even when it was already the last one.
            currentPage = _totalpage - 1;

            callback ();
        }

        private void onPageFirst() {
            currentPage = 0;

            callback ();
        }

        private void onPageDown() {
            if (rewindable) {
                // Wraps past the end: with 5 pages, page 4 goes to 0. Without rewinding, the last
                // page returns early with no callback.
                currentPage = (currentPage + 1) % _totalpage;
            } else if (currentPage < _totalpage - 1) {
                currentPage++;
            } else {
                return;
            }
            callback ();
        }

        private void onPageUp() {
            if (rewindable) {
                // Wraps below zero to the last page.
                currentPage--;
                if (currentPage < 0) {
                    currentPage = _totalpage - 1;
                }
            } else if (currentPage > 0) {
                currentPage--;
            } else {
                return;
            }
            callback ();
        }

        private void callback() {
            updateUI ();
            if (onPageChange != null) {
                onPageChange (currentPage);
            }
        }

        public string pageFormat {
            get {
                return _pageFormat;
            }
            set {
                _pageFormat = value;
                updateUI ();
            }
        }

        public bool rewindable {
            get {
                return _rewindable;
            }
            set {
                _rewindable = value;
                updateUI ();
            }
        }

        public void setPage(int currentPage, int totalpage) {
            // Clamps both arguments: setPage(7, 5) gives page 4 of 5, and setPage(-2, 0) gives
            // page 0 of 1. No onPageChange is fired.
            this.currentPage = Mathf.Max (currentPage, 0);
            this._totalpage = Mathf.Max (totalpage, 1);

            if (this.currentPage >= this._totalpage) {
                this.currentPage = this._totalpage - 1;
            }

            updateUI ();
        }

        private void updateUI() {
            if (!inited) {
                return;
            }
            // The label is one-based, so page 0 of 5 reads 1/5 with the default format.
            pageText.text = string.Format (pageFormat, currentPage + 1, _totalpage);
            // Disabling the Button component stops it responding to clicks. With one page both
            // edge branches apply, so previous and next stay enabled only when rewindable.
            if (currentPage == 0) {
                if (!_rewindable) {
                    pageUpButton.enabled = false;
                } else {
                    pageUpButton.enabled = true;
                }
                if (pageFirstButton != null) {
                    pageFirstButton.enabled = false;
                }
            } else {
                pageUpButton.enabled = true;
                if (pageFirstButton != null) {
                    pageFirstButton.enabled = true;
                }
            }
            if (currentPage == _totalpage - 1) {
                if (!_rewindable) {
                    pageDownButton.enabled = false;
                } else {
                    pageDownButton.enabled = true;
                }
                if (pageLastButton != null) {
                    pageLastButton.enabled = false;
                }
            } else {
                pageDownButton.enabled = true;
                if (pageLastButton != null) {
                    pageLastButton.enabled = true;
                }
            }
        }

        void Start () {

        }

        void OnDestroy() {
            // Drops the subscriber references when this object is destroyed.
            if (onPageChange != null) {
                onPageChange = null;
            }
        }
    }
}
