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
                // holds; a value above the new maximum is brought down to it.
                if (value < minimum)
                    minimum = value;
                if (this.value > value)
                    this.value = value;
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
                // A minimum above maximum pushes maximum up with it, keeping the same ordering; a
                // value below the new minimum is brought up to it.
                if (value > maximum)
                    maximum = value;
                if (this.value < value)
                    this.value = value;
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
				if(backBuffer != null)
				{
					backBuffer.Dispose();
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
                fillBrush.Dispose();
                fillBrush = new SolidBrush(SystemColors.Highlight);
                // The bar is inset 2 pixels on each side and scaled by (value - minimum) /
                // (maximum - minimum); a 104-pixel-wide bitmap at value 30 of 0..100 gives a
                // 100-pixel track and a 30-pixel bar. An empty range draws no bar.
                int width = (backBuffer.Width - 4);
                int drawWidth = (maximum == minimum) ? 0 :
                    (int)(width * ((float)(value - minimum) / (float)(maximum - minimum)));
                Rectangle bar = new Rectangle(2, 2, drawWidth,
                    backBuffer.Height - 4);
                graph.FillRectangle(fillBrush, bar);
                fillBrush.Dispose();
                pen.Dispose();
                graph.Dispose();
            }
        }



        protected override void OnResize(System.EventArgs e)
        {
            // The bitmap is recreated at the new client size (at least 1x1, as GDI+ refuses an
            // empty one) before redrawing, otherwise the bar would keep its old dimensions.
            if (backBuffer != null)
                backBuffer.Dispose();
            backBuffer = new Bitmap(
                Math.Max(1, this.ClientSize.Width),
                Math.Max(1, this.ClientSize.Height));
            drawBackBuffer();
            base.OnResize(e);
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
        {
            if (backBuffer == null)
                drawBackBuffer();
            Graphics graphics = pe.Graphics;
            // The whole prepared bitmap is copied at the client origin.
            graphics.DrawImage(backBuffer, this.ClientRectangle.Location.X,
                this.ClientRectangle.Location.Y);
            base.OnPaint(pe);
        }





	}
}
