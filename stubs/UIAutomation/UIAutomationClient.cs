// Stand-in for Windows' UI Automation COM client (UIAutomationClient), which this machine does not have:
// the interfaces that the wrapper calls, and an element of a virtualized list that holds its item.
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    public static class UIA_PatternIds
    {
        public const int UIA_VirtualizedItemPatternId = 10020;
    }

    public interface IUIAutomationElement
    {
        object GetCurrentPattern(int patternId);
    }

    public interface IUIAutomationVirtualizedItemPattern
    {
        void Realize();
    }

    /// <summary>
    /// A virtualized item whose element is its own pattern object. Realize() realizes it, or throws the
    /// COM error set in RealizeError (UIA_E_ELEMENTNOTAVAILABLE once the item is gone).
    /// </summary>
    public class VirtualizedItemElement : IUIAutomationElement, IUIAutomationVirtualizedItemPattern
    {
        public const int UIA_E_ELEMENTNOTAVAILABLE = unchecked((int)0x80040201);

        public bool Realized;
        public int RealizeError;

        public object GetCurrentPattern(int patternId)
        {
            return patternId == UIA_PatternIds.UIA_VirtualizedItemPatternId ? this : null;
        }

        public void Realize()
        {
            if (RealizeError != 0)
                throw new COMException("Realize failed", RealizeError);
            Realized = true;
        }
    }
}
