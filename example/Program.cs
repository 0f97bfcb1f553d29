/*
 * Builds a window with two image buttons from the ButtonControl library and writes their events to
 * the console. The left button gets one picture and a repeat timer, so holding it keeps raising
 * clicks. The right button gets all four state pictures explicitly, and each click on it toggles
 * whether the left button is enabled. Both are added to the form before Application.Run starts the
 * message loop.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ButtonControl;

namespace Example
{
	static class Program
	{
		// A plain picture drawn in code, with a frame so the four states stay apart.
		static Image Picture (Color fill, int width, int height)
		{
			Bitmap bmp = new Bitmap (width, height);
			using (Graphics g = Graphics.FromImage (bmp))
			{
				g.Clear (fill);
				// The width - 1 and height - 1 keep the outline inside the bitmap; a rectangle of
				// the full size would lose its right and bottom edges.
				g.DrawRectangle (Pens.Black, 0, 0, width - 1, height - 1);
			}
			return bmp;
		}

		[STAThread]
		static void Main ()
		{
			Form form = new Form ();
			form.Text = "ButtonControl example";
			form.ClientSize = new Size (300, 130);

			// The hover, pressed and disabled pictures are derived from this one.
			ButtonControl.Button first = new ButtonControl.Button ();
			first.Location = new Point (20, 20);
			first.Image = Picture (Color.SteelBlue, 120, 40);
			first.ButtonText = "Hold me";
			// The first text is the tooltip while enabled, the second the one while disabled.
			first.SetTooltip ("Click, hold or right-click", "Disabled");
			// Null passes no value with the repeat timer property, so the click repeats while the
			// mouse is held.
			first.SetProperty (ButtonProperty.RepeatTimer, null);
			first.EventButton += (sender, e) => Console.WriteLine ("EventButton " + e.Event);
			first.EventMouse += (sender, e) =>
			{
				// Moves fire on every mouse step and would flood the console, so only the other
				// mouse events are printed.
				if (e.Event != EventTypeButton.MouseMove)
					Console.WriteLine ("EventMouse " + e.Event);
			};

			ButtonControl.Button second = new ButtonControl.Button ();
			second.Location = new Point (160, 20);
			// The pictures go in the order normal, hover, pressed, disabled.
			second.SetImages (new Image [] { Picture (Color.LightGray, 120, 40), Picture (Color.White, 120, 40), Picture (Color.Gray, 120, 40), Picture (Color.DarkGray, 120, 40) });
			second.ButtonText = "Enable / disable";
			second.EventButton += (sender, e) =>
			{
				// Only ButtonClicked counts, so mouse and right-button events from this button
				// leave the left one as it is.
				if (e.Event == EventTypeButton.ButtonClicked)
					first.Enabled = !first.Enabled;
			};

			form.Controls.Add (first);
			form.Controls.Add (second);
			Application.Run (form);
		}
	}
}
