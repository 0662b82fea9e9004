using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
namespace McapiNet
{
	/// <summary>
	/// LED indicator control.
	/// </summary>
	[ToolboxBitmap(typeof(Led), "led.bmp")]
	public class Led : System.Windows.Forms.Control
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;
		private Color m_off_color;
		private Color m_on_color;
		private bool m_checked;
		/// <summary> 
		/// プロパティ
		/// </summary>
		/// <summary>
		/// Checked
		/// </summary>
		public bool Checked
		{
			set
			{
				// Repaint only when the state actually changes.
				if (m_checked!=value)
				{
					Invalidate();
				}
				m_checked = value;
			}
			get
			{
				return m_checked;
			}
		}
		/// <summary>
		/// OnColor
		/// </summary>
		public Color OnColor
		{
			set
			{
				m_on_color = value;
			}
			get
			{
				return m_on_color;
			}
		}
		/// <summary>
		/// OffColor
		/// </summary>
		public Color OffColor
		{
			set
			{
				m_off_color = value;
			}
			get
			{
				return m_off_color;
			}
		}
		public Led()
		{
			// This call is required by the Component designer.
			InitializeComponent();
			m_checked = false;
			m_on_color = Color.FromArgb(0xe0,0x00,0x00);
			m_off_color = Color.FromArgb(0x20,0x20,0x20);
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
		}
		#endregion
		/// <summary>
		/// The caption is painted by OnPaint, so a new one needs a repaint too.
		/// </summary>
		protected override void OnTextChanged(System.EventArgs e)
		{
			Invalidate();
			base.OnTextChanged(e);
		}
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
		{
			Graphics g = pe.Graphics;
			SolidBrush b = new SolidBrush(Color.Black);
			// Loaded fresh on each paint, so recolouring always starts from the unaltered marker
			// pixels.
			Bitmap canvas = new Bitmap(this.GetType(), "led.bmp");
			canvas.MakeTransparent(Color.FromArgb(0xff,0x00,0xff));
			// The highlight always uses half the on colour, even when the lamp is off. The default
			// on colour (0xe0,0,0) gives (0x70,0,0).
			Color light_color = Color.FromArgb(m_on_color.R/2,m_on_color.G/2,m_on_color.B/2);
			for(int y=0;y<canvas.Height;y++)
			{
				for(int x=0;x<canvas.Width;x++)
				{
					// Only exact opaque matches are recoloured: pure red marks the lamp body, dark
					// red (0x80,0,0) the highlight. Every other pixel keeps its bitmap colour.
					if(canvas.GetPixel(x,y) == Color.FromArgb(0xff,0x00,0x00))
					{
						canvas.SetPixel(x,y,m_checked ? m_on_color : m_off_color);
					}
					else if(canvas.GetPixel(x,y) == Color.FromArgb(0x80,0x00,0x00))
					{
						canvas.SetPixel(x,y,light_color);
					}
				}
			}
			// The lamp is drawn at 12 by 12 pixels on one side, and the caption is offset by 12
			// pixels on the other.
			if(this.RightToLeft == RightToLeft.Yes)
			{
				g.DrawString(this.Text,this.Font,b,0,0); 
				g.DrawImage(canvas,this.Width-12,0,12,12);
			}
			else
			{
				g.DrawString(this.Text,this.Font,b,12,0); 
				g.DrawImage(canvas,0,0,12,12);
			}
			canvas.Dispose();
			b.Dispose();
			base.OnPaint (pe);
		}
	}
}
