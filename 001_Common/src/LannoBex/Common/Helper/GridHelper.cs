/*
 * Applies one fixed look to DataGridView controls: read-only, cell selection, no row headers and
 * all-cells column sizing. It can also pin the first column of each grid. Both methods accept any
 * number of grids and do nothing for a null array.
 */
using LannoBex.Common.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace LannoBex.Common.Helper
{
    public class GridHelper : Singleton<GridHelper>
    {
        public void InitGrids(params DataGridView[] grids)
        {
            if (grids != null)
            {
                foreach (var grid in grids)
                {
                    // DoubleBuffered is not public on DataGridView, so it is set through
                    // reflection on the non-public instance property.
                    typeof(DataGridView).InvokeMember(
                                "DoubleBuffered",
                                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty,
                                null,
                                grid,
                                new object[] { true }
                                );

                    grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
                    grid.ReadOnly = true;
                    grid.AllowUserToAddRows = false;
                    // Handling the event with ThrowException false keeps a bad cell value from
                    // raising an exception.
                    grid.DataError += (ss, ee) =>
                    {
                        ee.ThrowException = false;
                        ee.Cancel = false;
                    };
                    grid.RowHeadersVisible = false;
                    grid.AllowUserToResizeRows = false;
                    grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
                }
            }
        }
        public void FrozenGrids(params DataGridView[] grids)
        {
            if (grids != null)
            {
                foreach (var grid in grids)
                {
                    for (int i = 0; i < grid.Columns.Count; i++)
                    {
                        // Only index 0 is frozen. Every later column is explicitly unfrozen, so an
                        // earlier freeze on it is cleared.
                        if (0 == i) grid.Columns[i].Frozen = true;
                        else grid.Columns[i].Frozen = false;
                    }
                }
            }
        }

    }

}
