/*
 * Collects timestamped debug lines in memory and shows them in a plain read-only window on
 * request.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Quavoto
{
    /// <summary>
    /// Keeps timestamped log lines while Consts.DEBUG_ENABLED; Log is safe from any thread.
    /// </summary>
    public static class Debugger
    {
        static readonly List<string> lines = new List<string>();

        public static void Log(string message)
        {
            // With debugging off, calls return without locking or storing anything, so ShowWindow
            // then shows an empty box.
            if (!Consts.DEBUG_ENABLED)
                return;

            lock (lines)
            {
                // TrimEnd drops trailing line breaks so they do not add empty lines to the box.
                lines.Add(DateTime.Now.ToString(Consts.APP_TIME_FORMAT) + " " + message.TrimEnd());
            }
        }

        public static void ShowWindow()
        {
            var window = new Form { Text = "Quavoto debug", ClientSize = new System.Drawing.Size(600, 400) };
            var logBox = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
            lock (lines)
            {
                // The window gets a snapshot; lines logged later show only when it is opened
                // again.
                logBox.Lines = lines.ToArray();
            }
            window.Controls.Add(logBox);
            window.Show();
        }
    }
}
