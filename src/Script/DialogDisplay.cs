/*
 * Lays out dialog text in a fixed-size box and reveals it one element at a time, three lines per
 * page, with an optional two-way choice at the end. Callers queue content with QueueText,
 * QueuePause, AddLineBreak and AddChoices, which word-wrap at queue time and record each element's
 * offset on its page. Update then moves elements one by one from the queue into the completed
 * list, and Draw renders the completed ones plus the one in progress. State drives the flow:
 * Animating runs until the queue drains or a page fills, then a waiting state holds until Continue
 * is called. A looping sound plays only while an element is being revealed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Text;

namespace Shipwreck.Script
{
    public class DialogDisplay
    {
        #region Fields

        /// <summary>
        /// Sizes are in pixels. MaxLines is both the page size used when queuing and the line limit
        /// checked while revealing.
        /// </summary>
        private const int InnerPaddingX = 6;
        private const int InnerPaddingY = 3;
        private const int LineHeight = 14;
        private const int MaxLines = 3;
        private const int OuterPadding = 4;
        /// <summary>
        /// Bounds reads this on every call, so changing it moves the box at once.
        /// </summary>
        public DialogDisplayLocation Location = DialogDisplayLocation.Bottom;
        /// <summary>
        /// When true, Draw leaves out both the choice arrow and the blinking continue marker.
        /// </summary>
        public bool SuppressInputIndicator;
        private readonly AtlasTexture background;
        private readonly AtlasTexture continueMarker;
        private readonly SpriteFont font;
        private readonly AtlasTexture marker;
        /// <summary>
        /// The element being revealed now. It is null between elements and goes back to null once
        /// the element finishes and joins completedElements.
        /// </summary>
        private IDialogElement currentElement;
        /// <summary>
        /// Layout position at queue time. X is the pixel width already used on the line, and Y is
        /// the line's top on the page (0, 14 or 28). Each queued text element gets a copy of it as
        /// its offset.
        /// </summary>
        private Point cursor;
        private readonly SoundEffectInstance dialogLoopSound;
        private int doneCountdown;
        private bool drawMarker;
        /// <summary>
        /// Counts the lines started on the page being shown. An element counts when it is taken
        /// from the queue with Offset.X of 0.
        /// </summary>
        private int lineCount;
        /// <summary>
        /// Counts Update calls in a waiting state. Every 15 calls it flips drawMarker, so the
        /// marker blinks on a 30-update cycle.
        /// </summary>
        private int markerBlinkTimer;
        /// <summary>
        /// Index of the line being queued on its page. It wraps to 0 after MaxLines, so queued
        /// offsets restart at the top of each page.
        /// </summary>
        private int queueLine;
        /// <summary>
        /// Text keys of the two options. Update chooses WaitingForChoice only when both are
        /// non-null as the queue drains.
        /// </summary>
        private readonly string[] choices = new string[2];
        private readonly List<IDialogElement> completedElements = new List<IDialogElement>();
        private readonly Queue<IDialogElement> elementQueue = new Queue<IDialogElement>();

        #endregion

        #region Constructors

        public DialogDisplay()
        {
            font = FontDatabase.GetFont("dialog");
            State = DialogDisplayState.Empty;
            background = TextureDB.GetTexture("dialog_background");
            marker = TextureDB.GetTexture("menu_arrow");
            continueMarker = TextureDB.GetTexture("dialog_continue");
            dialogLoopSound = Sfx.GetCue("dialog_loop");
        }

        #endregion

        #region Properties

        public Rectangle Bounds
        {
            get
            {
                // X is OuterPadding and the size comes from the background image. Y is 110 at the
                // bottom or 24 at the top, then the box grows one pixel above and below. At the
                // bottom this gives Y 109 and the image height plus 2.
                var r = new Rectangle(OuterPadding, 0, background.SourceRectangle.Width, background.SourceRectangle.Height);
                r.Y = (Location == DialogDisplayLocation.Bottom) ? 110 : 24;
                r.Y--;
                r.Height += 2;
                return r;
            }
        }

        public int CurrentChoice { get; private set; }
        public DialogDisplayState State { get; private set; }
        private int MaxLineWidth
        {
            // QueueText wraps any line whose width would reach this value, 18 pixels less than the
            // box width.
            get { return Bounds.Width - 18; }
        }

        #endregion

        #region Methods

        public void AddChoices(string optionA, string optionB)
        {
            choices[0] = optionA;
            choices[1] = optionB;
            CurrentChoice = 0;
            // A new line is started only when the cursor is mid-line, so a question that already
            // ends in a break gets no empty line.
            if (cursor.X != 0)
                AddLineBreak();
            QueueText("     " + TextDB.GetText(optionA).PlainText, Color.White, string.Empty);
            AddLineBreak();
            QueueText("     " + TextDB.GetText(optionB).PlainText, Color.White, string.Empty);
            AddLineBreak();
        }

        /// <summary>
        /// For example, queueLine 2 becomes 3, which equals MaxLines, so it resets to 0 with the
        /// cursor at Y 0, and later text gets offsets on a new page.
        /// </summary>
        public void AddLineBreak()
        {
            cursor.X = 0;
            cursor.Y += LineHeight;
            if (++queueLine == MaxLines)
            {
                queueLine = 0;
                cursor.Y = 0;
            }
        }

        /// <summary>
        /// Both directions go through SetChoiceIndex, which wraps, so moving up from the first
        /// option selects the second.
        /// </summary>
        public void ChoiceDown()
        {
            SetChoiceIndex(CurrentChoice + 1);
        }

        public void ChoiceUp()
        {
            SetChoiceIndex(CurrentChoice - 1);
        }

        /// <summary>
        /// Finishes at once everything that fits on the current page. That is the element in
        /// progress, then queued elements while fewer than MaxLines lines have started or the next
        /// element continues a line. A pause continues a line because its Offset.X is -1. The loop
        /// stops before an element that would open a fourth line, and currentElement is cleared so
        /// Update picks the waiting state.
        /// </summary>
        public void CompleteLines()
        {
            dialogLoopSound.Pause();
            if (currentElement != null)
            {
                currentElement.FinishNow();
                completedElements.Add(currentElement);
            }
            while (elementQueue.Count > 0 && (lineCount < MaxLines || elementQueue.Peek().Offset.X != 0))
            {
                currentElement = elementQueue.Dequeue();
                currentElement.FinishNow();
                completedElements.Add(currentElement);
                if (currentElement.Offset.X == 0)
                    lineCount++;
            }
            currentElement = null;
        }

        public void Continue()
        {
            // In any state other than the three waiting states, Continue does nothing.
            // CurrentChoice is not cleared, so the caller can still read the chosen index.
            if (State != DialogDisplayState.WaitingAtComplete && State != DialogDisplayState.WaitingForNewLine && State != DialogDisplayState.WaitingForChoice)
                return;

            choices[0] = null;
            choices[1] = null;
            if (State == DialogDisplayState.WaitingForChoice)
                Sfx.Play("menu_item_activate");

            // The new page starts with the element that caused the wait, and that element opens a
            // line, so lineCount starts at 1. The queue cannot be empty here, because this state
            // is only entered after peeking a next element.
            if (State == DialogDisplayState.WaitingForNewLine)
            {
                lineCount = 1;
                completedElements.Clear();
                currentElement = elementQueue.Dequeue();
            }
            if (elementQueue.Count > 0 || currentElement != null)
            {
                State = DialogDisplayState.Animating;
            }
            else
            {
                // Update counts 2 down to 0 and reaches Done on its second call, and Draw keeps
                // showing the box until then.
                State = DialogDisplayState.DoneNextFrame;
                doneCountdown = 2;
            }
        }

        public void Draw(IDrawer drawer)
        {
            if (State == DialogDisplayState.Empty || State == DialogDisplayState.Done)
                return;

            drawer.DrawTexture(background.Texture, new Vector2(Bounds.X, Bounds.Y), background.SourceRectangle, Color.White);
            // Each element draws relative to this point, 8 pixels right of and 3 pixels below the
            // box corner.
            var textOffset = new Point(Bounds.X + InnerPaddingX + 2, Bounds.Y + InnerPaddingY);
            foreach (var e in completedElements)
                e.Draw(drawer, font, textOffset);
            if (currentElement != null)
                currentElement.Draw(drawer, font, textOffset);

            if (!SuppressInputIndicator)
            {
                if (State == DialogDisplayState.WaitingForChoice)
                {
                    var markerY = textOffset.Y + (1 + CurrentChoice) * LineHeight + (LineHeight / 2) - (marker.SourceRectangle.Height / 2) + 1;
                    drawer.DrawTexture(marker.Texture, new Vector2(Bounds.Left + 5, markerY), marker.SourceRectangle, Color.White, Origin.TopLeft, 0f, 1f, Mirror.None);
                }
                else if (State == DialogDisplayState.WaitingForNewLine || State == DialogDisplayState.WaitingAtComplete)
                {
                    if (drawMarker)
                        drawer.DrawTexture(continueMarker.Texture, new Vector2(Bounds.Right - InnerPaddingX - continueMarker.SourceRectangle.Width / 2 - 2, Bounds.Bottom - InnerPaddingY - OuterPadding), continueMarker.SourceRectangle, Color.White, Origin.Bottom, 0f, 1f, Mirror.None);
                }
            }
        }

        public void QueuePause(int delay)
        {
            // The pause is revealed in queue order like text and holds back the following element
            // for delay updates.
            elementQueue.Enqueue(new DialogPause(delay));
        }

        /// <summary>
        /// Queues one element per wrapped line segment and leaves the cursor after the last
        /// segment, so the next call carries on along the same line. The suffix is measured but
        /// never queued. Its width counts only against the last word.
        /// </summary>
        public void QueueText(string text, Color color, string optionalSuffixForSpacingOnly)
        {
            var sb = new StringBuilder();
            var textIndex = 0;
            var extraWidth = (int)font.MeasureString(optionalSuffixForSpacingOnly).X;
            while (textIndex < text.Length)
            {
                var spaceIndex = text.IndexOf(' ', textIndex);
                if (spaceIndex == -1)
                    spaceIndex = text.Length;
                sb.Append(text.Substring(textIndex, spaceIndex - textIndex));
                var potentialWidth = cursor.X + (int)font.MeasureString(sb).X;
                if (spaceIndex == text.Length)
                    potentialWidth += extraWidth;
                // On overflow, the word just added is dropped and the line built so far is queued,
                // if there is any. Then the line breaks and the new line starts with that word.
                if (potentialWidth >= MaxLineWidth)
                {
                    sb.Length -= spaceIndex - textIndex;
                    if (sb.Length > 0)
                        elementQueue.Enqueue(new AnimatedText(sb.ToString(), color, cursor));
                    AddLineBreak();
                    sb.Length = 0;
                    sb.Append(text.Substring(textIndex, spaceIndex - textIndex));
                }
                // Every word but the last gets its space back, and a trailing space in the input
                // also stays on the last word. For example, "a b" first becomes "a ", then "b" is
                // added with the suffix width and fits, so "a b" is queued as one element.
                if (spaceIndex < text.Length || text[text.Length - 1] == ' ')
                    sb.Append(' ');
                textIndex = spaceIndex + 1;
            }
            if (sb.Length > 0)
            {
                elementQueue.Enqueue(new AnimatedText(sb.ToString(), color, cursor));
                cursor.X += (int)font.MeasureString(sb).X;
            }
            // Queuing into an empty display starts it animating, and any other state is left as it
            // is.
            if (State == DialogDisplayState.Empty)
                State = DialogDisplayState.Animating;
        }

        /// <summary>
        /// Location, SuppressInputIndicator and the loop sound are not touched here.
        /// </summary>
        public void Reset()
        {
            completedElements.Clear();
            elementQueue.Clear();
            currentElement = null;
            lineCount = 0;
            choices[0] = null;
            choices[1] = null;
            CurrentChoice = 0;
            queueLine = 0;
            cursor = new Point();
            State = DialogDisplayState.Empty;
        }

        public void SetChoiceIndex(int index)
        {
            // Ignored unless a choice is showing. The index wraps into 0..1, so -1 becomes 1 and 2
            // becomes 0. The change sound plays even if the index ends up the same.
            if (State != DialogDisplayState.WaitingForChoice)
                return;
            Sfx.Play("menu_item_change");
            while (index < 0)
                index += 2;
            while (index >= 2)
                index -= 2;
            CurrentChoice = index;
        }

        public void Update()
        {
            if (State == DialogDisplayState.DoneNextFrame)
            {
                doneCountdown--;
                if (doneCountdown <= 0)
                    State = DialogDisplayState.Done;
            }
            else if (State == DialogDisplayState.WaitingAtComplete || State == DialogDisplayState.WaitingForNewLine)
            {
                if (dialogLoopSound.State == SoundState.Playing)
                    dialogLoopSound.Pause();
                markerBlinkTimer++;
                if (markerBlinkTimer == 15)
                {
                    markerBlinkTimer = 0;
                    drawMarker = !drawMarker;
                }
            }
            else if (State == DialogDisplayState.Animating)
            {
                // With text animation off in the settings, the whole page finishes at once, and
                // the checks below pick the waiting state in the same call.
                if (!Settings.AnimatedText && State == DialogDisplayState.Animating)
                    CompleteLines();
                if (currentElement == null && elementQueue.Count == 0)
                {
                    if (choices[0] != null && choices[1] != null)
                    {
                        State = DialogDisplayState.WaitingForChoice;
                        dialogLoopSound.Pause();
                    }
                    else
                    {
                        State = DialogDisplayState.WaitingAtComplete;
                        dialogLoopSound.Pause();
                        markerBlinkTimer = 0;
                        drawMarker = true;
                    }
                }
                else
                {
                    if (currentElement == null)
                    {
                        // When the page is full and the next element opens a new line, Update
                        // stops here and waits for Continue instead of taking that element.
                        if (lineCount == MaxLines && elementQueue.Peek().Offset.X == 0)
                        {
                            State = DialogDisplayState.WaitingForNewLine;
                            dialogLoopSound.Pause();
                            markerBlinkTimer = 0;
                            drawMarker = true;
                            return;
                        }
                        currentElement = elementQueue.Dequeue();
                        if (currentElement.Offset.X == 0)
                            lineCount++;
                    }
                    // The loop sound is resumed if paused or started if stopped, so it runs only
                    // while an element is being revealed.
                    if (dialogLoopSound.State == SoundState.Paused)
                        dialogLoopSound.Resume();
                    else if (dialogLoopSound.State == SoundState.Stopped)
                        dialogLoopSound.Play();
                    currentElement.Update();
                    if (currentElement.IsDone)
                    {
                        completedElements.Add(currentElement);
                        currentElement = null;
                    }
                }
            }
            else
            {
                // Empty, Done and WaitingForChoice keep the loop sound silent.
                if (dialogLoopSound.State == SoundState.Playing)
                    dialogLoopSound.Pause();
            }
        }

        #endregion
    }

}
