/*
 * Starts and stops the control's "ShowLoading" storyboard, which is looked up once after
 * InitializeComponent so the resource exists.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace QuickAccess
{
    /// <summary>
    /// Loading.xaml 的互動邏輯
    /// </summary>
    public partial class Loading : UserControl
    {
        System.Windows.Media.Animation.Storyboard ShowLoading;

        public Loading()
        {
            InitializeComponent();
            ShowLoading = this.TryFindResource("ShowLoading") as System.Windows.Media.Animation.Storyboard;
        }

        public void Start()
        {
            ShowLoading.Begin();
        }

        public void Stop()
        {
            ShowLoading.Stop();
        }
    }
}
