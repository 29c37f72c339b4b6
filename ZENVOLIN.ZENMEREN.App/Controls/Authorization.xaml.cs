/*
 * Login form that fills the user name from the "User" setting and shows or hides an error label
 * whenever its AuthError property changes. The login button passes the typed credentials to the
 * MainModel found in DataContext, and clears both fields only after that model reports success.
 */
using System.Windows;
using System.Windows.Controls;
using ZENVOLIN.ZENMEREN.App.Models;

namespace ZENVOLIN.ZENMEREN.App.Controls
{
    /// <summary>
    /// Interaction logic for Authorization.xaml
    /// </summary>
    public partial class Authorization
    {
        public Authorization()
        {
            InitializeComponent();
            Login.Text = App.Settings.GetValue("User");
        }

        public static readonly DependencyProperty AuthErrorProperty =
            DependencyProperty.Register(
                nameof(AuthError), typeof(string), typeof(Authorization),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));


        public string AuthError
        {
            get => (string)GetValue(AuthErrorProperty);
            set => SetValue(AuthErrorProperty, value);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Only AuthError changes drive the label: null or whitespace hides it, and any other
            // text shows it.
            if (ReferenceEquals(e.Property, AuthErrorProperty))
            {
                var newError = e.NewValue as string;

                LabelError.Visibility = Visibility.Collapsed;
                if (!string.IsNullOrWhiteSpace(newError))
                {
                    LabelError.Visibility = Visibility.Visible;
                }

                LabelError.Content = newError;
            }
        }

        private async void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when DataContext is not a MainModel; after a failed login the fields
            // keep their text so the user can correct it.
            if (DataContext is MainModel mm)
            {
                await mm.Authorize(Login.Text, Password.Password);
                if (mm.Authorized)
                {
                    Login.Text = "";
                    Password.Password = "";    
                }
            }
        }
    }
}
