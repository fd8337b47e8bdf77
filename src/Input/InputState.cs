/*
 * Gathers keyboard bindings from Settings and fixed gamepad buttons into one snapshot of actions
 * for each frame. Poll reads the static Input class, so Input.Update must run earlier in the frame
 * for both held and just-pressed values to be current. A held flag ORs the bound key with a
 * gamepad button, plus the left thumbstick for directions. A just-pressed flag ORs edge checks on
 * the same sources. Movement is then derived from the held direction flags.
 */
namespace Shipwreck.Input
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;

    public struct InputState
    {
        public bool Up;
        public bool Down;
        public bool Left;
        public bool Right;
        public bool A;
        public bool B;
        public bool Start;
        public bool Back;

        public bool UpJustPressed;
        public bool DownJustPressed;
        public bool LeftJustPressed;
        public bool RightJustPressed;
        public bool AJustPressed;
        public bool BJustPressed;
        public bool StartJustPressed;
        public bool BackJustPressed;

        public bool OpenInventory;
        public bool PauseGame;

        public Vector2 Movement;

        public void Poll()
        {
            // Gamepad checks read only the primary player's pad. Thumbstick directions count once
            // past the 0.15 dead zone on the left stick.
            this.Up = Input.IsDown(Settings.InputBindings[InputAction.Up]) || Input.IsDown(Buttons.DPadUp) || Input.IsThumbstickDirectionDown(Buttons.LeftThumbstickUp);
            this.Down = Input.IsDown(Settings.InputBindings[InputAction.Down]) || Input.IsDown(Buttons.DPadDown) || Input.IsThumbstickDirectionDown(Buttons.LeftThumbstickDown);
            this.Left = Input.IsDown(Settings.InputBindings[InputAction.Left]) || Input.IsDown(Buttons.DPadLeft) || Input.IsThumbstickDirectionDown(Buttons.LeftThumbstickLeft);
            this.Right = Input.IsDown(Settings.InputBindings[InputAction.Right]) || Input.IsDown(Buttons.DPadRight) || Input.IsThumbstickDirectionDown(Buttons.LeftThumbstickRight);
            this.A = Input.IsDown(Settings.InputBindings[InputAction.A]) || Input.IsDown(Buttons.A);
            // On the gamepad, B is the X button, while the gamepad's B button counts as Back.
            this.B = Input.IsDown(Settings.InputBindings[InputAction.B]) || Input.IsDown(Buttons.X);
            this.Start = Input.IsDown(Settings.InputBindings[InputAction.Start]) || Input.IsDown(Buttons.Start);
            this.Back = Input.IsDown(Settings.InputBindings[InputAction.Back]) || Input.IsDown(Buttons.Back) || Input.IsDown(Buttons.B);
            // A just-pressed thumbstick direction means the stick crossed the dead-zone threshold
            // between the previous frame and this one.
            this.UpJustPressed = Input.IsPressed(Settings.InputBindings[InputAction.Up]) || Input.IsPressed(Buttons.DPadUp) || Input.IsThumbstickDirectionPressed(Buttons.LeftThumbstickUp);
            this.DownJustPressed = Input.IsPressed(Settings.InputBindings[InputAction.Down]) || Input.IsPressed(Buttons.DPadDown) || Input.IsThumbstickDirectionPressed(Buttons.LeftThumbstickDown);
            this.LeftJustPressed = Input.IsPressed(Settings.InputBindings[InputAction.Left]) || Input.IsPressed(Buttons.DPadLeft) || Input.IsThumbstickDirectionPressed(Buttons.LeftThumbstickLeft);
            this.RightJustPressed = Input.IsPressed(Settings.InputBindings[InputAction.Right]) || Input.IsPressed(Buttons.DPadRight) || Input.IsThumbstickDirectionPressed(Buttons.LeftThumbstickRight);
            this.AJustPressed = Input.IsPressed(Settings.InputBindings[InputAction.A]) || Input.IsPressed(Buttons.A);
            this.BJustPressed = Input.IsPressed(Settings.InputBindings[InputAction.B]) || Input.IsPressed(Buttons.X);
            this.StartJustPressed = Input.IsPressed(Settings.InputBindings[InputAction.Start]) || Input.IsPressed(Buttons.Start);
            this.BackJustPressed = Input.IsPressed(Settings.InputBindings[InputAction.Back]) || Input.IsPressed(Buttons.Back) || Input.IsPressed(Buttons.B);
            // These share key bindings with Start and Back but use different gamepad buttons. The
            // bound Start key sets both StartJustPressed and OpenInventory. The gamepad Start
            // button sets both StartJustPressed and PauseGame.
            this.OpenInventory = Input.IsPressed(Settings.InputBindings[InputAction.Start]) || Input.IsPressed(Buttons.Y);
            this.PauseGame = Input.IsPressed(Settings.InputBindings[InputAction.Back]) || Input.IsPressed(Buttons.Start);

            // Movement is rebuilt on every poll, and Up is negative Y. Holding Left and Right
            // together gives X = 0. Holding Right and Up gives (1, -1), which is not normalized,
            // so its length is about 1.41.
            this.Movement = Vector2.Zero;
            if (this.Left)
            {
                this.Movement.X--;
            }

            if (this.Right)
            {
                this.Movement.X++;
            }

            if (this.Up)
            {
                this.Movement.Y--;
            }

            if (this.Down)
            {
                this.Movement.Y++;
            }
        }
    }
}
