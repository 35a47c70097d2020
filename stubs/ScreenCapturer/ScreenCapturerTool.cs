// Working replacement for ScreenCapturer (the region-picker dialog): shown over a snapshot of all screens, the user
// drags a rectangle with the left mouse and Image is that part of the snapshot; Esc or right click cancels.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ScreenCapturer
{
    public class ScreenCapturerTool : Form
    {
        private Bitmap snapshot;
        private Rectangle bounds;
        private Point start;
        private Rectangle selection;
        private bool dragging;

        public bool ShowToolBar { get; set; }
        public bool RecordLast { get; set; }
        public bool ReActive { get; set; }
        public Image Image { get; private set; }

        public ScreenCapturerTool()
        {
            bounds = Screen.AllScreens.Select(s => s.Bounds).Aggregate(Rectangle.Union);
            snapshot = new Bitmap(bounds.Width, bounds.Height);
            using (Graphics g = Graphics.FromImage(snapshot))
            {
                g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = bounds;
            ShowInTaskbar = false;
            DoubleBuffered = true;
            KeyPreview = true;
            Cursor = Cursors.Cross;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (ReActive)
            {
                Activate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(snapshot, 0, 0);
            if (dragging)
            {
                e.Graphics.DrawRectangle(Pens.Red, selection);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                DialogResult = DialogResult.Cancel;
            }
            else if (e.Button == MouseButtons.Left)
            {
                start = e.Location;
                selection = Rectangle.Empty;
                dragging = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (dragging)
            {
                selection = Rectangle.FromLTRB(Math.Min(start.X, e.X), Math.Min(start.Y, e.Y), Math.Max(start.X, e.X), Math.Max(start.Y, e.Y));
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!dragging || e.Button != MouseButtons.Left)
            {
                return;
            }
            OnMouseMove(e);
            dragging = false;
            if (selection.Width == 0 || selection.Height == 0)
            {
                Invalidate();
                return;
            }
            Image = snapshot.Clone(selection, snapshot.PixelFormat);
            if (RecordLast)
            {
                Rectangle rect = new Rectangle(selection.X + bounds.X, selection.Y + bounds.Y, selection.Width, selection.Height);
                File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ocrPath.cfg"), System.Text.Json.JsonSerializer.Serialize(rect));
            }
            DialogResult = DialogResult.OK;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                DialogResult = DialogResult.Cancel;
            }
        }
    }
}
