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
            // The native control reads this struct, so the field order must not change.
            tagLVFINDINFO lvfi = default(tagLVFINDINFO);
            lvfi.flags = flags;
            lvfi.psz = buscar;
            // iStart of -1 searches from the first item; otherwise the search begins after that
            // index.
            return SendMessage(Handle, LVM_FINDITEM, iStart, ref lvfi);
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
