// Stand-in for the MetroFramework UI library (MetroModernUI), which NuGet here does not serve: only the
// types that the forms use, each a plain subclass of its Windows Forms counterpart.
namespace MetroFramework.Forms
{
    public class MetroForm : System.Windows.Forms.Form { }
}

namespace MetroFramework.Controls
{
    public class MetroButton : System.Windows.Forms.Button { }
    public class MetroLabel : System.Windows.Forms.Label { }
    public class MetroLink : System.Windows.Forms.LinkLabel { }
    public class MetroTextBox : System.Windows.Forms.TextBox { }
    public class MetroToggle : System.Windows.Forms.CheckBox { }
}
