/*
 * Sink that receives finished log text to write.
 */
namespace Shipwreck.Logging
{
	public interface ILogMessageOutput
	{
		void WriteLog( string text );
	}
}
