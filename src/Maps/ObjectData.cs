/*
 * A placed map object: numeric type, bounds, rotation and string key/value properties.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Shipwreck.Maps
{
	public class ObjectData
	{
		public Rectangle Bounds;
		public float Rotation;
		public int Type;
		public Dictionary<string, string> Properties = new Dictionary<String, String>();
	}
}
