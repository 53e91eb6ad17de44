/*
 * Pairs an entry check with an exit check; assigning an Entry whose state is Exit also stores that
 * same object as Exit, and EmployeeId reads from Entry, so Entry must be set first.
 */
using CommonData;

namespace Utils
{
    public class MatchedCheck
    {
        SingleCheck _entry;
        SingleCheck _exit;

        public SingleCheck Entry
        {
            set
            {
                _entry = value;
                if (_entry.State == CommonData.Enterprise.InOutState.Exit)
                {
                    _exit = _entry;
                }
            }
            get { return _entry; }
        }

        public SingleCheck Exit
        {
            set { _exit = value; }
            get { return _exit; }
        }

        public string EmployeeId
        {
            get { return Entry.EmployeeId; }
        }
    }
}
