/*
 * Concrete menu entries that react to input and keep their displayed text in step with their
 * value: an action button, an on/off toggle, a key binding and a clamped integer. Each HandleInput
 * returns true when it used the input, so the menu keeps its selection. Labels come from localized
 * strings looked up by key.
 */
using Shipwreck.Audio;
using Shipwreck.Graphics;
using Shipwreck.Input;
using Shipwreck.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Shipwreck.Menus
{
	/// <summary>
	/// Runs its callback, with Sound played first, when A or Start is pressed.
	/// </summary>
	class ActionMenuItem : TextMenuItem
	{
		private readonly System.Action callback;

		public string Sound = "menu_item_activate";

		public ActionMenuItem(string text, Point position, System.Action callback)
			: base(text, position)
		{
			this.callback = callback;
		}

		public override bool HandleInput(InputState input)
		{
			if (input.AJustPressed || input.StartJustPressed)
			{
				Sfx.Play(Sound);
				callback();
				return true;
			}

			return false;
		}
	}

	class BoolMenuItem : TextMenuItem
	{
		private static readonly string onText;
		private static readonly string offText;

		private readonly string baseText;
		private readonly System.Action<bool> callback;
		private bool state;

		/// <summary>
		/// The localized on and off labels are fetched once for all toggles, before the type is
		/// first used.
		/// </summary>
		static BoolMenuItem()
		{
			onText = TextDB.GetText("menu_on").PlainText;
			offText = TextDB.GetText("menu_off").PlainText;
		}

		public BoolMenuItem(string text, Point position, bool initial, System.Action<bool> callback)
			: base(text, position)
		{
			// baseText keeps the plain label, and Text is rebuilt from it after each change as the
			// label, a space, then the on or off word.
			baseText = TextDB.GetText(text).PlainText;
			state = initial;
			this.callback = callback;

			UpdateText();
		}

		public override bool HandleInput(InputState input)
		{
			// A, Start, Left or Right all toggle. The callback sees the new state before the text
			// is rebuilt.
			if (input.AJustPressed || input.StartJustPressed ||
				input.LeftJustPressed || input.RightJustPressed)
			{
				Sfx.Play("menu_item_change");
				state = !state;
				callback(state);
				UpdateText();
				return true;
			}

			return false;
		}

		private void UpdateText()
		{
			Text = string.Format("{0} {1}", baseText, state ? onText : offText);
		}
	}

	class ControlMenuItem : TextMenuItem
	{
		private readonly InputAction action;
		private readonly string actionText;
		public bool ListeningForKey;

		public ControlMenuItem(InputAction action, Point position) :
			base("controls", position)
		{
			// The label key is "controls_" plus the lower-cased action name, so an action named
			// Jump would use "controls_jump".
			actionText = TextDB.GetText("controls_" + action.ToString().ToLower()).PlainText;
			this.action = action;

			UpdateText();
		}

		public override bool HandleInput(InputState input)
		{
			// While listening, every input is consumed so the menu cannot move. The first listed
			// pressed key for which IsPressed is also true becomes the binding, and settings are
			// saved at once.
			if (ListeningForKey)
			{
				foreach (Keys key in Shipwreck.Input.Input.GetPressedKeys())
				{
					if (Shipwreck.Input.Input.IsPressed(key))
					{
						Sfx.Play("menu_item_activate");
						Settings.InputBindings[action] = key;
						ListeningForKey = false;
						UpdateText();
						Settings.Save();
						return true;
					}
				}

				// No key qualified yet, so the item keeps listening and still consumes the input.
				return true;
			}
			else if (input.AJustPressed || input.StartJustPressed)
			{
				Sfx.Play("menu_item_activate");
				ListeningForKey = true;
				UpdateText();
				return true;
			}

			return false;
		}

		private void UpdateText()
		{
			// Shows "?" while waiting for a key, otherwise the bound key's name.
			Text = string.Format("{0}: {1}", actionText,
				ListeningForKey ? "?" : Settings.InputBindings[action].ToString());
		}
	}

	class IntMenuItem : TextMenuItem
	{
		private readonly string baseText;
		private readonly System.Action<int> callback;
		private readonly int min, max;
		private int value;
		private readonly string valueFormat;

		public IntMenuItem(string text, Point position, int value, int min, int max,
			string valueFormat, System.Action<int> callback)
			: base(text, position)
		{
			baseText = TextDB.GetText(text).PlainText;
			this.value = value;
			this.min = min;
			this.max = max;
			this.valueFormat = valueFormat;
			this.callback = callback;

			UpdateText();
		}

		/// <summary>
		/// Right and Left are consumed even at the limits, so the menu never moves on them. The
		/// callback, text and sound update only when the clamped value actually changes; with max
		/// 10 and value 10, Right does nothing.
		/// </summary>
		public override bool HandleInput(InputState input)
		{
			if (input.RightJustPressed)
			{
				int oldValue = value;
				value = System.Math.Min(value + 1, max);
				if (value != oldValue)
				{
					callback(value);
					UpdateText();
					Sfx.Play("menu_item_change");
				}

				return true;
			}

			if (input.LeftJustPressed)
			{
				int oldValue = value;
				value = System.Math.Max(value - 1, min);
				if (value != oldValue)
				{
					Sfx.Play("menu_item_change");
					callback(value);
					UpdateText();
				}

				return true;
			}

			return false;
		}

		private void UpdateText()
		{
			// valueFormat follows a "{0} " prefix and must refer to the value as {1}. With "{1}%"
			// and value 70, the text is the label followed by 70%.
			Text = string.Format("{0} " + valueFormat, baseText, value);
		}
	}
}
