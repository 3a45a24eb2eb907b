/*
 * Checks ListViewColumnSorter.Compare on two-column rows with SortColumn 1: "apple" sorts before
 * "Banana" in ascending order and after it in descending order, "ORDER" equals "order", and
 * SortOrder.None makes the pair compare as equal.
 */
using System.Windows.Forms;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;
using Xunit;

namespace Designer.Tests
{
    public class ListViewColumnSorterTests
    {
        private static ListViewItem Row(string first, string second)
        {
            return new ListViewItem(new[] { first, second });
        }

        [Fact]
        public void SortsByTheChosenColumnIgnoringCaseInBothOrders()
        {
            var sorter = new ListViewColumnSorter { SortColumn = 1, Order = SortOrder.Ascending };
            ListViewItem a = Row("z", "apple"), b = Row("a", "Banana");
            Assert.True(sorter.Compare(a, b) < 0);
            Assert.Equal(0, sorter.Compare(Row("x", "ORDER"), Row("y", "order")));

            sorter.Order = SortOrder.Descending;
            Assert.True(sorter.Compare(a, b) > 0);

            sorter.Order = SortOrder.None;
            Assert.Equal(0, sorter.Compare(a, b));
        }
    }
}
