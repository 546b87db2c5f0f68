/*
 * Declares a form that only sets its window title.
 */
using System.Windows.Forms;

namespace Allebex
{
    public class FormBroadcast : Form
    {
        public FormBroadcast()
        {
            this.Text = "Групповая настройка";
        }
    }
}
