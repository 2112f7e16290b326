using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace UiSmartphone
{
	/// <summary>
	/// Horizontal bar drawn through an off-screen bitmap, which is redrawn whenever the value,
	/// range or size changes.
	/// </summary>
	internal class CustomProgressBar : System.Windows.Forms.Control
	{
		private System.ComponentModel.IContainer components;
        private int value;
        private int maximum;
        private int minimum;
        private Bitmap backBuffer;

        public int Value
        {
            set
            {
                // The value is clamped into [minimum, maximum]; 150 with a maximum of 100 stores
                // 100.
                if (value > maximum)
                    value = maximum;
                if (value < minimum)
                    value = minimum;
                this.value = value;
                drawBackBuffer();
                Invalidate();
            }
            get
            {
                return value;
            }
        }
        public int Maximum
        {
            set
            {
                // A maximum below minimum drags minimum down with it, so minimum <= maximum always
                // holds.
                if (value < minimum)
                    minimum = value;
                maximum = value;
                drawBackBuffer();
                Invalidate();
            }
            get
            {
                return maximum;
            }
        }
        public int Minimum
        {
            set
            {
                // A minimum above maximum pushes maximum up with it, keeping the same ordering.
                if (value > maximum)
                    maximum = value;
                minimum = value;
                drawBackBuffer();
                Invalidate();
            }
            get
            {
                return minimum;
            }
            
        }

		public CustomProgressBar()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            // GDI+ refuses an empty bitmap, so the buffer is at least 1x1 until the first resize.
            backBuffer = new Bitmap(
                Math.Max(1, this.ClientSize.Width),
                Math.Max(1, this.ClientSize.Height));
            maximum = 100;
            minimum = 0;
            // The bar starts full.
            value = maximum;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
        private void drawBackBuffer()
        {
            // Locking serialises drawing into the shared backBuffer.
            lock (this)
            {
                //Create a graphics context from the backbuffer.
                Graphics graph = Graphics.FromImage(backBuffer);
                //Clear the background of the backbuffer.
                graph.Clear(Color.White);
                Pen pen = new Pen(Color.Black);
                Rectangle outRectangle = new Rectangle(0, 0, backBuffer.Width -
                    1, backBuffer.Height - 1);
                graph.DrawRectangle(pen, outRectangle);
                Brush fillBrush = new SolidBrush(SystemColors.Control);
                Rectangle fillrect = new Rectangle(1, 1, backBuffer.Width - 2,
                    backBuffer.Height - 2);
                graph.FillRectangle(fillBrush, fillrect);
                fillBrush = new SolidBrush(SystemColors.Highlight);
                // The bar is inset 2 pixels on each side and scaled by value / maximum; a
                // 104-pixel-wide bitmap at value 30 of 100 gives a 100-pixel track and a 30-pixel
                // bar.
                int width = (backBuffer.Width - 4);
                int drawWidth = (int)(width * ((float)value / (float)maximum));
                Rectangle bar = new Rectangle(2, 2, drawWidth,
                    backBuffer.Height - 4);
                graph.FillRectangle(fillBrush, bar);
            }
        }



        protected override void OnResize(System.EventArgs e)
        {
            // The bitmap is recreated at the new client size before redrawing, otherwise the bar
            // would keep its old dimensions.
            backBuffer = new Bitmap(
                this.ClientSize.Width,
                this.ClientSize.Height);
            drawBackBuffer();
            base.OnResize(e);
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
        {
            if (backBuffer == null)
                drawBackBuffer();
            Graphics graphics = this.CreateGraphics();
            // The whole prepared bitmap is copied at the client origin.
            graphics.DrawImage(backBuffer, this.ClientRectangle.Location.X,
                this.ClientRectangle.Location.Y);
            base.OnPaint(pe);
        }





	}
}
