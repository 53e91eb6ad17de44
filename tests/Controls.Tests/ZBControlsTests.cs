/*
 * Tests the ZBCommonControls widgets by calling their protected handlers through small subclasses,
 * on controls shown on throwaway forms. It covers toolbar style sharing, button dialog results,
 * the image combo box list, key filtering in ZBTextBox, the DateUpDown time editor,
 * ZBDateTimePicker entry and calendar, and the Mes month view. Paint renders a control to a
 * bitmap, either to check a colour or only to show that drawing does not throw. Each test ends by
 * disposing the form it reaches through FindForm.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Utils;
using Xunit;
using ZBCommonControls;

namespace Controls.Tests
{
    public class ZBControlsTests
    {
        // Keys and clicks go through the protected handlers the message loop calls.
        class Clicker : Control { public void On(Control c) { InvokeOnClick(c, EventArgs.Empty); } }
        class Btn : ZBCommonControls.Button { public void Key(Keys k) { OnKeyDown(new KeyEventArgs(k)); } }
        class Combo : ZBCommonControls.ComboBox
        {
            public bool HasError { get { return Error; } }
            public void Key(Keys k) { OnKeyDown(new KeyEventArgs(k)); }
        }
        class Box : ZBTextBox
        {
            /// <summary>
            /// control_KeyPress is called directly and its event args returned, so a test can read
            /// Handled and any replaced KeyChar.
            /// </summary>
            public KeyPressEventArgs Key(char c) { var e = new KeyPressEventArgs(c); control_KeyPress(this, e); return e; }
        }
        class Time : DateUpDown
        {
            public void Key(Keys k) { OnKeyDown(new KeyEventArgs(k)); }
            public void Type(string s) { foreach (char c in s) OnKeyPress(new KeyPressEventArgs(c)); }
            /// <summary>
            /// Moves, presses and releases 10 pixels in from the right edge, over the spin buttons,
            /// with y choosing where on them; y 5 steps the field up in the test below.
            /// </summary>
            public void Spin(int y)
            {
                OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, Width - 10, y, 0));
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, Width - 10, y, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, Width - 10, y, 0));
            }
        }
        class Picker : ZBDateTimePicker
        {
            public void Key(Keys k) { OnKeyDown(new KeyEventArgs(k)); }
            public void Type(string s) { foreach (char c in s) OnKeyPress(new KeyPressEventArgs(c)); }
        }

        /// <summary>
        /// Showing the control on a new form gives it a handle and a parent; the form is reached
        /// later through FindForm.
        /// </summary>
        static T OnForm<T>(T c) where T : Control
        {
            var f = new Form();
            f.Controls.Add(c);
            f.Show();
            return c;
        }

        /// <summary>
        /// Renders the whole control with DrawToBitmap and returns one pixel; the bitmap is
        /// disposed before returning.
        /// </summary>
        static Color Paint(Control c, int x, int y)
        {
            using (var b = new Bitmap(c.Width, c.Height))
            {
                c.DrawToBitmap(b, new Rectangle(0, 0, c.Width, c.Height));
                return b.GetPixel(x, y);
            }
        }

        [Fact]
        public void Toolbar_SharesItsStylesWithItsButtons()
        {
            var bar = OnForm(new Toolbar());
            var b = new ZBCommonControls.Button { Text = "Uno" };
            bar.Controls.Add(b);
            // The button holds the bar's own style instance, and a style assigned to the bar later
            // reaches the button too.
            Assert.Same(bar.StyleNormal, b.StyleNormal);
            Assert.False(b.Selectable);
            var over = new StyleButtonProperty { BorderColor = Color.Red };
            bar.StyleOver = over;
            Assert.Same(over, b.StyleOver);
            bar.FindForm().Dispose();
        }

        [Fact]
        public void Button_GivesItsDialogResultToTheFormAndEscapeOffAForm()
        {
            var b = new Btn { DialogResult = DialogResult.OK };
            // Escape is sent before the button has any form and must not throw.
            b.Key(Keys.Escape);
            OnForm(b).PerformClick();
            Assert.Equal(DialogResult.OK, b.FindForm().DialogResult);
            b.FindForm().Dispose();
        }

        [Fact]
        public void ComboBox_ListPicksByKeyAndShowsError()
        {
            var cb = OnForm(new Combo { Width = 150 });
            var img = new Bitmap(16, 16);
            cb.AddSeparator(Color.LightBlue, "Colores");
            cb.AddItem("Rojo", "R", img);
            cb.AddItem("Verde", "V");
            cb.DroppedDown = true;
            // The drop-down list is a separate form owned by the combo's form.
            var list = (DropDownContainer)cb.FindForm().OwnedForms[0];
            Assert.True(list.Visible);
            Assert.IsType<SeparatorItem>(list.Control.Items[0]);
            Assert.Same(img, ((ImageComboItem)list.Control.Items[1]).Image);
            // Down lands on Rojo, the first item after the separator at index 0.
            cb.Key(Keys.Down);
            Assert.Equal("R", cb.SelectedKey);
            list.Control.SelectedIndex = 2;
            new Clicker().On(list.Control);
            Assert.Equal("Verde", cb.Text);
            Assert.False(list.Visible);
            cb.SetError("Elija un color");
            Assert.True(cb.HasError);
            cb.SelectItem("R");
            // Indexes count the separator, so R sits at 1; selecting an item clears the error.
            Assert.Equal(1, cb.SelectedIndex);
            Assert.False(cb.HasError);
            cb.AddItem("Azul");
            // A second Azul with the default key must be refused as a duplicate; the count of 4 is
            // the separator plus three items.
            Assert.Throws<ArgumentException>(() => cb.AddItem("Azul"));
            Assert.Equal(4, cb.ItemCount); // a refused key leaves the list as it was
            cb.FindForm().Dispose();
        }

        [Fact]
        public void ZBTextBox_FiltersKeysAndShowsErrorStyle()
        {
            var t = OnForm(new Box { DataType = TypeAllowed.IntegerOnly, Width = 120, Height = 21 });
            Assert.False(t.Key('7').Handled);
            Assert.True(t.Key('a').Handled);
            t.DataType = TypeAllowed.Decimal;
            t.Text = "3";
            // In Decimal mode a dot is turned into a comma, and once the text holds a comma any
            // further separator is swallowed.
            Assert.Equal(',', t.Key('.').KeyChar);
            t.Text = "3,5";
            Assert.True(t.Key('.').Handled);
            t.DataType = TypeAllowed.FileName;
            Assert.True(t.Key('/').Handled);
            Assert.False(t.Key('a').Handled);
            t.StyleError.BackColor = Color.MistyRose;
            t.SetError("Nombre no válido");
            Assert.True(t.HasError);
            // The error state hides the child control, so the pixel painted at 10,10 shows the
            // StyleError background.
            Assert.False(t.Controls[0].Visible);
            Assert.Equal(Color.MistyRose.ToArgb(), Paint(t, 10, 10).ToArgb());
            t.Text = "datos";
            Assert.False(t.HasError);
            t.FindForm().Dispose();
        }

        [Fact]
        public void DateUpDown_KeysSpinButtonsNullAndLongHours()
        {
            var d = OnForm(new Time { Width = 100, IsNullable = true, NullValueString = "--:--:--" });
            d.Value = new TimeSpan(9, 30, 0);
            // Typing into the first field replaces the hours: 9:30 becomes 12:30:00.
            d.Type("12");
            Assert.Equal("12:30:00", d.Text);
            d.Key(Keys.Right);
            d.Key(Keys.Up);
            d.Spin(5);
            // Right moves to the minutes, Up makes 31 and the spin click at y 5 makes 32.
            Assert.Equal(new TimeSpan(12, 32, 0), d.Value);
            // This click's result is overwritten by the Value assignment below, so only the click
            // path is exercised.
            d.Spin(15);
            d.Key(Keys.Left);
            d.Value = new TimeSpan(23, 31, 0);
            d.Key(Keys.Up);
            // Up on the hours of 23:31 wraps round to 00.
            Assert.Equal("00:31:00", d.Text);
            d.Key(Keys.Delete);
            Assert.True(d.IsNull);
            Assert.Equal("--:--:--", d.Text);
            Assert.Equal(string.Empty, d.ValueString);
            // Typing into a null value starts from zero, so 7 gives 07:00:00.
            d.Type("7");
            Assert.Equal("07:00:00", d.Text);
            d.NotNullFormat = "hhh:mm";
            d.Type("30");
            d.Key(Keys.Up);
            // With the three-digit hour format the value may go past 24 hours; the assertions
            // expect 731 hours shown as 731:00.
            Assert.Equal(TimeSpan.FromHours(731), d.Value);
            Assert.Equal("731:00", d.Text);
            d.FindForm().Dispose();
        }

        [Fact]
        public void ZBDateTimePicker_EntryCalendarAndLimits()
        {
            var p = OnForm(new Picker { Width = 120, MinDate = new DateTime(2020, 1, 1), MaxDate = new DateTime(2025, 12, 31) });
            p.Value = new DateTime(2024, 3, 15);
            p.Type("7");
            p.Key(Keys.Right);
            p.Type("12");
            // Day then month typed over 15 March 2024 give 7 December 2024, shown as 07/12/2024.
            Assert.Equal("07/12/2024", p.Text);
            p.Key(Keys.Right);
            p.Type("2030");
            // The year 2030 lies past MaxDate, so the value stays at 7 December 2024.
            Assert.Equal(new DateTime(2024, 12, 7), p.Value);
            p.Value = new DateTime(2024, 2, 29);
            p.Type("2023");
            // 29 February does not exist in 2023, so the day is cut to the 28th.
            Assert.Equal(new DateTime(2023, 2, 28), p.Value);
            p.Value = new DateTime(2019, 5, 5);
            // A value below MinDate is raised to MinDate.
            Assert.Equal(new DateTime(2020, 1, 1), p.Value);

            // A click on the 20th in the open calendar picks it and closes the calendar.
            p.DroppedDown = true;
            // The calendar is a private field and OnMouseDown is protected, so both are reached by
            // reflection.
            var cal = (Control)typeof(ZBDateTimePicker).GetField("calendar", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p);
            // Day d sits at the weekday offset of 1 January 2020 plus d - 1; that date was a
            // Wednesday, so with Monday first the offset is 2 and day 20 is cell 21, column 0, row
            // 3.
            int cell = ((int)new DateTime(2020, 1, 1).DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7 + 19;
            // The click assumes 24 by 18 pixel cells, a 1 pixel left margin, a 24 pixel top and
            // one header row, aiming at the cell's centre: for cell 21 that is x 13, y 105.
            var click = new MouseEventArgs(MouseButtons.Left, 1, 1 + cell % 7 * 24 + 12, 24 + (cell / 7 + 1) * 18 + 9, 0);
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cal, new object[] { click });
            Assert.Equal(new DateTime(2020, 1, 20), p.Value);
            Assert.False(p.DroppedDown);

            // Narrower than its text and focused on the year, it still paints.
            p.Width = 50;
            p.Focus();
            // Two Right presses move the focus from the day field to the year.
            p.Key(Keys.Right);
            p.Key(Keys.Right);
            Assert.True(p.Focused);
            Paint(p, 1, 1);
            p.FindForm().Dispose();
        }

        [Fact]
        public void Mes_ColoursDaysAndCollectsClicks()
        {
            var m = OnForm(new Mes());
            m.Year = 2024;
            m.AddCalendarModification(new DayInfo { Date = "20240305", EventId = "07" });
            m.AddCalendarModification(new DayInfo { Date = "20240306", VariantId = "V1" });
            m.AddCalendarModification(new DayInfo { Date = "20240307", DayTypeId = "4" });
            // Month moves away and back after the entries are added; the checks then find them on
            // the March cells, index 4 being 5 March.
            m.Month = 2;
            m.Month = 3;
            Assert.Equal(31, m.MonthDays.Count);
            Assert.Equal("Inc. 07", m.MonthDays[4].Event.Text);
            // Each kind of entry gets its own colour: event, variant, and day type 4.
            Assert.Equal(Color.FromArgb(160, 220, 220), m.MonthDays[4].BackColor);
            Assert.Equal(Color.FromArgb(220, 220, 160), m.MonthDays[5].BackColor);
            Assert.Equal(Color.FromArgb(255, 192, 192), m.MonthDays[6].BackColor);
            int selected = 0;
            m.DaySelected += (s, e) => selected++;
            m.ColorSelection = Color.Gold;
            var click = new Clicker();
            click.On(m.MonthDays[9]);
            click.On(m.MonthDays[10]);
            // Clicks toggle: 10 March is selected, 11 March added, and 10 March clicked again
            // drops out, while DaySelected fires on all three clicks.
            click.On(m.MonthDays[9]);
            Assert.Equal(3, selected);
            Assert.Equal(new[] { m.MonthDays[10] }, m.SelectedDays);
            Assert.Equal(Color.Gold, m.MonthDays[10].BackColor);
            // A deselected day goes back to its ColorMark.
            Assert.Equal(m.MonthDays[9].ColorMark, m.MonthDays[9].BackColor);
            // Only the three added entries count as modified; the clicks add none.
            Assert.Equal(3, m.GetModifiedDays().Count);
            m.Month = 4; // the cell that showed 5 March now shows 9 April, which has no entry
            Assert.Equal(string.Empty, m.MonthDays[8].Event.Text);
            m.FindForm().Dispose();
        }
    }
}
