using System;
using System.Windows.Forms;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;

namespace TextBoxUser.ElviLia.Net {
    public class ListViewFind : ListView {
        private const int LVM_FIRST = 0x1000;
        /// <summary>
        /// LVM_FINDITEM is 0x1000 + 13.
        /// </summary>
        private const int LVM_FINDITEM = LVM_FIRST + 13;
        [Flags]
        public enum FindItemFlags : int {
            FullString = 2,
            StartsWith = 8,
            ContSearching = 32
        }
        [DllImportAttribute("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int msg, int iStart, ref tagLVFINDINFO plvfi);
        public ListViewFind() {
        }
        /// <summary>
        /// Returns the index of the matching item, or -1 when none matches; searching starts from
        /// the beginning.
        /// </summary>
        public int FindItem(string buscar) {
            return FindItem((string)buscar, FindItemFlags.FullString, -1);
        }
        public int FindItem(string buscar, FindItemFlags flags) {
            return FindItem((string)buscar, flags, -1);
        }
        public int FindItem(

        string buscar, FindItemFlags flags, int iStart) {
            // Mono's ListView does not answer LVM_FINDITEM (its user32 SendMessage returns 0), so
            // the ListView's own search does the job: whole text or its start, ignoring case.
            // iStart of -1 searches from the first item; otherwise the search begins after that
            // index, and ContSearching goes on from the first item when nothing follows.
            bool prefix = (flags & FindItemFlags.StartsWith) != 0;
            ListViewItem item = iStart + 1 < Items.Count ? FindItemWithText(buscar, false, iStart + 1, prefix) : null;
            if (item == null && (flags & FindItemFlags.ContSearching) != 0 && Items.Count > 0)
                item = FindItemWithText(buscar, false, 0, prefix);
            return item == null ? -1 : item.Index;
        }
        private struct tagLVFINDINFO {
            public FindItemFlags flags;
            public string psz;
            public int lParam;
            public int pt;
            public int vkDirection;
        }
        public void UnSelectAll() {
            // Walks backwards because each deselection shrinks SelectedIndices while the loop
            // runs.
            for (int I = SelectedIndices.Count - 1; I >= 0; I--)
                Items[SelectedIndices[I]].Selected = false;
        }
    }
}
