namespace Shipwreck.Input
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;

    /// <summary>
    /// Manages all input in the game. Exposes methods for checking key and button state.
    /// </summary>
    public static class Input
    {
        public static LastInputType LastInputType;

        /// <summary>
        /// Stick deflection has to go beyond 0.15 on an axis to count as a direction.
        /// </summary>
        private const float ThumbstickThreshold = 0.15f;

        private static KeyboardState prevKey;
        private static KeyboardState currKey;
        private static readonly GamePadState[] prevPad = new GamePadState[4];
        private static readonly GamePadState[] currPad = new GamePadState[4];
        
        /// <summary>
        /// Returns an array of the current keys that are pressed.
        /// The array is fresh and is not a reference to the actual key state.
        /// Can be used in states when the currently pressed key can be anything.
        /// </summary>
        /// <returns>List of <see cref="Keys"/>.</returns>
        public static Keys[] GetPressedKeys()
        {
            return currKey.GetPressedKeys();
        }
        
        /// <summary>
        /// Returns true if the given <see cref="Keys"/> key is being currently held down.
        /// </summary>
        /// <param name="key"><see cref="Keys"/> to check.</param>
        /// <returns>True if key is currently down.</returns>
        public static bool IsDown(Keys key)
        {
            return currKey.IsKeyDown(key);
        }

        /// <summary>
        /// Returns true if the given <see cref="Buttons"/> is being currently held down.
        /// </summary>
        /// <param name="button"><see cref="Buttons"/> to check.</param>
        /// <returns>True if button is currently down.</returns>
        public static bool IsDown(Buttons button)
        {
            // Only the primary player's pad is read. The other pads are still polled in Update.
            return currPad[(int)ShipwreckGame.Instance.PrimaryPlayer].IsButtonDown(button);
        }

        /// <summary>
        /// Returns true if the <see cref="Keys"/> key was just pressed on the current frame.
        /// </summary>
        /// <param name="key"><see cref="Keys"/> to check.</param>
        /// <returns>True if key has been pressed.</returns>
        public static bool IsPressed(Keys key)
        {
            return currKey.IsKeyDown(key) && prevKey.IsKeyUp(key);
        }

        /// <summary>
        /// Returns true if the given <see cref="Buttons"/> was just pressed on the current frame.
        /// </summary>
        /// <param name="button"><see cref="Buttons"/> to check.</param>
        /// <returns>True if button has been pressed.</returns>
        public static bool IsPressed(Buttons button)
        {
            return currPad[(int)ShipwreckGame.Instance.PrimaryPlayer].IsButtonDown(button) && prevPad[(int)ShipwreckGame.Instance.PrimaryPlayer].IsButtonUp(button);
        }

        /// <summary>
        /// Reads pad slot i directly; i must be 0..3.
        /// </summary>
        public static bool IsPressed(Buttons button, int i)
        {
            return currPad[i].IsButtonDown(button) && prevPad[i].IsButtonUp(button);
        }

        /// <summary>
        /// Returns true if the left thumbstick is pressed in the specified direction.
        /// </summary>
        public static bool IsThumbstickDirectionDown(Buttons button)
        {
            GamePadState currState = currPad[(int)ShipwreckGame.Instance.PrimaryPlayer];
            switch (button)
            {
                case Buttons.LeftThumbstickDown:
                    return currState.ThumbSticks.Left.Y < (-ThumbstickThreshold);
                case Buttons.LeftThumbstickLeft:
                    return currState.ThumbSticks.Left.X < (-ThumbstickThreshold);
                case Buttons.LeftThumbstickRight:
                    return currState.ThumbSticks.Left.X > ThumbstickThreshold;
                case Buttons.LeftThumbstickUp:
                    return currState.ThumbSticks.Left.Y > ThumbstickThreshold;
            }

            return false;
        }

        /// <summary>
        /// Returns true if the left thumbstick is just now pressed in the specified direction.
        /// </summary>
        /// <param name="button">A left thumbstick direction button.</param>
        public static bool IsThumbstickDirectionPressed(Buttons button)
        {
            GamePadState currState = currPad[(int)ShipwreckGame.Instance.PrimaryPlayer];
            GamePadState prevState = prevPad[(int)ShipwreckGame.Instance.PrimaryPlayer];
            switch(button)
            {
                case Buttons.LeftThumbstickDown:
                    if(currState.ThumbSticks.Left.Y < (-ThumbstickThreshold))
                    {
                        // Edge trigger: the previous frame had to be above the negative threshold.
                        // A value exactly at -0.15 counts as neither held nor released.
                        return prevState.ThumbSticks.Left.Y > (-ThumbstickThreshold);
                    }
                    break;
                case Buttons.LeftThumbstickLeft:
                    if(currState.ThumbSticks.Left.X < (-ThumbstickThreshold))
                    {
                        return prevState.ThumbSticks.Left.X > (-ThumbstickThreshold);
                    }
                    break;
                case Buttons.LeftThumbstickRight:
                    if(currState.ThumbSticks.Left.X > ThumbstickThreshold)
                    {
                        return prevState.ThumbSticks.Left.X < ThumbstickThreshold;
                    }
                    break;
                case Buttons.LeftThumbstickUp:
                    if(currState.ThumbSticks.Left.Y > ThumbstickThreshold)
                    {
                        return prevState.ThumbSticks.Left.Y < ThumbstickThreshold;
                    }
                    break;
            }

            return false;
        }
        
        /// <summary>
        /// Should be called at the beginning of the frame when new input values should be fetched.
        /// </summary>
        public static void Update()
        {
            prevKey = currKey;
            // When the window is inactive the keyboard reads as nothing held, so keys held during
            // focus loss don't stick.
            currKey = ShipwreckGame.Instance.IsActive ? Keyboard.GetState() : default(KeyboardState);
            // Any change to the keyboard state, press or release, marks keyboard as the last
            // input.
            if (currKey != prevKey)
            {
                LastInputType = LastInputType.Keyboard;
            }

            for (int i = 0; i < 4; i++)
            { 
                prevPad[i] = currPad[i];
                currPad[i] = GamePad.GetState((PlayerIndex)i);
                // A new packet number means the pad reported new input, so it becomes the last
                // input type.
                if (currPad[i].PacketNumber != prevPad[i].PacketNumber)
                {
                    LastInputType = LastInputType.Gamepad;
                }
            }
        }
    }
}
