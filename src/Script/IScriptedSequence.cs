/*
 * Scripted sequence whose Step returns an IEnumerator.
 */
using System.Collections;

namespace Shipwreck.Script
{
	internal interface IScriptedSequence
	{
		IEnumerator Step();
	}
}
