/*
 * A WinForms user control that draws a button from four images in a picture box, with an optional
 * text label on top, and reports activity through its own two events. The mouse handlers are
 * shared by the picture box and the label. They switch between the unpressed, highlighted, pressed
 * and disabled images and raise MouseDown, ButtonClicked and MouseUp. An optional timer raises
 * ButtonClicked again while the left button is held. Changes to Enabled, Visible and colorize go
 * through statusSetAction, which picks the image, tooltip and label colour. Every image shown
 * passes through setPicture, and the handlers share the mouseOver, keypressedMouseLeft and
 * buttonState fields.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ButtonControl
{
	public delegate void MyEventHandler (Object sender, MyEventArgs e);
	public delegate void MyMouseEventHandler (Object sender, MyMouseEventArgs e);

	/// <summary>
	/// Values serve both as event kinds and as the State value. OnMyEvent and OnMyMouseEvent store
	/// only ButtonClicked, MouseDown and MouseUp in buttonState.
	/// </summary>
	public enum EventTypeButton { None, ButtonClicked, MouseDown, MouseMove, MouseUp, MouseRight };
	/// <summary>
	/// Selects the action of SetProperty. RepeatTimer ignores the parameter, while Transparent
	/// expects a boxed bool.
	/// </summary>
	public enum ButtonProperty { RepeatTimer, Transparent }

	public interface IMyEventArgs 
	{
		EventTypeButton Event { get;set; } 
	}

	public class MyEventArgs : System.EventArgs, IMyEventArgs
	{
		internal EventTypeButton buttonEvent;

		public MyEventArgs (EventTypeButton type)
		{
			buttonEvent = type;
		}
		public EventTypeButton Event
		{ 
			get { return buttonEvent; } 
			set { buttonEvent = value;    } 
		}
	} 

	
	public class MyMouseEventArgs : System.EventArgs, IMyEventArgs
	{
		private EventTypeButton buttonEvent;

		public MyMouseEventArgs(EventTypeButton type)
		{
			buttonEvent = type;
		}
		public EventTypeButton Event
		{ 
			get { return buttonEvent; } 
			set { buttonEvent = value;    } 
		}
	} 

	public class Button : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Receives ButtonClicked, from a left mouse-up and from each repeat-timer tick; EventMouse
		/// receives MouseDown, MouseMove, MouseUp and MouseRight.
		/// </summary>
		public event MyEventHandler    EventButton;
		public event MyMouseEventHandler EventMouse;

		/// <summary>
		/// Posts the work to the UI thread with BeginInvoke and returns at once, so the control's
		/// window handle must already exist. With forced left at true, a disabled button still
		/// raises MouseDown, ButtonClicked and MouseUp, in that order.
		/// </summary>
		public void PerformClick (bool forced = true)
		{
			BeginInvoke (new Action (() => 
			  {
				  if (this.Enabled | forced)
				  {
					  mouseOver = true;  //jump over check 
					  OnMyMouseEvent (new  MyMouseEventArgs (EventTypeButton.MouseDown));        
					  OnMyEvent (new MyEventArgs  (EventTypeButton.ButtonClicked));         
					  OnMyMouseEvent (new  MyMouseEventArgs (EventTypeButton.MouseUp));
					  mouseOver = false;
				  }
			  }));
		}

		/// <summary>
		/// Stays null until timerCreate runs, which SetProperty(RepeatTimer) triggers; until then
		/// timerStart and timerStop do nothing.
		/// </summary>
		private Timer mouseDownTimer;

		/// <summary>
		/// In milliseconds: while the left button is held, ButtonClicked fires every second, the
		/// first one a second after the press.
		/// </summary>
		private const	int mousedownTimerInterval = 1000;
		/// <summary>
		/// Static, so all Button instances share it. When setPicture finds it already 1, that image
		/// assignment is skipped rather than waited for.
		/// </summary>
		private static	int usingResource = 0;

		protected override void Dispose(bool disposing) 
		{
			if (disposing && components != null) 
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// label1 is reparented into the picture box, so its transparent background shows the
		/// button image rather than the user control behind it.
		/// </summary>
		public Button()
		{
			InitializeComponent();
			Enabled = true;
			this.VisibleChanged += new EventHandler(Button_VisibleChanged);
			this.EnabledChanged += new EventHandler(Button_EnabledChanged);
			label1.Parent = pictureBox1;
			label1.BackColor = Color.Transparent;
		}

		private EventTypeButton buttonState = EventTypeButton.None;

		/// <summary>
		/// A one-shot flag. After the next click, pictureBox1_MouseUp drops the highlight and
		/// clears it, and ButtonUp clears it too.
		/// </summary>
		private bool imageAutoReset = false;

		/// <summary>
		/// Stores the kind before raising the event, so a handler that reads State already sees
		/// this event.
		/// </summary>
		protected virtual void OnMyEvent (MyEventArgs e) 
		{
			if (e.Event == EventTypeButton.ButtonClicked || e.Event == EventTypeButton.MouseDown || e.Event == EventTypeButton.MouseUp)
				buttonState = e.Event;
			if (EventButton != null) EventButton (this, e); 
		}

		/// <summary>
		/// MouseMove and MouseRight are not stored, so State keeps the last down, click or up.
		/// </summary>
		protected virtual void OnMyMouseEvent (MyMouseEventArgs e) 
		{
			if (e.Event == EventTypeButton.ButtonClicked || e.Event == EventTypeButton.MouseDown || e.Event == EventTypeButton.MouseUp)
				buttonState = e.Event;
			if (EventMouse != null) EventMouse (this, e); 
		}

		/// <summary>
		/// label1 sits 2 px down and ButtonText makes it Height - 4 tall, which leaves 2 px above
		/// and below.
		/// </summary>
		private const int LABELMARGIN = 2;

		private System.Windows.Forms.ToolTip toolTip1;
		private System.ComponentModel.IContainer components;


		#region Image management

		bool mouseOver = false;
		bool keypressedMouseLeft = false;

		Color overlaycolor;
		bool colorize = false;

		/// <summary>
		/// Filled from indexes 0 to 3 of the array passed to SetImages or ChangeImages.
		/// </summary>
		Image image1;     // enabled unpressed 
		Image image2;     // enabled highlighted 
		Image image3;     // enabled pressed
		Image image4;     // disabled unpressed

		private void setPicture (Image ima)
		{
			// While colorize is on, a copy with overlaycolor painted over it is shown.
			if (colorize && ima != null)
			{
				// Paints a copy so the stored image stays unchanged. An overlaycolor with alpha
				// below 255 tints the picture instead of covering it.
				ima = new Bitmap (ima);
				using (Graphics g = Graphics.FromImage (ima))
				using (SolidBrush brush = new SolidBrush (overlaycolor))
					g.FillRectangle (brush, 0, 0, ima.Width, ima.Height);
			}
			if (System.Threading.Interlocked.Exchange (ref usingResource, 1) == 0)
			{
				pictureBox1.Image = ima;
				System.Threading.Interlocked.Exchange (ref usingResource, 0);
			}
		}

		#endregion


		/// <summary>
		/// Setting MouseUp also runs ButtonUp. Any other value is only stored, and the shown image
		/// stays as it is.
		/// </summary>
		public EventTypeButton State
		{
			get 
			{
				return buttonState;
			}
			set 
			{
				buttonState = value;
				if (value == EventTypeButton.MouseUp)
				{
					ButtonUp ();
				}
			}
		}



		#region EnableDisable
		/// <summary>
		/// Enables or disables the button
		/// </summary>
		public bool Enabled 
		{
			get 
			{
				return base.Enabled;
			}
			set 
			{
				// statusSetAction gets the new value before base.Enabled changes. The change then
				// raises EnabledChanged, and Button_EnabledChanged runs statusSetAction a second
				// time.
				if (base.Enabled != value)
				{
					statusSetAction (value);
					base.Enabled = value;

					if (!value)
					{
						this.ButtonUp ();
					}
				}
				else
				{
					// Under a disabled parent base.Enabled reads false already; the button's own
					// state is still set, so it holds once the parent is enabled again.
					base.Enabled = value;
				}
			}
		}

		private void Button_EnabledChanged (Object sender, System.EventArgs e)
		{
			// Also raised when base.Enabled or the parent's Enabled changes, where the setter
			// above is not reached.
			statusSetAction (base.Enabled);
			if (!base.Enabled)
				this.ButtonUp ();
		}

		public bool Visible
		{
			get 
			{
				return base.Visible;
			}
			set 
			{
				base.Visible = value;
				statusSetAction (Enabled);
			}
		}

		private void Button_VisibleChanged (Object sender, System.EventArgs e)
		{
		}
		#endregion

		/// <summary>
		/// When enabled, image1 is shown only if the pointer is not over the button, so a
		/// highlighted or pressed image stays. When disabled, the button shows image4, drops the
		/// hover state and stops the repeat timer.
		/// </summary>
		private void statusSetAction (bool enabled)
		{
			if (enabled)
			{

				if (mouseOver == false)

					setPicture (image1);


				if (enabledTooltipText != null)
					Tooltip = enabledTooltipText;
				label1.ForeColor = SystemColors.ControlText;
			}
			else 
			{
				setPicture (image4);
				mouseOver = false;
				timerStop ();
				if (enabledTooltipText != null)
					Tooltip = disabledTooltipText;
				label1.ForeColor = SystemColors.InactiveCaption;
			}
		}


		/// <summary>
		/// Setting a colour turns colorize on. After RemoveColorize, the getter still returns the
		/// last colour.
		/// </summary>
		public Color ColorizeWith
		{ 
			get
			{
				return overlaycolor;
			}
			set 
			{
				overlaycolor = value;  colorize = true;
				statusSetAction (Enabled);
			}
		}

		public void RemoveColorize ()
		{
			colorize = false;
			statusSetAction (Enabled);
		}

		/// <summary>
		/// Like SetImages, but it keeps the current sizes. An array whose length is not 4 is
		/// ignored. If the first entry is null, all four are still stored, but the picture is not
		/// refreshed.
		/// </summary>
		public void ChangeImages (Image [] imageTable)
		{

			if (imageTable.Length != 4)
				return; 

			image1 = imageTable  [0];
			image2 = imageTable  [1];
			image3 = imageTable  [2];
			image4 = imageTable  [3];

			if (image1 == null)
				return;

			setPicture (Enabled ? image1 : image4);
		}

		public void SetImages (Image [] imageTable)
		{
			if (imageTable.Length != 4)
				return; 

			image1 = imageTable  [0];
			image2 = imageTable  [1];
			image3 = imageTable  [2];
			image4 = imageTable  [3];

			if (image1 == null)
				return;

			// Control and picture box take the size of image1. The label keeps its size until
			// ButtonText is set again.
			Size = new Size (image1.Width, image1.Height);

			pictureBox1.Size = new Size (image1.Width, image1.Height);

			setPicture (Enabled ? image1 : image4);
		}


		/// <summary>
		/// Write-only. The three other images are derived by brightness: a channel value of 200
		/// becomes 250 when highlighted (200*1.2+10), 160 when pressed (200*0.85-10) and 66 when
		/// disabled (200*0.33).
		/// </summary>
		public Image Image
		{
			set
			{
				Image image1 = value;
				Image image2 = this.AdjustImageBrightness (value, 1.2, 10);
				Image image3 = this.AdjustImageBrightness (value, 0.85, -10);
				Image image4 = this.AdjustImageBrightness (value, 0.33);

				this.SetImages (new Image [] { image1, image2, image3, image4 });
			}
		}

		/// <summary>
		/// Returns a new 32bpp ARGB bitmap with each colour channel scaled by adjust and shifted by
		/// add; the source image is not modified.
		/// </summary>
		private unsafe Image AdjustImageBrightness (Image value, double adjust, int add = 0)
		{


			byte AdjustPixelValue (byte pixel, double factor, int offset)
			{
				// Clamps to 0..255: 230*1.2+10 = 286 gives 255, and 5*0.85-10 = -5.75 gives 0.
				double n = pixel * factor + offset;

				if (n < 256 && n >= 0)
				{ return (byte) n; }
				else
				{
					if (n >= 256)
						return 255;
					else
						return 0;
				}
			}
			Bitmap copy = new Bitmap (value);
			// Cloning to Format32bppArgb makes every pixel 4 bytes, stored in memory in the order
			// blue, green, red, alpha, which the loop relies on.
			Bitmap bmp = copy.Clone (new Rectangle (0, 0, copy.Width, copy.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			copy.Dispose ();
			System.Drawing.Imaging.BitmapData data = bmp.LockBits (new Rectangle (0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			byte* start = (byte*) data.Scan0.ToPointer ();
			int stride = data.Stride;
			int height = data.Height;
			// Walks height*stride bytes from Scan0 in 4-byte steps, treating all rows as a single
			// run.
			for (int i = 0; i < (height * stride); i += 4)
			{
				byte b = *start;
				byte g = *(start + 1);
				byte r = *(start + 2);
				// Alpha, the fourth byte, is left unchanged, so transparency is kept.
				*start = AdjustPixelValue (b, adjust, add);
				*(start + 1) = AdjustPixelValue (g, adjust, add);
				*(start + 2) = AdjustPixelValue (r, adjust, add);

				start += 4;
			}
			// The bitmap is not used until UnlockBits has run.
			bmp.UnlockBits (data);
			return bmp;
		}




		#region Visual management
		/// <summary>
		/// The getter returns what is displayed, which may be a colorized copy or the highlighted
		/// or pressed image. The setter replaces only image1, shows it only while enabled, and does
		/// not resize.
		/// </summary>
		public Image ButtonImage
		{
			get
			{
				return pictureBox1.Image;
			}
			set
			{
				image1 = value;
				if (Enabled)
				{
					setPicture (image1);

				}
			}
		}

		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label1;
		private string enabledTooltipText;
		private string disabledTooltipText;
		/// <summary>
		/// The enabled text is shown at once, even on a disabled button, until statusSetAction next
		/// runs.
		/// </summary>
		public void SetTooltip (string textE, string textD)
		{
			enabledTooltipText = textE;
			disabledTooltipText = textD;
			Tooltip = enabledTooltipText;
		}

		public void SetProperty (ButtonProperty property, object objParameter)
		{
			switch (property)
			{
				case ButtonProperty.RepeatTimer:
					timerCreate ();
					break;
				case ButtonProperty.Transparent:
					{
						// A parameter that is not a bool throws InvalidCastException.
						bool parameter = (bool) objParameter;
						if (parameter == true)
						{
							// SupportsTransparentBackColor has to be on before BackColor can be
							// Color.Transparent; WinForms refuses that colour otherwise.
							this.SetStyle (ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
							this.BackColor = Color.Transparent;
						}
						else
						{
							this.SetStyle (ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
							this.BackColor = SystemColors.Control;
						}
					}
					break;
			}
		}

		/// <summary>
		/// Change tooltip text
		/// </summary>
		public string Tooltip
		{
			get
			{
				return this.toolTip1.GetToolTip (this.pictureBox1);
			}

			// Both child controls receive the mouse, so both get the text. The tooltip starts
			// inactive in InitializeComponent and is activated here.
			set
			{
				toolTip1.SetToolTip (this.pictureBox1, value);
				toolTip1.SetToolTip (this.label1, value);
				toolTip1.Active = true;
			}
		}

		public string ButtonText
		{
			get
			{
				return this.label1.Text;
			}
			set
			{
				this.label1.Text = value;
				// Sized once, from the control's size at this moment. Empty text hides the label
				// instead of showing an empty strip.
				this.label1.Size = new Size (this.Width, this.Height - 2 * LABELMARGIN);
				if (this.label1.Text.Length == 0)
				{
					this.label1.Visible = false;
				}
				else
				{
					this.label1.Visible = true;
					this.label1.BringToFront ();
				}
			}
		}
		#endregion

		public delegate void CreateTimerCallback ();
		public delegate void DisposeTimerCallback ();
		/// <summary>
		/// Marshals to the UI thread, so the timer is created and ticks there. A second call reuses
		/// the existing timer, so Tick is never wired twice.
		/// </summary>
		private void timerCreate (bool start = false)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke (new Action<bool> (timerCreate), start);
				return;
			}
			if (this.mouseDownTimer == null)
			{
				this.mouseDownTimer = new Timer ();
				this.mouseDownTimer.Tick += new EventHandler (mouseDownTimer_Tick);
			}
			if (start)
				this.timerStart ();
		}
		private void timerStart ()
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke (new Action (timerStart));
				return;
			}
			if (this.mouseDownTimer != null)
			{
				// Start restarts the count, so each press waits the full interval before the first
				// repeat.
				this.mouseDownTimer.Interval = mousedownTimerInterval;
				this.mouseDownTimer.Start ();
			}
		}
		private void timerStop ()
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke (new Action (timerStop));
				return;
			}
			if (this.mouseDownTimer != null && this.mouseDownTimer.Enabled)
				this.mouseDownTimer.Stop ();
		}

		/// <summary>
		/// Raises only EventButton. The image stays pressed until the mouse is released.
		/// </summary>
		private void mouseDownTimer_Tick (object obj, EventArgs args)
		{
			OnMyEvent (new MyEventArgs (EventTypeButton.ButtonClicked));
		}


		#region Windows Events

		private void pictureBox1_MouseLeave (object sender, EventArgs e)
		{
			mouseOver = false;
			ButtonUp ();
		}

		public bool ButtonImageAutoReset
		{
			set
			{
				imageAutoReset = value;
			}
		}

		/// <summary>
		/// Clears the press, stops the repeat timer and cancels auto-reset. Only while enabled does
		/// it show image1; when disabled, statusSetAction handles the image.
		/// </summary>
		public void ButtonUp ()
		{
			keypressedMouseLeft = false;
			timerStop ();
			imageAutoReset = false;
			if (Enabled)
			{

				setPicture (image1);


			}
		}

		/// <summary>
		/// A left press shows the pressed image and starts repeats, if a timer exists. A right
		/// press only raises MouseRight. mouseOver is not set here.
		/// </summary>
		private void pictureBox1_MouseDown (object sender, MouseEventArgs e)
		{
			if (!Enabled) return;
			if (e.Button == MouseButtons.Left)
			{
				keypressedMouseLeft = true;

				setPicture (image3);

				OnMyMouseEvent (new MyMouseEventArgs (EventTypeButton.MouseDown));
				timerStart ();
			}
			if (e.Button == MouseButtons.Right)
			{
				OnMyMouseEvent (new MyMouseEventArgs (EventTypeButton.MouseRight));
			}
		}

		private void pictureBox1_MouseUp (object sender, MouseEventArgs e)
		{
			if (!Enabled) return;
			// Stopping first makes sure no repeat tick fires after the release.
			timerStop ();
			// A click needs a left press that started on this control and mouseOver, which only
			// pictureBox1_MouseMove sets to true.
			if (keypressedMouseLeft == true && e.Button == MouseButtons.Left)
			{
				keypressedMouseLeft = false;
				if (mouseOver == true)
				{
					OnMyEvent (new MyEventArgs (EventTypeButton.ButtonClicked));
					// A ButtonClicked handler may have disabled the button, so Enabled is checked
					// again before the highlight is shown.
					if (Enabled)
					{

						setPicture (image2);

					}
					OnMyMouseEvent (new MyMouseEventArgs (EventTypeButton.MouseUp));
					if (this.imageAutoReset)
					{
						mouseOver = false;
						if (Enabled)
						{

							setPicture (image1);

						}
						this.imageAutoReset = false;
					}
				}
			}
		}

		private void pictureBox1_MouseMove (object sender, MouseEventArgs e)
		{
			if (!Enabled) return;
			if (mouseOver)
			{
				// Leaving shows image1 even while the button is held. keypressedMouseLeft stays
				// true, so coming back in shows image3 again.
				if (e.X < 0 || e.Y < 0 || e.X > this.Width || e.Y > this.Height)
				{
					mouseOver = false;
					setPicture (image1);
				}
			}
			else
			{
				// The bounds include the edges: a point at X == Width still counts as inside.
				if (e.X >= 0 && e.Y >= 0 && e.X <= this.Width && e.Y <= this.Height)
				{
					mouseOver = true;
					if (keypressedMouseLeft)
					{
						setPicture (image3);
					}
					else
					{
						setPicture (image2);
					}
				}
			}
			OnMyMouseEvent (new MyMouseEventArgs (EventTypeButton.MouseMove));
		}
		#endregion

		/// <summary>
		/// Builds the tooltip, picture box and label, and wires the same four mouse handlers to
		/// both child controls. The control is 10x10 until SetImages sizes it.
		/// </summary>
		private void InitializeComponent ()
		{
			this.components = new System.ComponentModel.Container ();
			this.toolTip1 = new System.Windows.Forms.ToolTip (this.components);
			this.pictureBox1 = new System.Windows.Forms.PictureBox ();
			this.label1 = new System.Windows.Forms.Label ();
			this.SuspendLayout ();
			// 
			// toolTip1
			// 
			this.toolTip1.Active = false;
			// The delays are in milliseconds: the text stays up for 5 s and appears 100 ms after
			// hovering.
			this.toolTip1.AutoPopDelay = 5000;
			this.toolTip1.InitialDelay = 100;
			this.toolTip1.ReshowDelay = 100;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Location = new System.Drawing.Point (0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size (0, 0);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Visible = true;
			this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler (this.pictureBox1_MouseUp);
			this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler (this.pictureBox1_MouseMove);
			this.pictureBox1.MouseLeave += new System.EventHandler (this.pictureBox1_MouseLeave);
			this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler (this.pictureBox1_MouseDown);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point (0, LABELMARGIN);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size (LABELMARGIN * 3, LABELMARGIN * 3);
			this.label1.TabIndex = 1;
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.label1.Visible = false;
			this.label1.MouseUp += new System.Windows.Forms.MouseEventHandler (this.pictureBox1_MouseUp);
			this.label1.MouseMove += new System.Windows.Forms.MouseEventHandler (this.pictureBox1_MouseMove);
			this.label1.MouseLeave += new System.EventHandler (this.pictureBox1_MouseLeave);
			this.label1.MouseDown += new System.Windows.Forms.MouseEventHandler (this.pictureBox1_MouseDown);
			// 
			// Button
			// 
			this.Controls.Add (this.label1);
			this.Controls.Add (this.pictureBox1);
			this.Name = "Button";
			this.Size = new System.Drawing.Size (LABELMARGIN * 5, LABELMARGIN * 5);
			this.ResumeLayout (false);
		}

	}
}
