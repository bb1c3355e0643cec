/*
 * Pairs a previous and a current snapshot description, both fixed at construction through private
 * setters; either may be null, as nothing checks the values passed in.
 */
namespace Ellavan.ADA.Common.Snapshot
{
    public class SnapshotPairInfo
    {
        private ISnapshotInformation m_previous;
        private ISnapshotInformation m_current;

        public SnapshotPairInfo(ISnapshotInformation previous, ISnapshotInformation current)
        {
            SetPrevious(previous);
            SetCurrent(current);
        }

        public ISnapshotInformation Previous => m_previous;

        private void SetPrevious(ISnapshotInformation value)
        {
            m_previous = value;
        }

        public ISnapshotInformation Current => m_current;

        private void SetCurrent(ISnapshotInformation value)
        {
            m_current = value;
        }
    }
}
