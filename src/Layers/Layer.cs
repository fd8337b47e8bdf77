using Shipwreck.Graphics;
using Shipwreck.Input;

namespace Shipwreck.Layers {
  /// <summary>
  /// A layer can be used to encapsulate some behavior and presentation.
  /// </summary>
  public abstract class Layer {
    /// <summary>
    /// Gets or sets a value indicating if draws should be blocked
    /// of layers that are under this layer.
    /// </summary>
    public bool BlockDraws { get; set; }

    /// <summary>
    /// Gets or sets a value indicating if input should be blocked of layers
    /// that are under this layer.
    /// </summary>
    public bool BlockInput { get; set; }

    /// <summary>
    /// Gets or sets a value indicating if updates should be blocked of
    /// layers that are under this layer.
    /// </summary>
    public bool BlockUpdates { get; set; }

    /// <summary>
    /// Creates a new <see cref="Layer"/>.
    /// </summary>
    protected Layer() {
      // By default a layer hides and freezes everything below it; overlays must clear these flags.
      BlockInput = true;
      BlockUpdates = true;
      BlockDraws = true;
    }

    /// <summary>
    /// When overriden draws the layer.
    /// </summary>
    /// <param name="drawer">The drawing system to use.</param>
    public virtual void Draw(IDrawer drawer) {
    }

    /// <summary>
    /// When overriden handles any input for the layer.
    /// </summary>
    /// <param name="input">The current state of input.</param>
    public virtual void HandleInput(InputState input) {
    }

    /// <summary>
    /// Called when the layer is added.
    /// </summary>
    public virtual void OnAdded() {
    }

    /// <summary>
    /// Called when the layer is removed.
    /// </summary>
    public virtual void OnRemoved(bool isGameQuitting) {
    }

    /// <summary>
    /// When used does any preprocessing before the <see cref="Draw"/> method
    /// is called for the layer.
    /// </summary>
    public virtual void PreDraw() {
    }

    /// <summary>
    /// When overriden does updating/game logic for the layer.
    /// </summary>
    /// <param name="dt">The amount of seconds since the last frame.</param>
    public virtual void Update(float dt) {
    }
  }
}
