/*
 * Combines several Graphic objects into one, passing Draw, Update and entity changes on to each
 * child in insertion order. Children sit in a private list that is exposed read-only. Add ignores
 * duplicates and gives a new child the list's current Entity. Remove clears a child's Entity only
 * while it still matches the list's.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;

namespace Shipwreck.Graphics
{
	public class GraphicList : Graphic
	{
		private readonly List<Graphic> graphics = new List<Graphic>();

		public GraphicList()
		{
			Graphics = new ReadOnlyCollection<Graphic>(graphics);
		}

		public GraphicList(params Graphic[] graphics)
			: this()
		{
			foreach (Graphic graphic in graphics)
				Add(graphic);
		}

		public ReadOnlyCollection<Graphic> Graphics { get; private set; }

		public void Add(Graphic graphic)
		{
			if (!graphics.Contains(graphic))
			{
				graphics.Add(graphic);
				graphic.Entity = Entity;
			}
		}

		public override void Draw(IDrawer drawer, Camera camera)
		{
			// Hidden children are skipped when drawing but still receive Update.
			foreach (Graphic graphic in graphics)
				if (graphic.IsVisible)
					graphic.Draw(drawer, camera);
		}

		public void Remove(Graphic graphic)
		{
			if (graphics.Remove(graphic) && graphic.Entity==Entity)
				graphic.Entity = null;
		}

		public override void Update()
		{
			foreach (Graphic graphic in graphics)
				graphic.Update();
		}

		protected override void OnEntityChanged()
		{
			foreach (Graphic graphic in graphics)
				graphic.Entity = Entity;

			// Children are re-pointed before the base notification runs, so the change already
			// reaches them when it fires.
			base.OnEntityChanged();
		}
	}
}
