/*
 * Wraps a UI Automation COM VirtualizedItem pattern object as a BasePattern tied to an
 * AutomationElement. Wrap is the factory: it returns null for a null pattern and otherwise casts
 * and stores it. Realize forwards to the COM call and turns a COMException into the exception
 * ConvertException supplies, or rethrows the original when none is supplied.
 */
using System.Windows.Automation.Provider;

namespace System.Windows.Automation
{
    public class VirtualizedItemPattern : BasePattern
    {
        private UIAutomationClient.IUIAutomationVirtualizedItemPattern _pattern;
        private VirtualizedItemPattern(AutomationElement el, UIAutomationClient.IUIAutomationVirtualizedItemPattern pattern,
            bool cached) : base(el, cached)
        {
            _pattern = pattern;
        }

        public void Realize()
        {
            try
            {
                _pattern.Realize();
            }
            catch(System.Runtime.InteropServices.COMException e)
            {
                Exception ex;
                // throw ex starts a new stack trace, while the bare throw keeps the COM
                // exception's own trace.
                if(UIAComWrapperInternal.Utility.ConvertException(e, out ex))
                    throw ex;
                else
                    throw;
            }
        }
        
        internal static object Wrap(AutomationElement el, object pattern, bool cached)
        {
            if (pattern != null)
                return new VirtualizedItemPattern(el, (UIAutomationClient.IUIAutomationVirtualizedItemPattern)pattern, cached);

            return null;
        }
        
        public static readonly AutomationPattern Pattern = VirtualizedItemPatternIdentifiers.Pattern;
    }
}
