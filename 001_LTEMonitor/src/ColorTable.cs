using System.Drawing;

namespace LTEMonitor
{
    /// <summary>
    /// The colours and text that a status label shows for one reply value.
    /// </summary>
    internal class ColorTable
    {
        public ColorTable(Color backColor, Color foreColor, string text)
        {
            this.BackColor = backColor;
            this.ForeColor = foreColor;
            this.Text = text;
        }

        public Color BackColor
        { get; }
        public Color ForeColor
        { get; }
        public string Text
        { get; }
    }
}
