/*
 * Registry of the built-in transitions: a static constructor fills one list, each entry pairing a
 * localized name from MessageTable, a char code and a factory that makes the ITransition. In and
 * Out both expose that same list in registration order, which is also the order callers enumerate.
 * Reading Transition calls the factory each time, so the caller decides whether to keep the object
 * it gets. Entries are fixed once built; nothing here removes or replaces them.
 */
using System;
using System.Collections.Generic;

namespace melvimex
{
    // トランジションのデータ
    public class TransitionData
    {
        readonly string name;
        readonly string char_code;
        readonly Func<ITransition> factory;

        /// <summary>
        /// Filled once by the static constructor; nothing else here adds to it.
        /// </summary>
        static List<TransitionData> transitions = new List<TransitionData>();

        /// <summary>
        /// Runs on first use of TransitionData, so MessageTable and Engine.CultureInfo must be
        /// usable by then, and names keep the culture current at that moment. If a lookup throws
        /// here, the type fails with TypeInitializationException and stays unusable for the rest of
        /// the process.
        /// </summary>
        static TransitionData()
        {
            transitions.Add(new TransitionData(MessageTable.get("textTransitionOverlap"), TransitionCharCodes.Overlap, new OverlapTransitionProvider(0, 0, 0).GetTransitionFactory()));
            // Blur, XBlur and YBlur differ only in the provider's second and third arguments: 16
            // and 16, 16 and 0, 0 and 16. Overlap passes zeros throughout.
            transitions.Add(new TransitionData(MessageTable.get("textTransitionBlur"), TransitionCharCodes.Blur, new OverlapTransitionProvider(5, 16, 16).GetTransitionFactory()));
            transitions.Add(new TransitionData(MessageTable.get("textTransitionXBlur"), TransitionCharCodes.XBlur, new OverlapTransitionProvider(5, 16, 0).GetTransitionFactory()));
            transitions.Add(new TransitionData(MessageTable.get("textTransitionYBlur"), TransitionCharCodes.YBlur, new OverlapTransitionProvider(5, 0, 16).GetTransitionFactory()));
            // Move entries come one per direction, with false here and true in the Alpha variants
            // below; each call of the lambda makes a new MoveTransition.
            transitions.Add(new TransitionData(MessageTable.get("textTransitionMoveLeft"), TransitionCharCodes.MoveLeft, () => new MoveTransition(MoveTransition.MoveDirection.Left, false)));
            transitions.Add(new TransitionData(MessageTable.get("textTransitionMoveRight"), TransitionCharCodes.MoveRight, () => new MoveTransition(MoveTransition.MoveDirection.Right, false)));
            transitions.Add(new TransitionData(MessageTable.get("textTransitionMoveTop"), TransitionCharCodes.MoveTop, () => new MoveTransition(MoveTransition.MoveDirection.Top, false)));
            transitions.Add(new TransitionData(MessageTable.get("textTransitionMoveBottom"), TransitionCharCodes.MoveBottom, () => new MoveTransition(MoveTransition.MoveDirection.Bottom, false)));
            transitions.Add(new TransitionData(MessageTable.get("textTransitionMoveLeftAlpha"), TransitionCharCodes.MoveLeftAlpha, () => new MoveTransition(MoveTransition.MoveDirection.Left, true)));
            transitions.Add(new TransitionData(MessageTable.get("textTransitionMoveRightAlpha"), TransitionCharCodes.MoveRightAlpha, () => new MoveTransition(MoveTransition.MoveDirection.Right, true)));
            transitions.Add(new TransitionData(MessageTable.get("textTransitionMoveTopAlpha"), TransitionCharCodes.MoveTopAlpha, () => new MoveTransition(MoveTransition.MoveDirection.Top, true)));
            transitions.Add(new TransitionData(MessageTable.get("textTransitionMoveBottomAlpha"), TransitionCharCodes.MoveBottomAlpha, () => new MoveTransition(MoveTransition.MoveDirection.Bottom, true)));
            // Zoom factors are 2.0 and 1.2 for the zoom-in entries, 0.5 and 0.8 for the zoom-out
            // ones.
            transitions.Add(new TransitionData(MessageTable.get("textTransitionZoomIn"), TransitionCharCodes.ZoomIn, () => new ZoomTransition(2.0f)));
            transitions.Add(new TransitionData(MessageTable.get("textTransitionZoomOut"), TransitionCharCodes.ZoomOut, () => new ZoomTransition(0.5f)));
            transitions.Add(new TransitionData(MessageTable.get("textTransitionZoomInSmall"), TransitionCharCodes.ZoomInSmall, () => new ZoomTransition(1.2f)));
            transitions.Add(new TransitionData(MessageTable.get("textTransitionZoomOutSmall"), TransitionCharCodes.ZoomOutSmall, () => new ZoomTransition(0.8f)));
            // White takes its factory from a provider, like Overlap and the blurs; Glow makes a
            // new EmphasizeTransition on each call.
            transitions.Add(new TransitionData(MessageTable.get("textTransitionWhite"), TransitionCharCodes.White, new WhiteTransitionProvider().GetTransitionFactory()));
            transitions.Add(new TransitionData(MessageTable.get("textTransitionGlow"), TransitionCharCodes.Glow, () => new EmphasizeTransition()));
            // Wipe left maps to HorizontalReverse and right to Horizontal; top maps to
            // VerticalReverse and bottom to Vertical.
            transitions.Add(new TransitionData(MessageTable.get("textTransitionWipeLeft"), TransitionCharCodes.WipeLeft, () => new WipeTransition(WipeTransition.WipeDirection.HorizontalReverse)));
            transitions.Add(new TransitionData(MessageTable.get("textTransitionWipeRight"), TransitionCharCodes.WipeRight, () => new WipeTransition(WipeTransition.WipeDirection.Horizontal)));
            transitions.Add(new TransitionData(MessageTable.get("textTransitionWipeTop"), TransitionCharCodes.WipeTop, () => new WipeTransition(WipeTransition.WipeDirection.VerticalReverse)));
            transitions.Add(new TransitionData(MessageTable.get("textTransitionWipeBottom"), TransitionCharCodes.WipeBottom, () => new WipeTransition(WipeTransition.WipeDirection.Vertical)));
        }

        /// <summary>
        /// Stores the three values as given, with no checks.
        /// </summary>
        public TransitionData(string name, string char_code, Func<ITransition> factory)
        {
            this.name = name;
            this.char_code = char_code;
            this.factory = factory;
        }

        public string Name
        {
            get { return name; }
        }

        public string CharCode
        {
            get { return char_code; }
        }

        /// <summary>
        /// Calls the factory on every access; the overlap and white factories hand out one cached
        /// instance.
        /// </summary>
        public ITransition Transition
        {
            get { return factory(); }
        }

        public static IEnumerable<TransitionData> In
        {
            get { return transitions; }
        }

        /// <summary>
        /// Returns the very same list as In, so both offer every transition in the same order.
        /// </summary>
        public static IEnumerable<TransitionData> Out
        {
            get { return transitions; }
        }
    }
}
