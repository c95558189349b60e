/*
 * Acts as a base class for windows with custom chrome. The constructor applies the
 * "ThemedWindowStyle" resource and subscribes to activation changes. Once the template is applied,
 * its named parts are wired up: the caption drags the window, one button minimizes it and another
 * closes it. When the window gains or loses focus, eight named border parts are repainted, using a
 * fixed color when active and the "BorderBrush" resource when inactive.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WindowsPhonePCApp.Localization;

namespace WindowsPhonePCApp.Views
{
    public abstract class ThemedWindow : Window
    {
        private static List<Border> MainWindowBorders;
        private FrameworkElement caption;
        private Button minimizeButton;
        private Button closeButton;

        protected ThemedWindow()
        {
            // TryFindResource returns null instead of throwing when the key is missing, so Style
            // is simply left unset in that case.
            Style = (Style)TryFindResource("ThemedWindowStyle");
            Activated += ThemedWindow_Activated;
            Deactivated += ThemedWindow_Deactivated;
        }

        private void ThemedWindow_Activated(object sender, EventArgs e)
        {
            // The alpha value 0xFF makes the active border color fully opaque.
            var purpleBrush = new SolidColorBrush(new Color()
            {
                A = 0xFF,
                R = 0X67,
                G = 0X22,
                B = 0x7A
            });
            SetMainWindowBorderStyle(purpleBrush);
        }

        private void ThemedWindow_Deactivated(object sender, EventArgs e)
        {
            // The "as" cast yields null if the resource is not a Brush, and that null is then
            // assigned as the border background.
            var grayBrush = this.FindResource("BorderBrush") as Brush;
            SetMainWindowBorderStyle(grayBrush);
        }
        
        #region override methods

        /// <summary>
        /// Template parts exist only after the template has been applied, so they are looked up
        /// here rather than in the constructor. Each Register method skips any part the template
        /// does not define.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            RegisterCaption();
            RegisterMinimizeButton();
            RegisterCloseButton();
        }

        private void RegisterCaption()
        {
            caption = (FrameworkElement)GetTemplateChild("PART_WindowCaption");
            if (caption != null)
            {
                // DragMove only works while the left mouse button is down, which is why it is
                // called from this handler.
                caption.MouseLeftButtonDown += (sender, e) => DragMove();
            }
        }

        private void RegisterMinimizeButton()
        {
            minimizeButton = (Button)GetTemplateChild("PART_WindowCaptionMinimizeButton");
            if (minimizeButton != null)
            {
                minimizeButton.ToolTip = Strings.Minimize;
                minimizeButton.Click += (sender, e) => WindowState = System.Windows.WindowState.Minimized;
            }
        }

        private void RegisterCloseButton()
        {
            closeButton = (Button)GetTemplateChild("PART_WindowCaptionCloseButton");
            if (closeButton != null)
            {
                closeButton.ToolTip = Strings.Close;
                closeButton.Click += (sender, e) => Close();
            }
        }

        /// <summary>
        /// The eight parts are listed going around the window from the left edge. Any part that is
        /// missing or is not a Border becomes a null entry.
        /// </summary>
        private List<Border> GetMainWindowBorders()
        {
            return new List<Border>() { 
                        GetTemplateChild("PART_WindowBorderLeft") as Border,
                        GetTemplateChild("PART_WindowBorderTopLeft") as Border,
                        GetTemplateChild("PART_WindowBorderTop") as Border,
                        GetTemplateChild("PART_WindowBorderTopRight") as Border,
                        GetTemplateChild("PART_WindowBorderRight") as Border,
                        GetTemplateChild("PART_WindowBorderBottomRight") as Border,
                        GetTemplateChild("PART_WindowBorderBottom") as Border,
                        GetTemplateChild("PART_WindowBorderBottomLeft") as Border
                    };
        }

        private void SetMainWindowBorderStyle(Brush background)
        {

            // The border list is built on the first activation change and reused on every later
            // call instead of being looked up again.
            if (MainWindowBorders == null)
            {
                MainWindowBorders = GetMainWindowBorders();
            }
            MainWindowBorders.ForEach(border => border.Background = background);
        }

        #endregion
    }
}
