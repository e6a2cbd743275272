/*
 * COM contract for a balloon with an icon, visibility and text, shown with a timeout, title, text
 * and BalloonIcon.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace FENRATRA.UX
{
    [ComVisible(true)]
	[Guid("D337785D-52C2-428e-A68E-3F5B366444E1")]
    public interface IBalloon
    {
        Icon Icon { get; set; }
        bool Visible { get; set; }
        string Text { get; set; }
        void Show(int timeout, string title, string text, BalloonIcon icon);
        void SetIcon(string path);
        void Dispose();
    }
}
