/*
 * Runs the message loop with ApplicationContainer as context and no main form.
 */
using System;
using System.Windows.Forms;

namespace Quavoto
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new ApplicationContainer());
        }
    }
}
