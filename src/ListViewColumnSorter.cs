/*
 * Holds the column index and direction of a list view sort; -1 together with SortOrder.None means
 * that no column has been sorted yet.
 */
using System.Windows.Forms;

namespace ECULogger
{
    class ListViewColumnSorter
    {
        private int m_sortedcolumn;
        private SortOrder m_sortdirection;

        public ListViewColumnSorter()
        {
            m_sortedcolumn = -1;
            m_sortdirection = SortOrder.None;
        }

        public int SortColumn
        {
            get { return m_sortedcolumn; }
            set { m_sortedcolumn = value; }
        }
        public SortOrder Order
        {
            get { return m_sortdirection; }
            set { m_sortdirection = value; }
        }
    }
}
