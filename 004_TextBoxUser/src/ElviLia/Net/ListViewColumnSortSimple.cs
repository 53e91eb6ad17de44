/*
 * Compares two ListViewItems by the text of the subitem at ColumnIndex so a ListView can sort on
 * that column. Sorting picks ascending, descending or no order, and the defaults are the first
 * column, ascending.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace TextBoxUser.ElviLia.Net {
    public class ListViewColumnSortSimple : System.Collections.IComparer {
        public int ColumnIndex;
        public SortOrder Sorting;

        public ListViewColumnSortSimple() {
            ColumnIndex = 0;
            Sorting = SortOrder.Ascending;
        }

        //implementaci¢n de la interface
        public virtual int Compare(System.Object a, System.Object b) {
            int result = default(int);
            int resultInverso = default(int);
            string valorSubItemA = ((ListViewItem)a).SubItems[ColumnIndex].Text;
            string valorSubItemB = ((ListViewItem)b).SubItems[ColumnIndex].Text;

            // Sets what is returned when A sorts before B and when it sorts after: ascending gives
            // -1 and 1, descending swaps them, and None makes every pair equal.
            switch (Sorting) {
            case SortOrder.Ascending:
                resultInverso = -1;
                result = 1;
                break;
            case SortOrder.Descending:
                resultInverso = 1;
                result = -1;
                break;
            case SortOrder.None:
                resultInverso = 0;
                result = 0;
                break;
            }

            // This is a case-sensitive VB string comparison, so "abc" against "abd" returns -1
            // when ascending.
            if (Operators.CompareString(valorSubItemA, valorSubItemB, false) < 0)
                return resultInverso;
            else if (Operators.CompareString(valorSubItemA, valorSubItemB, false) == 0)
                return 0;
            else
                return result;
        }
    }
}
