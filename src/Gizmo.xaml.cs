/*
 * A partial WPF element that carries a full name and a text tracking span and shows a translucent
 * background chosen from a HighlightColor value or taken from a caller's brush. The color choices
 * map to per-instance Color fields, and three of them take their alpha from the caller, so
 * IsOfColor compares against this instance's fields as the constructor left them. FadeAway runs a
 * two-second opacity animation, and its completion raises FadedAway.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SyvoRix.VS10X.Common;
using Microsoft.VisualStudio.Text;

namespace SyvoRix.VS10X.MethodBlockMarker
{
    public partial class Gizmo
    {
        public ITrackingSpan TrackingSpan { get; set; }
        public string FullName { get; set; }

        /// <summary>
        /// Colors are ARGB with alpha first; alphas of 32 or 21 out of 255 keep the fill faint.
        /// </summary>
        private Color _colorYellow = Color.FromArgb(32, 255, 255, 0);
        private Color _colorGreen = Color.FromArgb(32, 0, 255, 0);
        private Color _colorCyan = Color.FromArgb(32, 0, 170, 255);
        private Color _colorMagenta = Color.FromArgb(21, 255, 0, 255);
        /// <summary>
        /// The constructor overwrites the alpha of this field and the next two with codeMapAlpha
        /// when that color is chosen; otherwise the alpha written here stays.
        /// </summary>
        private Color _colorForNavigate = Color.FromArgb(16, 0, 0, 255);
        private Color _colorCodeMapFavorite = Color.FromArgb(16, 255, 117, 117);
        private Color _colorCodeMapHistory = Color.FromArgb(32, 160, 160, 255);

        public Gizmo(string fullName, ITrackingSpan trackingSpan, HighlightColor colorSelector, byte codeMapAlpha)
        {
            try
            {
                InitializeComponent();

                FullName = fullName;

                // A value with no case here, such as Plug, leaves Background as
                // InitializeComponent set it.
                switch (colorSelector)
                {
                    case HighlightColor.Yellow:
                        Background = new SolidColorBrush(_colorYellow);
                        break;
                    case HighlightColor.Green:
                        Background = new SolidColorBrush(_colorGreen);
                        break;
                    case HighlightColor.Cyan:
                        Background = new SolidColorBrush(_colorCyan);
                        break;
                    case HighlightColor.Magenta:
                        Background = new SolidColorBrush(_colorMagenta);
                        break;
                    case HighlightColor.ForNavigate:
                        // Color is a struct, so this sets only this instance's field; with
                        // codeMapAlpha 40 it becomes (40, 0, 0, 255), the value IsOfColor later
                        // compares against.
                        _colorForNavigate.A = codeMapAlpha;
                        Background = new SolidColorBrush(_colorForNavigate);
                        break;
                    case HighlightColor.CodeMapFavorite:
                        _colorCodeMapFavorite.A = codeMapAlpha;
                        Background = new SolidColorBrush(_colorCodeMapFavorite);
                        break;
                    case HighlightColor.CodeMapHistory:
                        _colorCodeMapHistory.A = codeMapAlpha;
                        Background = new SolidColorBrush(_colorCodeMapHistory);
                        break;
                }

                TrackingSpan = trackingSpan;
            }
            catch (Exception exc)
            {
                // Errors are logged and swallowed, so a failure part way through leaves the
                // remaining properties, such as TrackingSpan, unset.
                Xout.LogExc(exc);
            }
        }

        /// <summary>
        /// Picks the expected color for the choice and compares it, alpha included, with the
        /// background brush's color; a choice with no case yields opaque black, which no built-in
        /// field equals.
        /// </summary>
        public bool IsOfColor(HighlightColor colorSelector)
        {
            var color = Color.FromRgb(0, 0, 0);

            switch (colorSelector)
            {
                case HighlightColor.Yellow:
                    color = _colorYellow;
                    break;
                case HighlightColor.Green:
                    color = _colorGreen;
                    break;
                case HighlightColor.Cyan:
                    color = _colorCyan;
                    break;
                case HighlightColor.Magenta:
                    color = _colorMagenta;
                    break;
                case HighlightColor.ForNavigate:
                    color = _colorForNavigate;
                    break;
                case HighlightColor.CodeMapFavorite:
                    color = _colorCodeMapFavorite;
                    break;
                case HighlightColor.CodeMapHistory:
                    color = _colorCodeMapHistory;
                    break;
            }

            var solidColorBrush = Background as SolidColorBrush;
            return solidColorBrush.Color.Equals(color);
        }

        /// <summary>
        /// Uses the caller's brush unchanged, so IsOfColor on this instance compares against that
        /// brush's color.
        /// </summary>
        public Gizmo(string fullName, ITrackingSpan trackingSpan, SolidColorBrush solidColorBrush)
        {
            try
            {
                InitializeComponent();

                FullName = fullName;
                Background = solidColorBrush;

                TrackingSpan = trackingSpan;
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }

        /// <summary>
        /// Animates Opacity from 1 to 0 over two seconds; it removes nothing itself and reports the
        /// end only through FadedAway.
        /// </summary>
        public void FadeAway()
        {
            try
            {
                var fadeAwayAnimation = new DoubleAnimation(1, 0, new Duration(new TimeSpan(0, 0, 2)));

                fadeAwayAnimation.Completed += fadeAwayAnimation_Completed;
                BeginAnimation(OpacityProperty, fadeAwayAnimation);
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }

        public event EventHandler FadedAway;

        private void OnFadedAway()
        {
            // The local copy keeps a handler removed on another thread between the check and the
            // call from causing a null reference.
            var fadedAway = FadedAway;
            if (fadedAway != null)
                fadedAway(this, new EventArgs());
        }

        private void fadeAwayAnimation_Completed(object sender, EventArgs e)
        {
            OnFadedAway();
        }
    }
}
