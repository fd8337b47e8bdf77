/*
 * Reveals a dialog string a little at a time. Each Update advances a frame counter, and every
 * second frame it appends the next character to the buffer that Draw renders. FinishNow copies the
 * remainder at once, and IsDone compares the buffer length with the full text.
 */
using System;
using System.Text;
using Shipwreck.Graphics;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shipwreck.Script
{
	public class AnimatedText : IDialogElement
	{
		static readonly int FramesPerCharacter = 2;

		private readonly StringBuilder text = new StringBuilder();
		public String FullText;
		private int character;
		private int timer;

		public AnimatedText(string text, Color color, Point offset)
		{
			this.FullText = text;
			this.Color = color;
			this.Offset = offset;
			this.text.Length = 0;
			this.timer = 0;
			this.character = 0;
		}

		public bool IsDone => text.Length == FullText.Length;

		public Point Offset { get; set; }
		public Color Color = Color.White;

		public void Draw(IDrawer drawer, SpriteFont font, Point position)
		{
			drawer.DrawString(font, text, Offset.ToVector2() + position.ToVector2(), Color);
		}

		public void FinishNow()
		{
			text.Length = 0;
			text.Append(FullText);
			character = FullText.Length;
		}

		public void Update()
		{
			++timer;
			// Any spaces that follow a revealed character are appended in the same step. For "a
			// b", the second Update shows "a " and two more show "a b".
			while (timer >= FramesPerCharacter && character < FullText.Length)
			{
				text.Append(FullText[character]);
				++character;
				while (character < FullText.Length && FullText[character] == ' ')
				{
					text.Append(FullText[character]);
					++character;
				}
				timer = 0;
			}
		}
	}
}
