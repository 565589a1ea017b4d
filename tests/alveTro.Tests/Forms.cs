using System.Windows.Forms;

namespace alveTro.Tests
{
    static class Forms
    {
        // A control of the form, by its name, as the designer code names it.
        internal static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }
    }
}
