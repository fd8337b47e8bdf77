/*
 * Base for tile and object map layers, carrying the layer name.
 */
using System;

namespace Shipwreck.Maps
{
	public abstract class LayerData
	{
		public String Name;
	}
}
