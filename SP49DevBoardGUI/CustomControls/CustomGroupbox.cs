/*
 * Paints the group box's normal background, then fills the part below half the caption's text
 * height with CustomBackColor.
 */
using System.Drawing;
using System.Windows.Forms;


namespace SP49DevBoardGUI.CustomControls
{
    class CustomGroupbox : System.Windows.Forms.GroupBox
    {
        private Color _CustomBackColor;
        public Color CustomBackColor
        {
            get { return _CustomBackColor; }
            set { _CustomBackColor = value; }
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);

            Graphics graphics = pevent.Graphics;

            Brush backBrush = new SolidBrush(CustomBackColor);
            SizeF tagSize = graphics.MeasureString(this.Text, this.Font);
            // The fill starts half a text height down. For example, a 16 pixel caption starts it
            // at Y 8 with height Height - 9.
            graphics.FillRectangle(backBrush, this.ClientRectangle.X, (this.ClientRectangle.Y + tagSize.Height / 2), this.Width, this.Height - tagSize.Height / 2 - 1);
            backBrush.Dispose();
        }
    }
}
