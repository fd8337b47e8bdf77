/*
 * A dialog queue element that draws nothing and only holds back the next element for a number of
 * updates. FinishNow ends it at once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Graphics;

namespace Shipwreck.Script
{
    internal class DialogPause : IDialogElement
    {
        #region Fields

        private int timer;

        #endregion

        #region Constructors

        public DialogPause(int length)
        {
            // Because Offset.X is -1, a pause never counts as a line start and never causes a page
            // break.
            Offset = new Point(-1, -1);
            timer = length;
        }

        #endregion

        #region Properties

        public bool IsDone
        {
            // For example, length 3 counts down through 2, 1 and 0. A length of 0 or less is done
            // before any update.
            get { return timer <= 0; }
        }

        public Point Offset { get; set; }

        #endregion

        #region Methods

        public void Draw(IDrawer drawer, SpriteFont font, Point position)
        {
        }

        public void FinishNow()
        {
            timer = 0;
        }

        public void Update()
        {
            timer--;
        }

        #endregion
    }
}
