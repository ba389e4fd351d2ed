/*
 * Shows one month as a grid of 42 day cells and lets the user page through months and years and
 * pick one or several days. Awake finds the header controls by name, clones the template weekday
 * label and day renderer into the full grid, and shows the current month if none was set. Setters
 * store their value and queue RenderNow through TimerUtils.delayCall, and RenderNow does nothing
 * until Awake has finished. A render numbers the cells, then marks today, the selection, and days
 * disabled by weekday or by date range. Cell clicks update the selection and raise
 * onDateSelectChanged, while the paging buttons change the shown month and raise onDateScroll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using common;

namespace component
{
	/// <summary>
	/// One entry of renderRanges, made of a single date, a span, or both. A part left at
	/// DateTime.MinValue is unused, and either end of the span may be MinValue to leave that end
	/// open.
	/// </summary>
	public struct DateRange
	{
		public DateTime date;
		public DateTime rangeStart;
		public DateTime rangeEnd;
		public DateRange(DateTime date, DateTime rangeStart, DateTime rangeEnd)
		{
			this.date = date;
			this.rangeStart = rangeStart;
			this.rangeEnd = rangeEnd;
		}
	}

	public class DateChooser : MonoBehaviour
	{
		private NumericStepper yearChooser;

		public OnDateSelectChanged onDateSelectChanged;
		public OnDateScroll onDateScroll;

		private List<Text> weekTexts = new List<Text>();
		private List<IDateItemRenderer> daysRenderers = new List<IDateItemRenderer>();
		/// <summary>
		/// Six rows of seven columns, enough for any month together with its leading and trailing
		/// days.
		/// </summary>
		private const int maxDaysCount = 6 * 7;
		private Button mPreTrigger;
		private Button mNextTrigger;
		private Button mDecYear;
		private Button mIncYear;
		private Text mTitleText;
		private Text mDayTest;
		private Color mDayTestColor;
		private bool mInit = false;
		private bool mMultipleSelect;
		/// <summary>
		/// The last picked day, or DateTime.MinValue when none is picked. In single mode it matches
		/// the only entry of mCurrentSelects.
		/// </summary>
		private DateTime mCurrentSelect;

		private const string DateStringFormat = "{0}年{1}月";

		/// <summary>
		/// Clones the single weekday label up to 7 and the single day renderer into a 6x7 grid. The
		/// template renderer is not in the list and is hidden once cloned.
		/// </summary>
		private void Awake()
		{
			float ccWidth = 0;
			// Only active children are visited. The weekday label named dayTest sets the column
			// width, and its colour is kept as the colour for non-weekend labels.
			foreach(var trans in transform.GetComponentsInChildren<RectTransform>()) {
				switch(trans.name) {
				case "btnPre":
					mPreTrigger = trans.GetComponent<Button>();
					mPreTrigger.onClick.AddListener(OnScrollPreClick);
					break;
				case "btnNext":	
					mNextTrigger = trans.GetComponent<Button>();
					mNextTrigger.onClick.AddListener(OnScrollNextClick);
					break;
				case "btnIncYear":	
					mIncYear = trans.GetComponent<Button>();
					mIncYear.onClick.AddListener(OnIncYearClick);
					break;
				case "btnDecYear":	
					mDecYear = trans.GetComponent<Button>();	
					mDecYear.onClick.AddListener(OnDecYearClick);
					break;
				case "dayText":
					mTitleText = trans.GetComponent<Text>();
					break;
				case "dayTest":
					mDayTest = trans.GetComponent<Text>();
					weekTexts.Add(mDayTest);
					ccWidth = trans.rect.width;
					mDayTestColor = mDayTest.color;
					break;
				}
			}
			IDateItemRenderer renderer = GetComponentInChildren<IDateItemRenderer>();
			if(renderer == null) {
				throw new Exception("DateChooser的子元素中必须至少赋值一个实现了IDateItemRenderer的组件");
			}
			var renderObj = (renderer as MonoBehaviour).transform as RectTransform;
			var addVect = new Vector3(ccWidth, 0, 0);
			while(weekTexts.Count < 7) {
				var newLabel = GameObject.Instantiate<Text>(mDayTest);
				newLabel.transform.SetParent(transform, false);
				newLabel.transform.localPosition = mDayTest.transform.localPosition + (addVect * weekTexts.Count);
				weekTexts.Add(newLabel);
			}
			var rowHeightVect = new Vector3(0, renderObj.rect.height, 0);
			var wordWidthVect = new Vector3(renderObj.rect.width, 0, 0);
			while(daysRenderers.Count < maxDaysCount) {
				var newRendererT = GameObject.Instantiate<RectTransform>(renderObj);
				var newRenderer = newRendererT.GetComponent<IDateItemRenderer>();
				newRendererT.transform.SetParent(transform, false);
				// Cell k goes to column k % 7 and row k / 7, each row one template height lower.
				// For example, cell 9 sits one width to the right of the template and one height
				// below it.
				newRendererT.transform.localPosition = renderObj.localPosition + (wordWidthVect * (daysRenderers.Count % 7)) - (rowHeightVect * (daysRenderers.Count/7));
				daysRenderers.Add(newRenderer);
				InitRenderTriggers(newRendererT);
			}
			// The template is not in daysRenderers, and it is hidden so that only the clones show.
			renderObj.gameObject.SetActive(false);

			mInit = true;
			// When both are -1, no month was set before Awake, so today's month is shown.
			if(mYear == -1 && mMonth == -1) {
				var t = DateTime.Today;
				SetDisplayTime(t.Year, t.Month);
			}
			RefreshDateSelect();
		}

		private void InitRenderTriggers(Transform trans)
		{
			var trigger = trans.GetComponent<PointerEventTrigger>();
			if(trigger == null) {
				trigger = trans.gameObject.AddComponent<PointerEventTrigger>();
			}
			trigger.onClickHandler = Day_OnPointerDown;
		}

		private void Day_OnPointerDown(PointerEventData evt)
		{
			if(evt.pointerPress == null) {
				return;
			}
			IDateItemRenderer renderer = evt.pointerPress.GetComponent<IDateItemRenderer>();
			// Cells that are inactive because of holidays or ranges, and gray cells from
			// neighbouring months, cannot be picked.
			if(renderer == null || !renderer.active) {
				return;
			}
			if(renderer.gray) {
				return;
			}
			// These branches test the cell's state from before the toggle at the end of this
			// method. In multiple mode a click adds or removes that date, and removing one clears
			// mCurrentSelect.
			if(mMultipleSelect) {
				if(!renderer.selected) {
					mCurrentSelect = new DateTime(mYear, mMonth, renderer.day);
					mCurrentSelects.Add(mCurrentSelect);
				}else{
					foreach(var d in mCurrentSelects) {
						if(d.Year == mYear && d.Month == mMonth && d.Day == renderer.day) {
							// Leaving the loop right after RemoveAt stops the foreach from going
							// on over the changed list.
							mCurrentSelects.RemoveAt(mCurrentSelects.IndexOf(d));
							break;
						}
					}
					mCurrentSelect = DateTime.MinValue;
				}
			}else{
				if(!renderer.selected) {	
					// In single mode, the previously selected cell is unticked if it is in the
					// shown month, at index pretimes + day - 1, the same mapping RefreshCalendar
					// uses.
					if(mCurrentSelect != DateTime.MinValue && mCurrentSelect.Year == mYear && mCurrentSelect.Month == mMonth) {
						int pretimes = new DateTime(mYear, mMonth, 1).DayOfWeek.GetHashCode() - mWeekFirst;
						if(pretimes < 0) pretimes += 7;
						daysRenderers[pretimes + mCurrentSelect.Day-1].selected = false;
					}
					mCurrentSelect = new DateTime(mYear, mMonth, renderer.day);
					mCurrentSelects = new List<DateTime>();
					mCurrentSelects.Add(mCurrentSelect);
				}else{
					mCurrentSelect = DateTime.MinValue;
					mCurrentSelects = new List<DateTime>();
				}
			}

			renderer.selected = !renderer.selected;
			if(onDateSelectChanged != null) {
				onDateSelectChanged();
			}
		}

		/// <summary>
		/// Inc adds a year and Dec subtracts one, bounded by maxYear and minYear.
		/// </summary>
		private void OnIncYearClick()
		{
			// The year buttons stop at maxYear and minYear. Changing maxYear or minYear does not
			// trigger a render.
			if(mYear < mMaxYear) {
				displayYear++;
				OnScroll();
			}
		}

		private void OnDecYearClick()
		{
			if(mYear > mMinYear) {
				displayYear--;
				OnScroll();
			}
		}

		private void OnScrollNextClick()
		{
			// From December the page moves to January of the next year only while the year is
			// below maxYear; otherwise the click is ignored and no scroll event fires.
			// OnScrollPreClick does the same at January and minYear.
			if(mMonth == 12) {
				if(mMaxYear > mYear) {
					displayYear++;
					displayMonth = 1;
				}else{
					return;
				}
			}else{
				displayMonth++;
			}
			OnScroll();
		}

		private void OnScrollPreClick()
		{
			if(mMonth == 1) {
				if(mMinYear < mYear) {
					displayYear--;
					displayMonth = 12;
				}else{
					return;
				}
			}else{
				displayMonth--;
			}
			OnScroll();
		}

		/// <summary>
		/// This only notifies listeners; the displayYear or displayMonth setters have already
		/// queued the display change.
		/// </summary>
		private void OnScroll()
		{
			if(onDateScroll != null) {
				onDateScroll();
			}
		}

		public string[] weekDays {
			get {
				return mWeekDays;
			}
			set {
				mWeekDays = value;
				// At least 7 names are required, indexed with Sunday as 0. Setting the dirty flag
				// makes the weekday labels redraw.
				if(mWeekDays == null || mWeekDays.Length < 7) {
					throw new Exception("必须正确配置7个周几的名称");
				}
				mWeekDirty = true;
				RefreshDateSelect();
			}
		}

		public string[] monthNames {	
			get {
				return mMonthNames;
			}
			set {
				mMonthNames = value;
				if(mMonthNames == null || mMonthNames.Length < 12) {
					throw new Exception("必须正确配置12个月的月份名称");
				}
				RefreshDateSelect();
			}
		}

		/// <summary>
		/// Only the paging and year buttons check this bound; setting displayYear directly ignores
		/// it.
		/// </summary>
		public int maxYear {
			get {
				return mMaxYear;
			}
			set {
				mMaxYear = value;
			}
		}

		public int minYear {
			get {
				return mMinYear;
			}
			set {
				mMinYear = value;
			}
		}

		public bool displayHoliday {
			get {
				return mDisplayHoliday;
			}
			set {
				mDisplayHoliday = value;
				RefreshDateSelect();
			}
		}

		public bool displayToday {
			get {
				return mDisplayToday;
			}
			set {
				mDisplayToday = value;
				RefreshDateSelect();
			}
		}

		public bool multipleSelect {
			get {
				return mMultipleSelect;
			}
			set {
				mMultipleSelect = value;
				// Turning multiple mode off shrinks the selection to mCurrentSelect, the last
				// picked day.
				if(!value) {
					if(mCurrentSelect != DateTime.MinValue) {
						mCurrentSelects = new List<DateTime>();
						mCurrentSelects.Add(mCurrentSelect);
					}else{
						mCurrentSelects = new List<DateTime>();
					}
					RefreshDateSelect();
				}
			}
		}

		public DateTime currentSelect {
			get {
				return mCurrentSelect;
			}
			// Goes through currentSelects, which sets mCurrentSelect again and queues a render.
			set {
				mCurrentSelect = value;
				if(value == System.DateTime.MinValue) {
					currentSelects = new List<DateTime>();
				}else{
					currentSelects = new List<DateTime>();
					currentSelects.Add(value);
				}
			}
		}

		public List<DateTime> currentSelects {
			get {
				return mCurrentSelects;
			}
			set {
				mCurrentSelects = value;
				// Null becomes an empty list. A non-empty list makes its last entry the current
				// selection, while an empty list leaves mCurrentSelect unchanged.
				if(value == null) {
					mCurrentSelects = new List<DateTime>();
				}else if(value.Count > 0) {
					 mCurrentSelect = value[value.Count-1];
				}
				RefreshDateSelect();
			}
		}

		/// <summary>
		/// Weekday numbers, with Sunday as 0; each one disables its whole column.
		/// </summary>
		public int[] holidays {	
			get {
				return mHolidays;
			}
			set {
				mHolidays = value;
				if(mHolidays == null) {
					mHolidays = new int[0];
				}
				RefreshDateSelect();
			}
		}

		public DateRange[] renderRanges {
			get {
				return mRenderRanges;
			}
			set {
				mRenderRanges = value;
				if(mRenderRanges == null) {
					mRenderRanges = new DateRange[0];
				}
				RefreshDateSelect();
			}
		}

		public int displayYear {
			get {
				return mYear;
			}
			set {
				mYear = value;
				RefreshDateSelect();
			}
		}

		public int displayMonth {
			get {
				return mMonth;
			}
			set {
				if(value < 1 || value > 12) {
					throw new Exception("非法的月份序号(1-12)：" + value);
				}
				mMonth = value;
				RefreshDateSelect();
			}
		}

		/// <summary>
		/// Sets both fields and then queues a single render; does nothing when both are unchanged.
		/// </summary>
		public void SetDisplayTime(int year, int month)
		{
			if(mYear == year && mMonth == month) {
				return;
			}
			mYear = year;
			mMonth = month;
			RefreshDateSelect();
		}

		public int weekFirst {
			get {
				return mWeekFirst;
			}
			set {
				mWeekFirst = value;
				mWeekDirty = true;
				RefreshDateSelect();
			}
		}

		/// <summary>
		/// Rotates the names so that label i shows weekDays[(weekFirst + i) % 7]. For example,
		/// weekFirst 1 gives an order starting on Monday with Sunday last. Columns for weekdays 0
		/// and 6 turn red, and the others keep the template colour.
		/// </summary>
		private void RefreshWeekdaysText()
		{
			string[] days = new string[7];
			if(mWeekFirst > 0) {
				int wf = mWeekFirst;
				int j = 0;
				for(var i=wf; i < 7; i++) {
					days[j++] = weekDays[i];
				}
				
				for(int i =0; i<wf; i++) {
					days[j++] = weekDays[i];
				}
			}else{
				days = weekDays;
			}

			for(int i =0; i < 7; i++) {
				var text = weekTexts[i];
				int weekday = (mWeekFirst+i)%7;
				if(weekday == 6 || weekday == 0) {
					if(text.color != Color.red) {
						text.color = Color.red;
					}
				}else{
					if(text.color != mDayTestColor) {
						text.color = mDayTestColor;
					}
				}
				text.text = days[i];
			}
		}

		private int mWeekFirst = 0;
		private bool mWeekDirty = true;
		private string[] mWeekDays = new string[]{"日",  "一", "二", "三", "四", "五", "六"};
		private string[] mMonthNames = new string[]{"1月", "2月", "3月", "4月", "5月", "6月", "7月", "8月", "9月", "10月", "11月", "12月"};
		private int mMaxYear = 2100;
		private int mMinYear = 1900;
		private bool mDisplayHoliday = true;
		private bool mDisplayToday = true;
		private List<DateTime> mCurrentSelects = new List<DateTime>();
		private int[] mHolidays = new int[0];
		private DateRange[] mRenderRanges = new DateRange[0];
		private int mYear = -1;
		private int mMonth = -1;

		private void RefreshCalendar()
		{
			DateTime firstday = new DateTime(mYear, mMonth, 1);
			// Leading cells before day 1 are the first day's weekday number (Sunday 0) minus
			// weekFirst, wrapped into 0 to 6. For example, a first day on Tuesday (2) with
			// weekFirst 3 gives -1 + 7 = 6.
			int pretimes = firstday.DayOfWeek.GetHashCode() - mWeekFirst;
			int[] days = new int[]{ 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
			int dayt = days[mMonth-1];
			if (mMonth == 2)  {
				// Gregorian leap rule: divisible by 4 and not by 100 unless also by 400, so
				// February has 29 days in 2000 and 28 in 1900.
				if (mYear % 4 == 0 && (mYear % 100 > 0 || mYear % 400 == 0)) {
					dayt = 29;
				} else {
					dayt = 28;
				}
			}
			if (pretimes < 0) pretimes += 7;
			int pre = 0;
			// Leading cells show the previous month's last days, numbered from its length -
			// pretimes + 1. (mMonth + 12 - 2) % 12 is the previous month's index and wraps January
			// to December; March uses February's leap length. For example, March 2024 with
			// pretimes 5 gives 29 - 5 + 1 = 25, so the cells read 25 to 29.
			if (mDisplayHoliday) {
				if (mMonth == 3){
					if (mYear % 4 == 0 && (mYear % 100 > 0 || mYear % 400 == 0)) {
						pre = 29;
					} else {
						pre = 28;
					}
				}else{
					pre = days[(mMonth + 12-2) % 12];
				}
				pre = pre - pretimes + 1;
			}
			IDateItemRenderer dayText;
			// Cells from neighbouring months are gray and shown only while displayHoliday is on;
			// otherwise they are hidden.
			for (int i = 0; i < pretimes; i++) {
				dayText = daysRenderers[i];
				if (mDisplayHoliday){
					(dayText as MonoBehaviour).gameObject.SetActive(true);
					dayText.gray = true;
					dayText.active = true;
					dayText.selected = false;
					dayText.today = false;
					dayText.day = pre++;
				}else {
					(dayText as MonoBehaviour).gameObject.SetActive(false);
				}
			}
			int index = pretimes;
			for (int j = 1; j <= dayt; j++,index++) {
				dayText = daysRenderers[index];
				(dayText as MonoBehaviour).gameObject.SetActive(true);
				dayText.day = j;
				dayText.active = true;
				dayText.gray = false;
				dayText.selected = false;
				dayText.today = false;
			}
			pre = 1;
			// Trailing cells fill the grid up to 42 and are numbered from 1 of the next month.
			for (int i = index; i < maxDaysCount; i++) {
				dayText = daysRenderers[i];
				if (mDisplayHoliday){
					(dayText as MonoBehaviour).gameObject.SetActive(true);
					dayText.gray = true;
					dayText.active = true;
					dayText.selected = false;
					dayText.today = false;
					dayText.day = pre++;
				}else {
					(dayText as MonoBehaviour).gameObject.SetActive(false);
				}
			}

			mTitleText.text = string.Format(DateStringFormat, mYear, mMonth);
			RefreshDayItemRenders(firstday, pretimes, dayt);
		}
		
		private void RefreshDayItemRenders(DateTime firstDate, int pretimes, int dayt)
		{
			IDateItemRenderer dayText = null;
			// Today's cell uses the same mapping as every day, Day + pretimes - 1.
			if (mDisplayToday){
				DateTime today = DateTime.Now;
				if (today.Year == firstDate.Year && today.Month == firstDate.Month){
					daysRenderers[today.Day + pretimes - 1].today = true;
				}
			}

			foreach (var day in mCurrentSelects)
			{
				if (day.Year == mYear && day.Month == mMonth){
					daysRenderers[pretimes + day.Day - 1].selected = true;
				}
			}

			foreach (var h in mHolidays)
			{
				// A holiday weekday h maps to column h - weekFirst, wrapped into 0 to 6, and every
				// seventh cell down that column is disabled if shown. For example, h = 0 with
				// weekFirst 1 falls in column 6.
				int i = h - mWeekFirst;
				if (i < 0){
					i = i + 7;
				}
				for (; i < maxDaysCount; i = i + 7){
					dayText = daysRenderers[i];
					if ((dayText as MonoBehaviour).gameObject.activeSelf){
						dayText.active = false;
					}
				}
			}

			if (mRenderRanges.Length == 0) return;
			// One day in 100-nanosecond DateTime ticks, so endTicks is midnight at the start of
			// the next month.
			var ticksPerDay = 864000000000;
			var startTicks = firstDate.Ticks;
			var endTicks = startTicks + dayt * ticksPerDay;
			var rangeDays = new List<int>();
			foreach (var r in mRenderRanges)
			{
				if (r.date != DateTime.MinValue){
					var date = r.date;
					// Exclusive upper bound, else a date of exactly midnight on the next month's first
					// day would pass, and its Day of 1 marks this month's first cell.
					if (date.Ticks >= startTicks && date.Ticks < endTicks){
						rangeDays.Add(date.Day);
					}
				}

				long renderTicks;
				var rangeStart = r.rangeStart;
				var rangeEnd = r.rangeEnd;
				if (rangeStart == DateTime.MinValue && rangeEnd == DateTime.MinValue){
					continue;
				}
				renderTicks = startTicks;
				// An open start disables day 1 through rangeEnd's day, or the whole month when the
				// end falls after it.
				if (rangeStart == DateTime.MinValue){
					if (rangeEnd.Ticks > startTicks){
						for (var i = rangeEnd.Ticks < endTicks ? rangeEnd.Day : dayt; i > 0; i--)
						{
							rangeDays.Add(i);
						}
					}
				}else if (rangeEnd == DateTime.MinValue){
					if (rangeStart.Ticks < endTicks){
						for (var i = rangeStart.Ticks < startTicks ? 1 : rangeStart.Day; i <= dayt; i++)
						{
							rangeDays.Add(i);
						}
					}
				}else{
					if(rangeStart.Ticks > rangeEnd.Ticks) {
						var t = rangeStart;
						rangeStart = rangeEnd;
						rangeEnd = t;
					}
					// Steps one day at a time from the later of the range start and the month
					// start. It stops before the earlier of the month end and midnight after
					// rangeEnd's day. For example, the 10th at 15:00 to the 12th at 09:00 steps
					// through the 10th, 11th and 12th at 15:00 and stops at the 13th, disabling
					// days 10 to 12.
					if (rangeStart.Ticks <= endTicks && rangeEnd.Ticks >= startTicks){
						var i = 1;
						if (rangeStart.Ticks < startTicks){
							i = 1;
							renderTicks = startTicks;
						}else{
							i = rangeStart.Day;
							renderTicks = rangeStart.Ticks;
						}
						var rangeEndTicks = Math.Min(endTicks, new DateTime(rangeEnd.Year, rangeEnd.Month, rangeEnd.Day).Ticks + ticksPerDay);
						while(renderTicks < rangeEndTicks) {
							rangeDays.Add(i);
							i++;
							renderTicks += ticksPerDay;
						}
					}
				}
			}
			if (rangeDays.Count == 0) return;
			foreach (var d in rangeDays)
			{
				// Every collected day, from dates and from ranges, maps to cell pretimes + day -
				// 1.
				dayText = daysRenderers[pretimes + d - 1];
				dayText.active = false;
			}
		}

		private void RefreshDateSelect()
		{
			RenderIgnoreMergeCalls();
		}

		private void RenderIgnoreMergeCalls()
		{
			TimerUtils.getInstance().delayCall(RenderNow);
		}

		private void RenderNow()
		{
			// Requests that run before Awake are dropped here, and Awake queues a render once init
			// is set.
			if(!mInit) return;
			if(mWeekDirty) {
				mWeekDirty = false;
				RefreshWeekdaysText();
			}
			RefreshCalendar();
		}
	}
}
