/*
 * Backs the main page: holds the observable list of colour sections for binding, a 2D viewer
 * created on construction, and the item definitions for the toolbar and side bar.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using BelvoFen.GUI.Controls;
using NViewer2D;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BelvoFen.Classes.Models
{
    class MainPage
    {
        /// <summary>
        /// ObservableCollection raises change notifications, so bound views follow adds and removes
        /// without the property being reassigned.
        /// </summary>
        public ObservableCollection<ColorSections> ColorSections { get; set; } = new ObservableCollection<ColorSections>();
        public NViewer2D.Viewer2D mViewer2D;
        public List<ToolBarItemT> ToolBarItems
        {
            get
            {
                // Each get builds a new list, so edits to a returned list are lost on the next
                // read; Text labels each of the eight buttons and ImageSource names its image
                // file.
                return new List<ToolBarItemT>()
                {
                    new ToolBarItemT() { Text = "Open", ImageSource = "folder_open_blue.png" },
                    new ToolBarItemT() { Text = "Export", ImageSource = "export.png" },
                    new ToolBarItemT() { Text = "Settings", ImageSource = "settings.png" },
                    new ToolBarItemT() { Text = "About", ImageSource = "about.png" },
                    new ToolBarItemT() { Text = "Center", ImageSource = "centerall.png" },
                    new ToolBarItemT() { Text = "Zoom+", ImageSource = "zoomin.png" },
                    new ToolBarItemT() { Text = "Zoom-", ImageSource = "zoomout.png" },
                    new ToolBarItemT() { Text = "Points", ImageSource = "show_points.png" }
                };
            }
        }

        public List<ToolBarItemT> SideBarItems
        {
            get
            {
                // Also rebuilt on each read; its single item has an empty label and only an image.
                return new List<ToolBarItemT>()
                {
                    new ToolBarItemT() { Text = "", ImageSource = "category_blue.png" }
                };
            }
        }
        public MainPage()
        {
            mViewer2D = new Viewer2D();
        }
    }
}
