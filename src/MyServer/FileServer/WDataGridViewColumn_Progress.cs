/*
 * Draws a percentage bar inside grid cells built on the image column type. The column installs the
 * progress cell as its template. Each cell reports a shared blank bitmap as its formatted value.
 * Paint lets the base class draw everything except the content foreground, then overlays a filled
 * bar and centered percent text computed from the raw cell value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace MyServer.FileServer
{
    public class WDataGridViewColumn_Progress : DataGridViewImageColumn
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public WDataGridViewColumn_Progress()
        {
            // Every cell the column creates is cloned from this template, so all of its cells
            // paint as progress bars.
            CellTemplate = new WDataGridViewCell_Progress();
            HeaderText = "Operate";
        }
    }

    public class WDataGridViewCell_Progress : DataGridViewImageCell
    {
        /// <summary>
        /// Created once in the static constructor and shared by every instance.
        /// </summary>
        private static Image emptyImage;

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public WDataGridViewCell_Progress()
        {
            this.ValueType = typeof(int);
        }

        /// <summary>
        /// 静态构造函数
        /// </summary>
        static WDataGridViewCell_Progress()
        {
            emptyImage = new Bitmap(1, 1, PixelFormat.Format32bppArgb);
        }

        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            // The cell value is ignored here; Paint reads the raw value instead.
            return emptyImage;
        }

        protected override void Paint(Graphics g, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            float fillValue;
            // A null value paints as 0, giving an empty bar labeled 0%.
            if (value != null)
                fillValue = Convert.ToSingle(value);
            else
                fillValue = 0;
            // Example: a value of 45 gives 0.45, so in a 200-pixel cell the bar is 0.45*200-4 = 86
            // pixels wide.
            float drawFillValue = fillValue / 100;

            Brush foreColorBrush = new SolidBrush(cellStyle.ForeColor);

            // Content foreground is masked out so the base image is not drawn over the bar.
            base.Paint(g, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);

            StringFormat format = new StringFormat();
            format.LineAlignment = StringAlignment.Center;
            format.Alignment = StringAlignment.Center;
            RectangleF gridRect = new RectangleF(cellBounds.X, cellBounds.Y, cellBounds.Width, cellBounds.Height);

            // Negative values skip the bar and show one-decimal text; for example, -2 becomes
            // -2.0%.
            if (drawFillValue >= 0)
            {
                //计算绘图区域
                using (Brush fillBrush = new SolidBrush(Color.FromArgb(255, 189, 242)))
                {
                    // The bar starts 2 pixels in from the left and top edges, and its height is 4
                    // pixels less than the cell's.
                    g.FillRectangle(fillBrush, cellBounds.X + 2, cellBounds.Y + 2, Convert.ToInt32((drawFillValue * cellBounds.Width) - 4), cellBounds.Height - 4);
                }

                //绘制文本
                g.DrawString(fillValue.ToString() + "%", cellStyle.Font, foreColorBrush, gridRect, format);
            }
            else
            {
                // On the current row the text uses the selection fore color.
                if (this.DataGridView.CurrentRow != null && this.DataGridView.CurrentRow.Index == rowIndex)
                {
                    //绘制文本
                    using (Brush selectionBrush = new SolidBrush(cellStyle.SelectionForeColor))
                    {
                        g.DrawString(fillValue.ToString("#0.0") + "%", cellStyle.Font, selectionBrush, gridRect, format);
                    }
                }
                else
                {
                    //绘制文本
                    g.DrawString(fillValue.ToString("#0.0") + "%", cellStyle.Font, foreColorBrush, gridRect, format);
                }

            }
            // The brush and format were created outside using blocks, so they are released here.
            foreColorBrush.Dispose();
            format.Dispose();
        }
    }
}
