/*
 * Tests the custom input controls by calling their protected key, enter, leave and validate
 * handlers directly through small subclasses, then reading the result from the text, the Valido
 * flag and the private ErrorP error provider. Each control sits on a shown form that the test
 * disposes at its end. Also covers ListViewFind sorting and searching, and event forwarding from
 * the fingerprint engine to the AxZKFPEngX wrapper.
 */
using System.Reflection;
using System.Windows.Forms;
using AxZKFPEngXControl;
using TextBoxUser.ElviLia.Net;
using ZKFPEngXControl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Controls.Tests
{
    public class TextBoxUserTests
    {
        // Keys reach the boxes through their protected handlers, as the form's message loop would call them.
        class User : TextBoxUser.ElviLia.Net.TextBoxUser
        {
            /// <summary>
            /// Returns Handled: true means the box consumed the key, so it is not typed as is.
            /// </summary>
            public bool Key(char c) { var e = new KeyPressEventArgs(c); OnKeyPress(e); return e.Handled; }
            public void Validate() { OnValidated(System.EventArgs.Empty); }
            /// <summary>
            /// The error text lives in the base class's private ErrorP provider.
            /// </summary>
            public string Error { get { return ((ErrorProvider)typeof(TextBoxUser.ElviLia.Net.TextBoxUser).GetField("ErrorP", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this)).GetError(this); } }
        }
        class Hora : TextBoxHora
        {
            public bool Key(char c) { var e = new KeyPressEventArgs(c); OnKeyPress(e); return e.Handled; }
            public void Leave() { OnLeave(System.EventArgs.Empty); }
            public void Enter() { OnEnter(System.EventArgs.Empty); }
            public string Error { get { return ((ErrorProvider)typeof(TextBoxHora).GetField("ErrorP", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this)).GetError(this); } }
        }

        /// <summary>
        /// A shown form gives the control a handle, which focus, validation and the error provider
        /// need.
        /// </summary>
        static T OnForm<T>(T c) where T : Control
        {
            var f = new Form();
            f.Controls.Add(c);
            f.Show();
            return c;
        }

        [Fact]
        public void TextBoxUser_DigitsDecimalsAndBlank()
        {
            var t = OnForm(new User { SoloDigitos = true });
            Assert.False(t.Key('5'));
            Assert.True(t.Key('a'));
            Assert.Equal("Este campo solo permite valores numéricos", t.Error);
            t.PermitirDecimales = true;
            t.Text = "12";
            // The first '.' becomes the separator in "12,"; the second is swallowed, so at most
            // one separator.
            Assert.True(t.Key('.'));
            Assert.True(t.Key('.'));
            Assert.Equal("12,", t.Text);
            t.Text = "  ";
            t.Validate();
            Assert.False(t.Valido);
            Assert.Equal("Este campo no puede estar en blanco", t.Error);
            t.Text = "";
            // Enter on an empty box reports the blank error too.
            Assert.True(t.Key('\r'));
            Assert.Equal("Este campo no puede estar en blanco", t.Error);
            t.FindForm().Dispose();
        }

        [Fact]
        public void TextBoxHora_FormatsAndChecksTime()
        {
            var h = OnForm(new Hora());
            Assert.True(h.Key('a'));
            Assert.False(h.Key('7'));
            h.Text = "0930";
            // Entering shows the digits without the colon; leaving formats them as 09:30.
            h.Enter();
            Assert.Equal("0930", h.Text);
            h.Leave();
            Assert.Equal("09:30", h.Text);
            Assert.True(h.Valido);
            h.Enter();
            Assert.Equal("0930", h.Text);
            // 24 and 60 are out of range, so leaving marks it invalid but Enter still shows the
            // raw digits.
            h.Text = "2460";
            h.Leave();
            Assert.False(h.Valido);
            Assert.Equal("Formato de Hora Incorrecto", h.Error);
            h.Enter();
            Assert.Equal("2460", h.Text);
            h.Text = "abcd";
            h.Leave();
            Assert.False(h.Valido);
            h.FindForm().Dispose();
        }

        [Fact]
        public void ListView_SortsByColumnFindsAndUnselects()
        {
            var lv = OnForm(new ListViewFind { View = View.Details });
            lv.Columns.Add("Nombre");
            lv.Columns.Add("Código");
            foreach (var r in new[] { "Berta|2", "Ana|3", "Bernardo|1" })
                lv.Items.Add(new ListViewItem(r.Split('|')));
            lv.ListViewItemSorter = new ListViewColumnSortSimple { ColumnIndex = 1, Sorting = SortOrder.Descending };
            lv.Sort();
            // Sorting column 1 descending orders codes 3, 2, 1.
            Assert.Equal(new[] { "Ana", "Berta", "Bernardo" }, new[] { lv.Items[0].Text, lv.Items[1].Text, lv.Items[2].Text });
            Assert.Equal(1, lv.FindItem("berta"));
            // Without flags the search is a case-insensitive whole-text match, so the prefix "Ber"
            // finds nothing.
            Assert.Equal(-1, lv.FindItem("Ber"));
            Assert.Equal(1, lv.FindItem("Ber", ListViewFind.FindItemFlags.StartsWith));
            // Starting at index 1, ContSearching wraps to find Ana at 0.
            Assert.Equal(0, lv.FindItem("Ana", ListViewFind.FindItemFlags.FullString | ListViewFind.FindItemFlags.ContSearching, 1));
            lv.Items[0].Selected = lv.Items[2].Selected = true;
            lv.UnSelectAll();
            Assert.Empty(lv.SelectedIndices);
            lv.FindForm().Dispose();
        }

        [Fact]
        public void AxZKFPEngX_EngineEventsReachTheWrapperHandlers()
        {
            var ax = new AxZKFPEngX();
            IZKFPEngXEvents engine = new AxZKFPEngXEventMulticaster(ax);
            object got = null, from = null;
            ax.OnCapture += (s, e) => { from = s; got = e.aTemplate; };
            ax.OnImageReceived += (s, e) => e.aImageValid = false;
            var template = new byte[] { 1, 2, 3 };
            // The multicaster passes the wrapper as sender and the same template object through.
            engine.OnCapture(true, template);
            Assert.Same(ax, from);
            Assert.Same(template, got);
            bool valid = true;
            // A handler's change to the ref argument reaches the engine's variable.
            engine.OnImageReceived(ref valid);
            Assert.False(valid);
        }
    }
}
