namespace Shipwreck.Entities
{
	/// <summary>
	/// Marks an entity that is updated even when it is outside the camera's view.
	/// </summary>
	public interface IAlwaysUpdate
	{
	}
}
