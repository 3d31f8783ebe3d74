/*
 * Paints a one-row DataGridView off screen, using the WDataGridViewColumn_Progress column bound to
 * UploadItem.UploadProgress, then samples pixels to check the bar. Draw builds, binds and renders
 * the grid, and passes out the cell rectangle so each test can pick points relative to that cell.
 */
using MyServer.FileServer;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace BackupsServer.Tests
{
    public class ProgressColumnTests
    {
        private static Bitmap Draw(string progress, out Rectangle cell)
        {
            DataGridView grid = new DataGridView { Width = 300, Height = 100, AutoGenerateColumns = false, RowHeadersVisible = false, AllowUserToAddRows = false };
            grid.Columns.Add(new WDataGridViewColumn_Progress { DataPropertyName = "UploadProgress", Width = 200 });
            // The grid is never placed on a form, so it gets its own BindingContext; without one,
            // setting DataSource produces no rows.
            grid.BindingContext = new BindingContext();
            grid.DataSource = new List<UploadItem> { new UploadItem { UploadProgress = progress } };
            grid.CreateControl();
            // Clearing the current cell keeps selection colours out of the painted row, so sampled
            // pixels show only the column's own drawing.
            grid.CurrentCell = null;
            cell = grid.GetCellDisplayRectangle(0, 0, false);
            Bitmap bitmap = new Bitmap(grid.Width, grid.Height);
            grid.DrawToBitmap(bitmap, new Rectangle(0, 0, grid.Width, grid.Height));
            return bitmap;
        }

        [Fact]
        public void Progress_FiftyFillsHalfTheCell()
        {
            Bitmap bitmap = Draw("50", out Rectangle cell);
            Color bar = Color.FromArgb(255, 189, 242);
            int y = cell.Y + 4;
            Assert.Equal(bar.ToArgb(), bitmap.GetPixel(cell.X + 5, y).ToArgb());
            // "50" should fill half the cell: 5 px before the midpoint is bar colour, and 5 px
            // past it is not.
            Assert.Equal(bar.ToArgb(), bitmap.GetPixel(cell.X + cell.Width / 2 - 5, y).ToArgb());
            Assert.NotEqual(bar.ToArgb(), bitmap.GetPixel(cell.X + cell.Width / 2 + 5, y).ToArgb());
        }

        [Fact]
        public void Progress_NegativePaintsWithoutCurrentRow()
        {
            // A negative value should paint no bar at the spot where a filled bar would start.
            Bitmap bitmap = Draw("-1", out Rectangle cell);
            Assert.NotEqual(Color.FromArgb(255, 189, 242).ToArgb(), bitmap.GetPixel(cell.X + 5, cell.Y + 4).ToArgb());
        }
    }
}
