/*
 * A toggle switch built on the RadioSlider slider, where 1 means checked and 0 unchecked. Mouse
 * down stores the slider value. Mouse up compares against it to tell a click from a drag, snaps
 * the slider to 0 or 1, then updates IsChecked and raises RadioChanged. Setting IsChecked in code
 * moves the slider without raising the event, and the control's enabled state is copied to the
 * slider.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuickAccess
{
    /// <summary>
    /// RadioButton.xaml 的互動邏輯
    /// </summary>
    public partial class RadioButton : UserControl
    {
        public RadioButton()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty IsCheckedProperty =
                    DependencyProperty.Register("IsChecked", typeof(bool), typeof(RadioButton), new PropertyMetadata(false));

        public bool IsChecked
        {
            get
            {
                //point. 这个顺序不能错
                if (RadioSlider.Value == 1)
                    return (bool)GetValue(IsCheckedProperty);
                else
                    return (bool)GetValue(IsCheckedProperty);
            }
            set
            {
                // The slider is moved before the dependency property is stored, so both agree once
                // the setter returns.
                if (value)
                {
                    RadioSlider.Value = 1;
                    this.SetValue(IsCheckedProperty, value);
                }
                else
                {
                    RadioSlider.Value = 0;
                    this.SetValue(IsCheckedProperty, value);
                }
            }
        }

        /// <summary>
        /// Slider value at mouse down; mouse up compares against it.
        /// </summary>
        double tmpSliderValue;
        bool pressed = false;
        private void slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!pressed) return;
            //如果前面没有触发按下事件，就不会触发up事件。
            //这种情况发生与slider开始的值为0，但是在按下的时候，此值被程序改变了。
            //这样可能会引起不正常的click事件。
            pressed = false;
            var slider = sender as Slider;
            // A press and release at 0 with no movement flips the value to 1.
            if (slider.Value == tmpSliderValue)//表示只点击了，没有滑动
            {
                slider.Value = (slider.Value == 0 ? 1 : 0);
            }
            else if (Math.Abs(slider.Value - tmpSliderValue) > 0.5)//表示滑动较大距离，认为是按照滑动的方向改变值
            {
                // For example, a drag from 0 to 0.8 moves more than 0.5, so the slider snaps to 1.
                slider.Value = (slider.Value > 0.5 ? 1 : 0);
            }
            else
            {
                // For example, a drag from 0 to 0.3 snaps back to 0, and neither IsChecked nor
                // RadioChanged fires.
                slider.Value = (slider.Value > 0.5 ? 1 : 0);
                return;//表示滑动的距离较小，无法判断，回到原位
            }

            // IsChecked follows the slider whether or not a handler is subscribed.
            IsChecked = (slider.Value == 1);
            if (RadioChanged != null)
            {
                RadioChanged(this, e);
            }
        }

        /// <summary>
        /// Raised only by mouse clicks and drags, with the mouse event args passed on; setting
        /// IsChecked in code does not raise it.
        /// </summary>
        public event RoutedEventHandler RadioChanged;

        private void slider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //临时存储当前滚动条的值
            pressed = true;
            tmpSliderValue = (sender as Slider).Value;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Copies the enabled state at load, since IsEnabledChanged may not fire for a value
            // set before loading.
            RadioSlider.IsEnabled = this.IsEnabled;
        }

        private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RadioSlider.IsEnabled = (bool)e.NewValue;
        }


    }
}
