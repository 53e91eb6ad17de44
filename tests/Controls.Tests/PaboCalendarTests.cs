/*
 * Drives ZBUpDown through its protected key handlers on a shown form: typed digits change only the
 * text until Return commits them within MinValue and MaxValue, arrow keys step the text, and a
 * control narrower than its text must still paint.
 */
using System.Drawing;
using System.Windows.Forms;
using Pabo.Calendar;
using Xunit;

namespace Controls.Tests
{
    public class PaboCalendarTests
    {
        /// <summary>
        /// Exposes OnKeyDown and OnKeyPress so keys can be sent without a message loop.
        /// </summary>
        class UpDown : ZBUpDown
        {
            public void Key(Keys k) { OnKeyDown(new KeyEventArgs(k)); }
            public void Type(string s) { foreach (char c in s) OnKeyPress(new KeyPressEventArgs(c)); }
        }

        [Fact]
        public void ZBUpDown_TypedAndStepsHeldToLimits()
        {
            var f = new Form();
            var u = new UpDown { MinValue = 10, MaxValue = 100, Width = 60 };
            f.Controls.Add(u);
            f.Show();
            u.Value = 50;
            u.Type("7");
            Assert.Equal("7", u.Text);
            Assert.Equal(50, u.Value);
            // Return commits the typed 7, which is below MinValue and becomes 10.
            u.Key(Keys.Return);
            Assert.Equal(10, u.Value);
            u.Key(Keys.Up);
            u.Key(Keys.Return);
            Assert.Equal(11, u.Value);
            u.Type("99");
            u.Key(Keys.Up);
            u.Key(Keys.Up);
            // Steps may carry the text past MaxValue: 99 stepped up twice reads 101, and Return
            // clamps it to 100.
            Assert.Equal("101", u.Text);
            u.Key(Keys.Return);
            Assert.Equal(100, u.Value);
            u.Type("45");
            u.Key(Keys.Back);
            Assert.Equal("4", u.Text);

            // Narrower than its text it still paints.
            u.Width = 20;
            using (var b = new Bitmap(20, u.Height))
                u.DrawToBitmap(b, new Rectangle(0, 0, 20, u.Height));
            f.Dispose();
        }
    }
}
