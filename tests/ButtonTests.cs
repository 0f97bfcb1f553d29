/*
 * Checks the button control's behaviour by hosting it on a shown form and faking mouse input on
 * the picture box inside it. Raise uses reflection to call Control's protected On* handlers, and
 * each event is recorded as text in a shared list. Mouse moves are not recorded, so the lists stay
 * short. Shown reads the top-left pixel of the picture on display. Tests run one at a time because
 * each one uses its own form and the Windows Forms message loop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace ButtonControl.Tests
{
	// Each test hosts the control on a shown Form and drives it through its picture box's own mouse events.
	public class ButtonTests : IDisposable
	{
		Form form = new Form ();
		ButtonControl.Button button = new ButtonControl.Button ();
		List<string> events = new List<string> ();
		/// <summary>
		/// These four solid colours stand for the normal, hover, pressed and disabled pictures, so
		/// Assert.Same tells which state is shown.
		/// </summary>
		Image [] images = { Plain (Color.Red), Plain (Color.Green), Plain (Color.Blue), Plain (Color.Gray) };

		public ButtonTests ()
		{
			form.Controls.Add (button);
			button.EventButton += (sender, e) => events.Add ("Button " + e.Event);
			button.EventMouse += (sender, e) =>
			{
				if (e.Event != EventTypeButton.MouseMove)
					events.Add ("Mouse " + e.Event);
			};
			form.Show ();
			// Handles the messages from showing the form, so the control is fully created before a
			// test starts.
			Application.DoEvents ();
		}

		public void Dispose ()
		{
			form.Dispose ();
		}

		static Bitmap Plain (Color color, int width = 20, int height = 10)
		{
			Bitmap bmp = new Bitmap (width, height);
			using (Graphics g = Graphics.FromImage (bmp))
				g.Clear (color);
			return bmp;
		}

		PictureBox Box
		{
			get
			{
				// Single fails the test if the control holds no picture box or more than one.
				return button.Controls.OfType<PictureBox> ().Single ();
			}
		}

		Color Shown
		{
			get
			{
				// Each test picture is one solid colour, so a single pixel is enough to identify
				// it.
				return ((Bitmap) Box.Image).GetPixel (0, 0);
			}
		}

		void Raise (string name, MouseButtons buttons = MouseButtons.None, int x = 1, int y = 1)
		{
			// OnMouseLeave takes plain EventArgs; every other handler gets MouseEventArgs with one
			// click at (x, y).
			object args = name == "OnMouseLeave" ? EventArgs.Empty : new MouseEventArgs (buttons, 1, x, y, 0);
			typeof (Control).GetMethod (name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke (Box, new [] { args });
		}

		void Pump (int milliseconds)
		{
			// Keeps processing messages until the time runs out, so timer ticks are delivered
			// while the test waits.
			for (DateTime end = DateTime.Now.AddMilliseconds (milliseconds); DateTime.Now < end; Thread.Sleep (20))
				Application.DoEvents ();
		}

		[Fact]
		public void SetImagesTakesTheSizeAndChangeImagesKeepsIt ()
		{
			button.SetImages (images);
			Assert.Equal (new Size (20, 10), button.Size);
			Assert.Same (images [0], Box.Image);
			// An array of three pictures is not taken, and the first set stays on display.
			button.SetImages (new Image [] { Plain (Color.White), Plain (Color.White), Plain (Color.White) });
			Assert.Same (images [0], Box.Image);

			Image [] larger = { Plain (Color.Black, 40, 30), Plain (Color.Black), Plain (Color.Black), Plain (Color.Black) };
			// ChangeImages swaps the pictures but keeps the 20x10 size set earlier, even though
			// the new normal picture is 40x30.
			button.ChangeImages (larger);
			Assert.Equal (new Size (20, 10), button.Size);
			Assert.Same (larger [0], Box.Image);
		}

		[Fact]
		public void ImageDerivesHoverPressedAndDisabledWithClamps ()
		{
			button.Image = Plain (Color.FromArgb (200, 220, 10));
			Raise ("OnMouseMove");
			// Each expected channel lies within 0 to 255, and 255 appears in the hover colour and
			// 0 in the pressed colour, so derived channels are clamped to that range.
			Assert.Equal (Color.FromArgb (250, 255, 22), Shown);
			Raise ("OnMouseDown", MouseButtons.Left);
			Assert.Equal (Color.FromArgb (160, 177, 0), Shown);
			button.Enabled = false;
			Assert.Equal (Color.FromArgb (66, 72, 3), Shown);
		}

		[Fact]
		public void MouseClickShowsEachPictureAndRaisesItsEvents ()
		{
			button.SetImages (images);
			Raise ("OnMouseMove");
			Assert.Same (images [1], Box.Image);
			Raise ("OnMouseDown", MouseButtons.Left);
			Assert.Same (images [2], Box.Image);
			Assert.Equal (new [] { "Mouse MouseDown" }, events);
			Raise ("OnMouseUp", MouseButtons.Left);
			Assert.Equal (new [] { "Mouse MouseDown", "Button ButtonClicked", "Mouse MouseUp" }, events);
			Assert.Equal (EventTypeButton.MouseUp, button.State);
			Assert.Same (images [1], Box.Image);
			// x = 100 is past the 20-pixel width, so the pointer counts as outside and the normal
			// picture comes back.
			Raise ("OnMouseMove", MouseButtons.None, 100, 1);
			Assert.Same (images [0], Box.Image);
		}

		[Fact]
		public void RightPressLeftPressThatLeavesAndDisabledButtonRaiseNoClick ()
		{
			button.SetImages (images);
			Raise ("OnMouseMove");
			Raise ("OnMouseDown", MouseButtons.Right);
			Assert.Equal (new [] { "Mouse MouseRight" }, events);

			events.Clear ();
			Raise ("OnMouseDown", MouseButtons.Left);
			// Leaving while the left button is held cancels the press, so the later release raises
			// no click and no MouseUp.
			Raise ("OnMouseLeave");
			Raise ("OnMouseUp", MouseButtons.Left);
			Assert.Equal (new [] { "Mouse MouseDown" }, events);

			events.Clear ();
			button.Enabled = false;
			Raise ("OnMouseMove");
			Raise ("OnMouseDown", MouseButtons.Left);
			Raise ("OnMouseUp", MouseButtons.Left);
			Assert.Empty (events);
		}

		[Fact]
		public void EnabledSwapsPictureAndTooltip ()
		{
			button.SetImages (images);
			button.SetTooltip ("on", "off");
			button.Enabled = false;
			Assert.Same (images [3], Box.Image);
			Assert.Equal ("off", button.Tooltip);
			button.Enabled = true;
			Assert.Same (images [0], Box.Image);
			Assert.Equal ("on", button.Tooltip);

			// Through a base Control reference, and through the parent.
			((Control) button).Enabled = false;
			Assert.Same (images [3], Box.Image);
			((Control) button).Enabled = true;
			Assert.Same (images [0], Box.Image);
			form.Enabled = false;
			Assert.Same (images [3], Box.Image);
			Assert.Equal ("off", button.Tooltip);
			button.Enabled = false;
			form.Enabled = true;
			// Re-enabling the parent does not undo the button's own Enabled = false.
			Assert.False (button.Enabled);
		}

		[Fact]
		public void PerformClickIsQueuedAndForcedByDefault ()
		{
			string [] click = { "Mouse MouseDown", "Button ButtonClicked", "Mouse MouseUp" };
			button.PerformClick ();
			// PerformClick posts the click and does not raise it at once; only the DoEvents below
			// delivers it.
			Assert.Empty (events);
			Application.DoEvents ();
			Assert.Equal (click, events);

			events.Clear ();
			button.Enabled = false;
			// Passing false does not click a disabled button, while the default call below forces
			// the full click anyway.
			button.PerformClick (false);
			Application.DoEvents ();
			Assert.Empty (events);
			button.PerformClick ();
			Application.DoEvents ();
			Assert.Equal (click, events);
		}

		[Fact]
		public void RepeatTimerClicksWhileHeldAndStopsOnRelease ()
		{
			button.SetImages (images);
			button.SetProperty (ButtonProperty.RepeatTimer, null);
			Raise ("OnMouseMove");
			Raise ("OnMouseDown", MouseButtons.Left);
			Pump (2500);
			// Holding the button for about 2.5 seconds yields two repeated clicks.
			Assert.Equal (2, events.Count (e => e == "Button ButtonClicked"));
			Raise ("OnMouseUp", MouseButtons.Left);
			Pump (1500);
			// The release adds one more click, and no further clicks arrive once the button is up.
			Assert.Equal (3, events.Count (e => e == "Button ButtonClicked"));
		}

		[Fact]
		public void CaptionResetAndTransparency ()
		{
			Label label = Box.Controls.OfType<Label> ().Single ();
			button.ButtonText = "Go";
			Assert.True (label.Visible);
			button.ButtonText = "";
			Assert.False (label.Visible);

			button.SetImages (images);
			button.ButtonImageAutoReset = true;
			Raise ("OnMouseMove");
			Raise ("OnMouseDown", MouseButtons.Left);
			Raise ("OnMouseUp", MouseButtons.Left);
			Assert.Same (images [0], Box.Image);
			Raise ("OnMouseMove");
			// With auto reset on, setting State to MouseUp by hand still leaves the normal picture
			// rather than the hover one.
			button.State = EventTypeButton.MouseUp;
			Assert.Same (images [0], Box.Image);

			button.SetProperty (ButtonProperty.Transparent, true);
			Assert.Equal (Color.Transparent, button.BackColor);
			button.SetProperty (ButtonProperty.Transparent, false);
			// Turning transparency off gives back the system control colour.
			Assert.Equal (SystemColors.Control, button.BackColor);
		}

		[Fact]
		public void ColorizeWithTintsTheShownPictureAndRemoveColorizeClearsIt ()
		{
			button.Image = Plain (Color.Blue);
			button.ColorizeWith = Color.FromArgb (128, 255, 0, 0);
			// Red at alpha 128 over pure blue gives about 255 × 128 / 255 = 128 red and 255 × 127
			// / 255 = 127 blue; the ranges allow for rounding.
			Assert.InRange (Shown.R, 126, 130);
			Assert.InRange (Shown.B, 125, 129);
			button.RemoveColorize ();
			Assert.Equal (Color.FromArgb (0, 0, 255), Shown);
		}
	}
}
