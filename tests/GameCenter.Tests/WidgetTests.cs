/*
 * Drives the game center's UI widgets end to end in xunit facts. Each fact builds the host's lobby
 * scene through Start and creates a widget from Host.WidgetScene. It then feeds the widget clicks,
 * taps, wheel scrolls or held presses, advances frames with Engine.Step or Engine.Run, and checks
 * callbacks, texts, colours and layout. Click finds its target by scene path through the host.
 * Tap, Press and Release send EventSystem pointer events straight to one object, and Press hands
 * its event data to Release so a press can stay held across frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using component;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace GameCenter.Tests
{
    /// <summary>
    /// Every fact calls Start first, so the lobby scene and its layers exist before a widget is
    /// made.
    /// </summary>
    public class WidgetTests
    {
        /// <summary>The lobby as the host builds it (its AppRoot ticks the timers), and the widgets' views.</summary>
        static void Start()
        {
            Runtime.Start();
            // The alert resource serves as the check that the widget scene is already built, so
            // later facts reuse it rather than building it again.
            if (Resources.Load(Host.WidgetScene.AlertWindow) == null) Host.WidgetScene.Build();
            Engine.Step(0.02f);
        }

        /// <summary>A named child of a widget clicked through the host.</summary>
        static void Click(Component widget, string child)
        {
            // The path is the widget's scene path plus the child's name, and the assert fails the
            // fact when the host finds nothing to click there.
            Assert.True(Host.Scenes.Click(Host.Scenes.PathOf(widget.transform) + "/" + child));
        }

        /// <summary>
        /// The host's press, release and click on one object; cloned cells and rows share a name,
        /// so no path tells them apart.
        /// </summary>
        static void Tap(Component target) { Release(target, Press(target)); }

        static PointerEventData Press(Component target)
        {
            // pointerPress is set to the target so the click sent on release matches the press.
            var data = new PointerEventData(EventSystem.current) { pointerPress = target.gameObject };
            // ExecuteHierarchy walks from the target up through its parents to the first
            // pointer-down handler, so tapping a child such as a Text still reaches its button.
            ExecuteEvents.ExecuteHierarchy(target.gameObject, data, ExecuteEvents.pointerDownHandler);
            // The same event data must go to Release, which lets the stepper fact keep a button
            // held across Engine.Run.
            return data;
        }

        static void Release(Component target, PointerEventData data)
        {
            ExecuteEvents.ExecuteHierarchy(target.gameObject, data, ExecuteEvents.pointerUpHandler);
            // Up comes before click, in the order a real pointer sends them.
            ExecuteEvents.ExecuteHierarchy(target.gameObject, data, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>
        /// Throws if the child or its Text is missing, which fails the fact.
        /// </summary>
        static string TextOf(Component c, string child) { return c.transform.Find(child).GetComponent<Text>().text; }

        static DateItemRenderer Day(DateChooser chooser, int day, bool gray = false)
        {
            // gray tells the other month's cells apart from this month's: February 2024 has two
            // cells with day 1, and gray true picks the 1 March one. First throws when no cell
            // matches.
            return chooser.GetComponentsInChildren<DateItemRenderer>().First(d => d.day == day && d.gray == gray);
        }

        static List<MenuListOption> Items(params string[] labels)
        {
            // The factory is fed the labels with the "{0}" format, and only each label is kept to
            // build a fresh MenuListOption.
            return ObjectUtils.menuOptionsFactory(labels, "{0}").Select(o => new MenuListOption(o.label)).ToList();
        }

        [Fact]
        public void AlertOnTheTipLayerAnswersWithItsButtonAndCheckBox()
        {
            Start();
            var answers = new List<int>();
            // answers.Add is the answer handler, so each answer's flag set is appended in order.
            var alert = Alert.Create("Quit?", answers.Add, Alert.YES | Alert.NO | Alert.CHECK);
            Assert.Same(LayerManager.GetInstance().GetLayer(LayerType.LAYER_TIP.ToString()).transform, alert.transform.parent);
            // btnOK is not among the flags passed, and the test expects it hidden.
            Assert.False(alert.transform.Find("btnOK").gameObject.activeSelf);
            Assert.Equal("Quit?", TextOf(alert, "content"));
            Click(alert, "btnYes");
            Engine.Step(0.02f);
            // Unity's == reports a destroyed object as null, so this checks that the alert closed
            // itself after the click and one frame.
            Assert.True(alert == null);

            alert = Alert.Create("Quit?", answers.Add, Alert.YES | Alert.NO | Alert.CHECK);
            // The first answer carries CHECK although its box was never touched, while this alert
            // has its box clicked and answers NO alone, so the box starts ticked and a click
            // clears it.
            Click(alert, "checkbox");
            Click(alert, "btnNo");
            Engine.Step(0.02f);
            // Made without flags, this alert still offers btnCancel and answers CANCEL.
            Click(Alert.Create("Save?", answers.Add), "btnCancel");
            Assert.Equal(new[] { Alert.YES | Alert.CHECK, Alert.NO, Alert.CANCEL }, answers);
        }

        [Fact]
        public void DatePickedFromTheMonthGridSingleThenMultiple()
        {
            Start();
            var chooser = Host.WidgetScene.DateChooser();
            chooser.SetDisplayTime(2024, 2);
            Engine.Step(0.02f);
            // Six weeks from Sunday 28 January to Saturday 9 March; the template cell is hidden.
            var cells = chooser.GetComponentsInChildren<DateItemRenderer>();
            // Worked: 1 February 2024 is a Thursday, so cells 0 to 3 hold 28 to 31 January, the 29
            // February days follow, and 9 March days fill the grid to 42.
            Assert.Equal(42, cells.Length);
            Assert.Equal(new[] { 28, 1, 9 }, new[] { cells[0].day, cells[4].day, cells[41].day });
            Assert.Equal("2024年2月", TextOf(chooser, "dayText"));

            int changes = 0;
            // Counts every change: taps on 15 and 16 in single mode, then 20, 22 and the tap that
            // drops 16, five in all.
            chooser.onDateSelectChanged = () => changes++;
            Tap(Day(chooser, 15));
            Tap(Day(chooser, 16));
            // In single mode a new tap moves the selection, leaving 15 unselected.
            Assert.False(Day(chooser, 15).selected);
            Assert.Equal(Color.green, Day(chooser, 16).GetComponent<Image>().color);
            Assert.Equal(new DateTime(2024, 2, 16), chooser.currentSelect);

            chooser.multipleSelect = true;
            Tap(Day(chooser, 20));
            Tap(Day(chooser, 22));
            // Tapping 16 again in multiple mode takes it out, leaving 20 and 22.
            Tap(Day(chooser, 16));
            Assert.Equal(new[] { 20, 22 }, chooser.currentSelects.Select(d => d.Day));
            Assert.Equal(5, changes);
        }

        [Fact]
        public void YearAndMonthButtonsTurnTheCalendarWithinItsYears()
        {
            Start();
            var chooser = Host.WidgetScene.DateChooser();
            chooser.SetDisplayTime(2024, 12);
            // December 2024 plus a year is December 2025.
            Click(chooser, "btnIncYear");
            Assert.Equal(2025, chooser.displayYear);
            Click(chooser, "btnDecYear");
            Click(chooser, "btnDecYear");
            // Two years back gives December 2023, and the next month crosses into January 2024.
            Click(chooser, "btnNext");
            Assert.Equal((2024, 1), (chooser.displayYear, chooser.displayMonth));
            Click(chooser, "btnPre");
            // Once btnPre has gone back to December 2023, this cap leaves the calendar where it is
            // on both the next year and the next month, since each would land in 2024.
            chooser.maxYear = 2023;
            Click(chooser, "btnIncYear");
            Click(chooser, "btnNext");
            Engine.Step(0.02f);
            Assert.Equal("2023年12月", TextOf(chooser, "dayText"));
        }

        [Fact]
        public void HolidaysRangesAndOtherMonthsDaysTakeNoClick()
        {
            Start();
            var chooser = Host.WidgetScene.DateChooser();
            chooser.SetDisplayTime(2024, 2);
            // 0 and 6 mark Sunday and Saturday, the grid's first and last columns.
            chooser.holidays = new[] { 0, 6 };
            chooser.renderRanges = new[] { new DateRange(DateTime.MinValue, new DateTime(2024, 2, 20), new DateTime(2024, 2, 22)) };
            Engine.Step(0.02f);
            // The 19th is open, so this tap takes the selection that the later taps must not move.
            Tap(Day(chooser, 19));
            // Saturday 3, Sunday 4, 21 in the range, and 1 March at the grid's end: the disabled
            // cells' buttons don't take the selection, so it still holds the 19th's cell.
            foreach (var day in new[] { Day(chooser, 3), Day(chooser, 4), Day(chooser, 21), Day(chooser, 1, true) })
                Tap(day);
            // A day inside the range is drawn gray.
            Assert.Equal(Color.gray, Day(chooser, 21).GetComponent<Image>().color);
            Assert.True(Day(chooser, 19).selected);
            Assert.Equal(new DateTime(2024, 2, 19), chooser.currentSelect);
        }

        [Fact]
        public void RangeDateAtMidnightAfterTheMonthLeavesItsFirstDayOpen()
        {
            Start();
            var chooser = Host.WidgetScene.DateChooser();
            chooser.SetDisplayTime(2024, 2);
            // Only the first date is set, to midnight on 1 March, just past February's end.
            chooser.renderRanges = new[] { new DateRange(new DateTime(2024, 3, 1), DateTime.MinValue, DateTime.MinValue) };
            Engine.Step(0.02f);
            // The test expects 1 February to stay enabled, so a range starting at that instant
            // covers no February day.
            Assert.True(Day(chooser, 1).active);
        }

        [Fact]
        public void MenuItemClickedReachesTheHandlerWhateverWasSelectedBefore()
        {
            Start();
            var menu = Host.WidgetScene.MenuList();
            var clicks = new List<(int, object)>();
            // Records each click's index and its option's data.
            menu.onItemClickHandler = (index, option) => clicks.Add((index, ((MenuListOption)option).optionData));
            var options = Items("Start", "Stop");
            // The spacer takes index 2 in the options list, which is why Quit reports index 3
            // below.
            options.Add(MenuListOption.spacer(6));
            options.AddRange(Items("Quit"));
            menu.setData(options);

            var rows = menu.GetComponentsInChildren<MenuListItemRenderer>();
            Assert.Equal(new[] { "Start", "Stop", "Quit" }, rows.Select(r => r.GetComponentInChildren<Text>().text));
            // Exactly one separator line is drawn, and the spacer adds no row; the height below
            // sums as 3 × 40 + 2 + 6 + 2 × 10 = 148.
            Assert.Single(menu.GetComponentsInChildren<Image>().Where(i => i.name.StartsWith("line")));
            // Three rows of 40, a separator of 2, the spacer and a margin of 10 above and below.
            Assert.Equal(148, ((RectTransform)menu.transform).rect.height);

            // A row that already holds the EventSystem selection must not stop a tap on another
            // row from reaching the handler.
            EventSystem.current.SetSelectedGameObject(rows[0].gameObject);
            Tap(rows[2]);
            Assert.Equal(new[] { (3, (object)"Quit") }, clicks);
        }

        [Fact]
        public void StepperHeldDownRepeatsUntilReleased()
        {
            Start();
            var stepper = Host.WidgetScene.Stepper();
            var values = new List<float>();
            stepper.onValueChanged = values.Add;
            Engine.Step(0.02f);
            var button = stepper.transform.Find("Button_plus");
            // The press stays down across Engine.Run until Release is sent with the same event
            // data.
            var press = Press(button);
            // Worked: the press reports 2, 0.5 s held reports 3, and 0.6, 0.7, 0.8 and 0.9 s
            // report 4 to 7 before the release at 0.95 s.
            Engine.Run(0.95f);
            Release(button, press);
            // Half a second after the release adds no value, so the repeat has stopped.
            Engine.Run(0.5f);
            Tap(stepper.transform.Find("Button_minus"));
            // On the press, at 0.5 s held, then every 0.1 s; then one step down.
            Assert.Equal(new float[] { 2, 3, 4, 5, 6, 7, 6 }, values);
            // The field shows the last value.
            Assert.Equal("6", stepper.GetComponentInChildren<InputField>().text);
        }

        [Fact]
        public void StepperTypedTextThatIsNoNumberShowsTheValueAgain()
        {
            Start();
            var stepper = Host.WidgetScene.Stepper();
            // Typing is switched on so that the field takes text.
            stepper.inputable = true;
            var field = stepper.GetComponentInChildren<InputField>();
            foreach (var typed in new[] { "abc", "" })
            {
                // Focuses the field before typing, as a user would.
                Tap(field);
                field.text = typed;
                // Ending the edit reads the typed text back; neither letters nor an empty string
                // parse, and the test expects the field to show 1 again.
                field.DeactivateInputField();
                Assert.Equal("1", field.text);
            }
            Assert.Equal(1f, stepper.value);
        }

        [Fact]
        public void SpriteSheetLeftAlignedStartsAtItsTemplateGlyphAsCentredDoes()
        {
            Start();
            var root = new GameObject("Sheet");
            // The root stays inactive while the sheet is added, so the sheet's Awake waits until
            // SetActive(true), by which time the sprites and the glyph child exist.
            root.SetActive(false);
            var sheet = root.AddComponent<SpriteSheet>();
            // Ten blank 20 by 30 sprites with centred pivots, one per digit.
            sheet.sprites = Enumerable.Range(0, 10).Select(_ => Sprite.Create(new Texture2D(20, 30), new Rect(0, 0, 20, 30), new Vector2(0.5f, 0.5f))).ToArray();
            var glyph = new GameObject("digit").AddComponent<SpriteRenderer>();
            glyph.sprite = sheet.sprites[0];
            glyph.transform.SetParent(root.transform, false);
            // The template glyph's own place, which both alignments must keep for a one-digit
            // number.
            glyph.transform.localPosition = new Vector3(50, 5, 0);
            root.SetActive(true);
            sheet.SetIntData(7, AlignType.CENTER);
            Assert.Equal(new Vector3(50, 5, 0), glyph.transform.localPosition);
            // The call without an alignment uses the sheet's default, and the single glyph must
            // stay at the template's place just as with CENTER.
            sheet.SetIntData(7);
            Assert.Equal(new Vector3(50, 5, 0), glyph.transform.localPosition);
        }

        [Fact]
        public void PagerTurnsPagesAndStopsOrWrapsAtTheEnds()
        {
            Start();
            var pager = Host.WidgetScene.Pager();
            var pages = new List<int>();
            pager.onPageChange = pages.Add;
            // Starts on page 0 of 3, and each page reported through onPageChange is recorded.
            pager.setPage(0, 3);
            Click(pager, "Button_minus");
            Click(pager, "Button_last");
            Click(pager, "Button_minus");
            Assert.Equal("3/3", TextOf(pager, "Page_text"));
            // From here the buttons may wrap past the ends, and the pages from both phases are
            // checked together below.
            pager.rewindable = true;
            Click(pager, "Button_minus");
            Click(pager, "Button_plus");
            Assert.Equal(new[] { 1, 2, 0, 2 }, pages);
        }

        [Fact]
        public void ListScrolledToItsEndShowsTheLastItemWhole()
        {
            Start();
            var list = Host.WidgetScene.ScrollList(false);
            list.setData(Enumerable.Range(0, 20).Select(i => new MenuListOption("Item " + i)).ToList());
            Engine.Step(0.02f);
            var content = list.transform.Find("Viewport/Content");
            // Twenty items get only seven row renderers, so the rows are reused for different
            // items as the list scrolls.
            Assert.Equal(7, content.GetComponentsInChildren<MenuListItemRenderer>().Length);

            // A wheel delta far larger than the content scrolls as far as the list allows.
            var wheel = new PointerEventData(EventSystem.current) { scrollDelta = new Vector2(0, -5000) };
            ExecuteEvents.ExecuteHierarchy(list.gameObject, wheel, ExecuteEvents.scrollHandler);
            Engine.Step(0.02f);
            // Item 19's top in viewport terms is its y plus the content's y, and subtracting the
            // row height gives its bottom, compared to 2 decimal places.
            var last = content.GetComponentsInChildren<MenuListItemRenderer>().Single(r => r.GetComponentInChildren<Text>().text == "Item 19");
            // Its bottom edge (rows are 50 high) on the 300 high viewport's bottom.
            Assert.Equal(-300f, last.transform.localPosition.y + content.localPosition.y - 50, 2);
        }

        [Fact]
        public void HorizontalListBringsTheAskedItemToItsStart()
        {
            Start();
            var list = Host.WidgetScene.ScrollList(true);
            list.setData(Enumerable.Range(0, 20).Select(i => new MenuListOption("Item " + i)).ToList());
            Engine.Step(0.02f);
            list.showOptionAt(5);
            Engine.Step(0.02f);
            var content = list.transform.Find("Viewport/Content");
            var row = content.GetComponentsInChildren<MenuListItemRenderer>().Single(r => r.GetComponentInChildren<Text>().text == "Item 5");
            // The row's x plus the content's x places item 5's start at the viewport's start,
            // compared to 2 decimal places.
            Assert.Equal(0f, row.transform.localPosition.x + content.localPosition.x, 2);
        }

        [Fact]
        public void TabSwitchedByAClickTakesTheSelectedStyle()
        {
            Start();
            var tabs = Host.WidgetScene.Tabbar();
            var changes = new List<(int, int)>();
            // Records each change as the new index and the one before it.
            tabs.onSelectedChanged = (now, before) => changes.Add((now, before));
            // Setting the names builds one toggle per name.
            tabs.TabNames = new[] { "Games", "Prizes", "Help" };
            var toggles = tabs.GetComponentsInChildren<Toggle>();
            Assert.Equal(new[] { "Games", "Prizes", "Help" }, toggles.Select(t => t.GetComponentInChildren<Text>().text));

            Tap(toggles[2]);
            Assert.Equal(2, tabs.Selected);
            // The first change goes from tab 0, the one selected once the names were set, to tab
            // 2.
            Assert.Equal((2, 0), changes[0]);
            Assert.Equal(new[] { false, false, true }, toggles.Select(t => t.isOn));
            // The chosen tab's label turns bold, while the others stay normal.
            Assert.Equal(new[] { FontStyle.Normal, FontStyle.Bold }, new[] { toggles[0], toggles[2] }.Select(t => t.GetComponentInChildren<Text>().fontStyle));
        }
    }
}
