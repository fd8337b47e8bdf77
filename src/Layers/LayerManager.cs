using System;
using System.Collections.Generic;
using Shipwreck.Graphics;
using Shipwreck.Input;

namespace Shipwreck.Layers {
  public static class LayerManager {
    private static readonly InputState emptyInput = new InputState();
    private static readonly List<Layer> layers = new List<Layer>();
    private static InputState realInput = new InputState();

    /// <summary>
    /// Adds the specified layer located at the top of the layer stack.
    /// </summary>
    /// <param name="screen">The layer to add.</param>
    public static void AddLayer(Layer screen) {
      layers.Add(screen);
      screen.OnAdded();
    }

    /// <summary>
    /// Draws all layers from bottom to top.
    /// </summary>
    /// <param name="drawer">The drawing system to use.</param>
    public static void Draw(IDrawer drawer) {
      if (layers.Count == 0) {
        return;
      }

      // the lowest index we'll start working at.
      var startLayerIndex = 0;

      // find the lowest layer we need to draw if we have blocking layers.
      startLayerIndex = layers.Count - 1;
      // Stops at index 0 even when nothing blocks, so the bottom layer is always drawn.
      for (; startLayerIndex > 0; startLayerIndex--) {
        if (layers[startLayerIndex].BlockDraws) {
          break;
        }
      }

      // draw from the lowest layer onwards
      for (var i = startLayerIndex; i < layers.Count; i++) {
        // Drawing bottom to top lets higher layers paint over lower ones.
        layers[i].Draw(drawer);
      }
    }

    /// <summary>
    /// Gets the first layer with the given type. This layer could be anywhere
    /// in the layer stack
    /// </summary>
    /// <typeparam name="T">The type of layer to find.</typeparam>
    /// <returns>The first located layer, or null if no layer was found.</returns>
    public static T FindLayerByType<T>() where T : Layer {
      // Searches from the top, so the topmost match wins; subclasses of T also match.
      for (var i = layers.Count - 1; i >= 0; i--) {
        if (typeof(T).IsAssignableFrom(layers[i].GetType())) {
          return layers[i] as T;
        }
      }
      return null;
    }

    /// <summary>
    /// Inserts a layer just below some reference layer.
    /// </summary>
    /// <param name="newLayer">The new layer to add.</param>
    /// <param name="referenceLayer">The reference layer below which the new layer should be inserted.</param>
    public static void InsertLayerBelowLayer(Layer newLayer, Layer referenceLayer) {
      // Compared by reference; when the reference layer is absent the new layer goes on top.
      for (var i = 0; i < layers.Count; i++) {
        if (layers[i] == referenceLayer) {
          layers.Insert(i, newLayer);
          newLayer.OnAdded();
          return;
        }
      }

      AddLayer(newLayer);
    }

    /// <summary>
    /// Iterates the visible layer stack from bottom to top and calls
    /// <see cref="Layer.PreDraw"/> for each layer.
    /// </summary>
    public static void PreDraw() {
      if (layers.Count == 0) {
        return;
      }

      // the lowest index we'll start working at.
      var startLayerIndex = 0;

      // find the lowest layer we need to draw if we have blocking layers.
      startLayerIndex = layers.Count - 1;
      // Uses BlockDraws, so PreDraw runs for exactly the layers Draw will draw.
      for (; startLayerIndex > 0; startLayerIndex--) {
        if (layers[startLayerIndex].BlockDraws) {
          break;
        }
      }

      // draw from the lowest layer onwards
      for (var i = startLayerIndex; i < layers.Count; i++) {
        layers[i].PreDraw();
      }
    }

    /// <summary>
    /// Removes all layers from the layer stack.
    /// </summary>
    public static void RemoveAllLayers() => RemoveAllLayers(false);

    public static void RemoveAllLayers(bool isGameQuitting) {
      // Goes top to bottom, and each layer is removed from the list before OnRemoved runs, so
      // callbacks see a stack without it.
      for (var i = layers.Count - 1; i >= 0; i--) {
        var layer = layers[i];
        layers.RemoveAt(i);
        layer.OnRemoved(isGameQuitting);
      }
    }

    /// <summary>
    /// Removes the specified layer wherever it is in the stack.
    /// </summary>
    /// <param name="layer"></param>
    public static void RemoveLayer(Layer layer) {
      // Removing a layer not in the stack is a no-op and OnRemoved is not called.
      if (!layers.Remove(layer)) {
        // didn't have the layer
        return;
      }

      layer.OnRemoved(false);
    }

    /// <summary>
    /// Removes all layers that return true for the given predicate.
    /// </summary>
    /// <example>All "overlay" layers.</example>
    /// <param name="predicate">The predicate that indicates which layers to remove.</param>
    public static void RemoveLayers(Predicate<Layer> predicate) {
      for (var i = layers.Count - 1; i >= 0; i--) {
        if (predicate(layers[i])) {
          var layer = layers[i];
          layers.RemoveAt(i);
          layer.OnRemoved(false);
        }
      }
    }

    /// <summary>
    /// Removes the layer at the top of the layer stack.
    /// </summary>
    public static void RemoveTopLayer() {
      if (layers.Count > 0) {
        var layer = layers[layers.Count - 1];
        layers.RemoveAt(layers.Count - 1);
        layer.OnRemoved(false);
      }
    }

    /// <summary>
    /// Iterates the visible layer stack from top to bottom and calls
    /// <see cref="Layer.Update"/> for each layer.
    /// </summary>
    /// <param name="dt">The amount of seconds since the last frame.</param>
    public static void Update(float dt) {
      if (layers.Count == 0) {
        return;
      }

      // poll the input system so that we have the latest input state
      realInput.Poll();

      // save a copy of our current input state. as we iterate from top to
      // bottom we may pass down modified input versions for layers. this
      // variable holds the latest/unaltered version so that each blocking layer
      // below it gets the modified input, not the original input.
      var updateInput = realInput;

      for (var i = layers.Count - 1; i >= 0; i--) {
        // OnRemoved or Update may shrink the list mid-loop; any index past its end is skipped.
        if (i >= layers.Count) {
          // this handles layers that removed themselves or other layers
          // i.e. something that asks for a new layer to be pushed will mess up
          // the index for this loop because that new layer will be at an index
          // just above this layer. no biggie. just skip the layers that
          // were removed early.
          continue;
        }

        var layer = layers[i];
        // Input comes before Update within each layer.
        layer.HandleInput(updateInput);
        layer.Update(dt);

        if (layer.BlockInput) {
          // Layers below an input-blocking layer still update but see empty input.
          updateInput = emptyInput;
        }

        if (layer.BlockUpdates) {
          // Layers below an update-blocking layer get neither input nor update this frame.
          break;
        }
      }
    }
  }
}
