/*
 * Defines the app's root Shell, whose constructor builds its layout from the paired XAML markup.
 */
using Microsoft.Maui.Controls;
using BelvoFen.GUI.Viwes;

namespace BelvoFen
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
