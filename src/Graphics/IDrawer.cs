/*
 * Drawing contract bracketed by Begin and End, where the two-argument Begin takes blend and
 * stencil modes. DrawString and DrawTexture come in overloads that vary the text type (string or
 * StringBuilder), the origin (a Vector2 offset or a named Origin anchor) and the scale (a uniform
 * float or a per-axis Vector2), each with Mirror flags. FillRectangle and StrokeRectangle draw
 * plain rectangles, and the stroke overloads add a thickness and a strokeInside flag.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shipwreck.Graphics
{
	public interface IDrawer
	{
		void Begin();

		void Begin( BlendMode blendMode, StencilMode stencilMode );

		void DrawString( SpriteFont font, string text, Vector2 point, Color color );

		void DrawString( SpriteFont font, string text, Vector2 point, Color color,
		                 Vector2 origin, float rotation, float scale, Mirror mirror );

		void DrawString( SpriteFont font, string text, Vector2 point, Color color,
		                 Vector2 origin, float rotation, Vector2 scale, Mirror mirror );

		/// <summary>
		/// Defaults give rotation 0, scale 1 and Mirror.None, so a caller only has to supply the
		/// anchor.
		/// </summary>
		void DrawString( SpriteFont font, string text, Vector2 point, Color color,
		                 Origin origin, float rotation = 0, float scale = 1, Mirror mirror = Mirror.None );

		void DrawString( SpriteFont font, string text, Vector2 point, Color color,
		                 Origin origin, float rotation, Vector2 scale, Mirror mirror );

		void DrawString( SpriteFont font, StringBuilder text, Vector2 point, Color color );

		void DrawString( SpriteFont font, StringBuilder text, Vector2 point, Color color,
		                 Vector2 origin, float rotation, float scale, Mirror mirror );

		void DrawString( SpriteFont font, StringBuilder text, Vector2 point, Color color,
		                 Vector2 origin, float rotation, Vector2 scale, Mirror mirror );

		void DrawString( SpriteFont font, StringBuilder text, Vector2 point, Color color,
		                 Origin origin, float rotation, float scale, Mirror mirror );

		void DrawString( SpriteFont font, StringBuilder text, Vector2 point, Color color,
		                 Origin origin, float rotation, Vector2 scale, Mirror mirror );

		void DrawTexture( Texture2D texture, Vector2 point, Rectangle? sourceRect, Color color );

		void DrawTexture( Texture2D texture, Vector2 point, Rectangle? sourceRect, Color color,
		                  Vector2 origin, float rotation, float scale, Mirror mirror );

		void DrawTexture( Texture2D texture, Vector2 point, Rectangle? sourceRect, Color color,
		                  Vector2 origin, float rotation, Vector2 scale, Mirror mirror );

		/// <summary>
		/// As with strings, the anchor overload defaults rotation, scale and mirroring.
		/// </summary>
		void DrawTexture( Texture2D texture, Vector2 point, Rectangle? sourceRect, Color color,
		                  Origin origin, float rotation = 0, float scale = 1, Mirror mirror = Mirror.None );

		void DrawTexture( Texture2D texture, Vector2 point, Rectangle? sourceRect, Color color,
		                  Origin origin, float rotation, Vector2 scale, Mirror mirror );

		void End();

		void FillRectangle( Rectangle rectangle, Color fillColor );

		void StrokeRectangle( Rectangle rectangle, Color strokeColor );
		void StrokeRectangle( Rectangle rectangle, Color strokeColor, int thickness );
		void StrokeRectangle( Rectangle rectangle, Color strokeColor, int thickness, bool strokeInside );
	}
}
