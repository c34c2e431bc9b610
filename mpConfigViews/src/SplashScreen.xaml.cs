/*
 * Splash window that fades out instead of closing at once. The first close request is cancelled
 * and a one-second opacity animation to zero starts. When the animation completes it calls Close
 * again, and the flag lets that second request through.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;

namespace mpConfig.Views
{
    /// <summary>
    /// Логика взаимодействия для SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen
    {
        private bool _alreadyFaded;

        /// <inheritdoc />
        public SplashScreen()
        {
            InitializeComponent();
            Loaded += SplashScreen_Loaded;
            Closing += SplashScreen_Closing;
        }

        private void SplashScreen_Loaded(object sender, RoutedEventArgs e)
        {
            _alreadyFaded = false;
        }

        private void SplashScreen_Closing(object sender, CancelEventArgs e)
        {
            if (_alreadyFaded)
                return;
            // The flag is set before the fade starts, so the Close from Anim_Completed returns
            // early instead of starting the fade again.
            _alreadyFaded = true;
            e.Cancel = true;
            // With only a target value, the animation runs from the current opacity.
            var anim = new DoubleAnimation(0, TimeSpan.FromSeconds(1));
            anim.Completed += Anim_Completed;
            BeginAnimation(OpacityProperty, anim);
        }

        private void Anim_Completed(object sender, EventArgs e)
        {
            Close();
        }
    }
}
