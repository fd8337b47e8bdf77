/*
 * A map layer holding placed objects in the order they were read.
 */
using System.Collections.Generic;

namespace Shipwreck.Maps
{
	public class ObjectLayerData : LayerData
	{
		public List<ObjectData> Objects = new List<ObjectData>();
	}
}
