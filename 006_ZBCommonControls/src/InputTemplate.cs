/*
 * Stores an input layout as two parallel lists giving each character position a data type and a
 * group number, so callers can find a group's span and test positions for separators.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZBCommonControls
{
    public class InputTemplate
    {
        /// <summary>
        /// Type and Group must stay the same length; Add and Clear change both together.
        /// </summary>
        List<DataType> Type;
        List<int> Group;

        public InputTemplate() {
            Type = new List<DataType>();
            Group = new List<int>();
        }

        public void Add(DataType type, int group) {
            Type.Add(type);
            Group.Add(group);
        }

        public void Add(DataType type) {
            Add(type, -1);
        }

        public void Clear() {
            Type.Clear();
            Group.Clear();
        }

        public int FindStart(int group) {
            // Returns -1 when the group is absent.
            return Group.IndexOf(group);
        }

        public int FindLength(int start, int group) {
            // Assumes a group's positions are contiguous: with groups [0,0,-1,1,1,1], FindStart(1)
            // is 3 and this gives 6 - 3 = 3.
            int end = Group.LastIndexOf(group) + 1;
            return end - start;
        }

        public bool IsMask(int start) {
            // A negative index and any index past the end count as a fixed separator.
            return start < 0 || start >= Type.Count || Type[start] == DataType.MaskChar;
        }

        public int SelectedGroup(int x) {
            // An out-of-range index throws here.
            return Group[x];
        }

        public DataType SelectedType(int x) {
            // Positions past the end read as MaskChar; a negative index still throws.
            if (x < Type.Count) {
                return Type[x];
            }
            return DataType.MaskChar;
        }
    }
}
