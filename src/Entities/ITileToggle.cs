/*
 * Single method asking an object to refresh the tiles it toggles.
 */
namespace Shipwreck.Entities
{
	internal interface ITileToggle
	{
		void UpdateTiles();
	}
}
