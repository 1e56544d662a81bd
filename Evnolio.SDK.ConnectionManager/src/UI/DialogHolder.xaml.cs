/*
 * A window that hosts a single user control under a header label and handles its own minimize,
 * maximize, close and dragging. Callers set Header and WindowContent, and the setter keeps the
 * panel down to one child. While the window closes, its handler takes the hosted elements out of
 * the panel.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Evnolio.SDK.ConnectionManager.UI
{
    /// <summary>
    /// Interaction logic for DialogHolder.xaml
    /// </summary>
    public partial class DialogHolder
    {
        public DialogHolder()
        {
            this.InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// The property is write-only, and a null value leaves the previous label content in place.
        /// </summary>
        public string Header
        {
            set
            {
                if (value != null)
                {
                    this.HeaderLbl.Content = value;
                }
            }
        }

        /// <summary>
        /// The getter returns the first child only when it is a UserControl. It returns null when
        /// the panel is empty or holds another kind of element.
        /// </summary>
        public UserControl WindowContent
        {
            get
            {
                if (this.ContentControl.Children.Count > 0)
                {
                    return this.ContentControl.Children[0] as UserControl;
                }
                return null;
            }
            set
            {
                // Clearing the panel first makes sure the new control replaces the old one rather
                // than stacking beside it.
                this.ContentControl.Children.Clear();
                this.ContentControl.Children.Add(value);
            }
        }

        #endregion

        #region Ui interaction

        private void MinimizeBtn_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The button toggles between maximized and normal. When the window is minimized, it goes
        /// straight to maximized.
        /// </summary>
        private void MaximizeBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState != WindowState.Maximized)
            {
                this.WindowState = WindowState.Maximized;
            }
            else
            {
                this.WindowState = WindowState.Normal;
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The left-button check matters because WPF's DragMove works only while the left mouse
        /// button is pressed.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            for (int i = 0; i < this.ContentControl.Children.Count; i++)
            {
                UIElement element = this.ContentControl.Children[i];
                this.ContentControl.Children.Remove(element);
            }
        }
        #endregion
    }
}
