/*
 * A Button with a bool IsLighting dependency property, false by default, and its own default style
 * key, so WPF looks for a style made for MainButton rather than using the plain Button style.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VALNEBEX.UI
{
    public class MainButton : Button
    {
        public static readonly DependencyProperty IsLightingProperty;

        public bool IsLighting
        {
            get { return (bool)GetValue(IsLightingProperty); }
            set { SetValue(IsLightingProperty,value); }
        }

        public MainButton()
            : base()
        {
            // Sets a local value equal to the default. A local value outranks style setters, so a
            // style that sets IsLighting has no effect on this button.
            IsLighting = false;
        }

        static MainButton()
        {
            IsLightingProperty =
                DependencyProperty.Register("IsLighting",
                                            typeof(Boolean),
                                            typeof(MainButton),
                                            new PropertyMetadata(false)
                                            );

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MainButton),
                new FrameworkPropertyMetadata(typeof(MainButton))
                );
        }
    }
}
