// Stand-in for the UI Automation wrapper library (UIAComWrapper), which NuGet here does not serve: only
// what VirtualizedItemPattern uses, joined as the library joins it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Automation;

namespace System.Windows.Automation.Provider { }

namespace System.Windows.Automation
{
    public class AutomationPattern
    {
        internal readonly int Id;

        internal AutomationPattern(int id)
        {
            Id = id;
        }
    }

    public static class VirtualizedItemPatternIdentifiers
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern(UIAutomationClient.UIA_PatternIds.UIA_VirtualizedItemPatternId);
    }

    public class BasePattern
    {
        internal BasePattern(AutomationElement el, bool cached) { }
    }

    public sealed class AutomationElement
    {
        private readonly UIAutomationClient.IUIAutomationElement _obj;

        public AutomationElement(UIAutomationClient.IUIAutomationElement obj)
        {
            _obj = obj;
        }

        /// <summary>
        /// Hands the element's pattern object to the pattern's wrapper; null where it has none.
        /// </summary>
        public object GetCurrentPattern(AutomationPattern pattern)
        {
            return UIAComWrapperInternal.Schema.Wrappers[pattern](this, _obj.GetCurrentPattern(pattern.Id), false);
        }
    }

    public class ElementNotAvailableException : SystemException
    {
        public ElementNotAvailableException(Exception innerException) : base("The element is not available.", innerException) { }
    }

    public class ElementNotEnabledException : InvalidOperationException
    {
        public ElementNotEnabledException(Exception innerException) : base("The element is not enabled.", innerException) { }
    }
}

namespace UIAComWrapperInternal
{
    internal static class Schema
    {
        internal static readonly Dictionary<AutomationPattern, Func<AutomationElement, object, bool, object>> Wrappers =
            new Dictionary<AutomationPattern, Func<AutomationElement, object, bool, object>>
            {
                { VirtualizedItemPattern.Pattern, VirtualizedItemPattern.Wrap },
            };
    }

    internal static class Utility
    {
        /// <summary>
        /// Maps UI Automation's COM errors to its managed exceptions; false for any other HRESULT.
        /// </summary>
        internal static bool ConvertException(COMException e, out Exception uiaException)
        {
            switch ((uint)e.ErrorCode)
            {
                case 0x80040201: // UIA_E_ELEMENTNOTAVAILABLE
                    uiaException = new ElementNotAvailableException(e);
                    return true;
                case 0x80040200: // UIA_E_ELEMENTNOTENABLED
                    uiaException = new ElementNotEnabledException(e);
                    return true;
            }
            uiaException = null;
            return false;
        }
    }
}
